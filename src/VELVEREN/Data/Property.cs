/*
 * Abstract base of a typed value tree. Each subclass overrides the getter and SetValue for its own
 * Type; every other typed accessor falls to the defaults here, which return null, 0, false, NaN or
 * DateTime.MinValue and log only when verbose is on. ToString(StringBuilder) writes JSON: plain
 * for arrays, bools, ints, finite reals and non-null strings, and wrapped as {"k":type,"v":value}
 * for the rest. FromJson parses text with MiniJSON, and FromObject maps the resulting objects
 * back, building every node through a PropertyCreater. Any node FromObject cannot map makes the
 * whole result null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using MiniJSON;

namespace VELVEREN.Data
{
	public abstract class Property : IProperyDelegateAccessable
	{
		/// <summary>
		/// The member names are what ToStringHeader writes and what FromObject matches as strings,
		/// so renaming a member changes the serialized form.
		/// </summary>
		public enum Type : byte
		{
			Array,
			Bool,
			Data,
			Date,
			Dict, // Dictionary
			Int,
			Real,
			String
		}

		private List<ulong> _indexList = null;
		/// <summary>
		/// Static, so one switch controls type-mismatch logging for all instances.
		/// </summary>
		private static bool _verbose = false;
		private int _index;

		public abstract Type type
		{
			get;
		}

		public abstract void ToString(StringBuilder sb);

		public static bool verbose
		{
			get
			{
				return _verbose;
			}
			set
			{
				_verbose = value;
			}
		}

		/// <summary>
		/// Each word of _indexList is a 64-bit mask in which a set bit marks a taken index. The bit
		/// chosen in word i becomes index i*64+bit; for example, bit 3 of word 1 gives 67. When no
		/// word has a free bit, a new word is added with bit 0 set.
		/// </summary>
		protected Property()
		{
			// ID生成
			if (_indexList == null)
			{
				_indexList = new List<ulong>(4);
			}
			int i = 0;
			foreach (ulong bits in _indexList)
			{
				if (bits == ulong.MaxValue)
				{
					i++;
					continue;
				}
				int index = PrimitiveTool.SearchFreeBitIndex(bits);
				_indexList[i] |= 1UL << index;
				_index = (i * 8 * 8) + index;
				return;
			}
			_indexList.Add(1);
			_index = (_indexList.Count - 1) * 64;
		}

		/// <summary>
		/// Clears the bit the constructor set, taking _index/64 as the word and _index%64 as the
		/// bit.
		/// </summary>
		~Property()
		{
			// ID解放
			_indexList[_index / 64] &= ~(1UL << (_index % 64));
		}

		/// <summary>
		/// Equals is reference identity, so equal objects always share _index and therefore a hash
		/// code.
		/// </summary>
		public override int GetHashCode()
		{
			return _index.GetHashCode();
		}

		public override bool Equals(object dst)
		{
			return object.ReferenceEquals(this, dst);
		}

		public virtual IPropertyDelegate propertyDelegate
		{
			get
			{
				return null;
			}
			set
			{
				// void
			}
		}

		/// <summary>
		/// Called by the default accessors. It is silent unless verbose is on, so a wrong-type call
		/// normally just yields the default value.
		/// </summary>
		protected void InvalidTypeError(Type validType)
		{
			if (_verbose)
			{
				global::UnityEngine.Debug.LogErrorFormat(
					"{0}用のメソッド/プロパティを、{1}で使用した",
					validType,
					type
				);
			}
		}

		/// <summary>
		/// Walks a path from a Dict root, one key per segment. For example, "a/b/c" with separator
		/// "/" reads a, then b in a's value, then c. A missing key, or a non-Dict node on the way,
		/// gives null.
		/// </summary>
		public Property FindProperty(string path, string[] separators)
		{
			if ((type != Type.Dict) || string.IsNullOrEmpty(path) || (separators == null) || (separators.Length == 0))
			{
				return null;
			}
			// Empty segments are dropped, so "a//b" behaves like "a/b", and a path made only of
			// separators returns this node.
			string[] keys = path.Split(separators, global::System.StringSplitOptions.RemoveEmptyEntries);
			int lastIndex = keys.Length;
			Property property = this;
			foreach (string key in keys)
			{
				property = property.PropertyForKey(key);
				if (property == null)
				{
					break;
				}
				// lastIndex counts the keys left; reaching 0 ends the loop after the last key.
				lastIndex--;
				if (lastIndex <= 0)
				{
					break;
				}
			}
			return property;
		}

		public Property FindProperty(string path, string separator)
		{
			return FindProperty(path, new string[] { separator });
		}

		/// <summary>
		/// Special values are written as {"k":"&lt;Type&gt;","v": … }, which FromObject reads
		/// back for Data, Date, Dict, Real and String.
		/// </summary>
		protected void ToStringHeader(StringBuilder sb)
		{
			sb.Append("{\"k\":\"");
			sb.Append(type);
			sb.Append("\",\"v\":");
		}

		protected void ToStringFooter(StringBuilder sb)
		{
			sb.Append('}');
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			ToString(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Returns null for null text or when Deserialize gives null, otherwise the FromObject
		/// result.
		/// </summary>
		public static Property FromJson(string json, PropertyCreater creater)
		{
			if (json == null)
			{
				return null;
			}
			// check
			object root = Json.Deserialize(json);
			if (root == null)
			{
				return null;
			}
			return FromObject(root, creater);
		}

		/// <summary>
		/// A null creater falls back to defaultPropertyCreater. Dictionary&lt;string,object&gt;,
		/// List&lt;object&gt;, bool, long, double and string are mapped; a JSON null or any other
		/// type gives null.
		/// </summary>
		public static Property FromObject(object obj, PropertyCreater creater)
		{
			if (obj == null)
			{
				return null;
			}
			if (creater == null)
			{
				creater = PropertyCreater.defaultPropertyCreater;
			}
			string type;
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			// A JSON object is accepted only as a wrapper. A missing k or v, a non-string k, or a
			// k other than the five handled below gives null.
			if (dict != null)
			{
				if (!dict.TryGetValue("k", out obj))
				{
					return null;
				}
				type = obj as string;
				if (type == null)
				{
					return null;
				}
				if (!dict.TryGetValue("v", out obj))
				{
					return null;
				}
				switch (type)
				{
					case "Data":
						type = obj as string;
						if (type == null)
						{
							return null;
						}
						try
						{
							return creater.CreateDataProperty(global::System.Convert.FromBase64String(type), false);
						}
						catch (global::System.Exception)
						{ }
						return null;
					case "Date":
						try
						{
							// The unboxing cast needs a long. Any other v, or ticks outside the
							// DateTime range, throws and gives null.
							return creater.CreateDateProperty(new global::System.DateTime((long)obj));
						}
						catch (global::System.Exception)
						{ }
						return null;
					case "Dict":
						dict = obj as Dictionary<string, object>;
						if (dict == null)
						{
							return null;
						}
						// One child that fails makes the whole dictionary, and so the whole parse,
						// null.
						Dictionary<string, Property> dictValue = new Dictionary<string, Property>(dict.Count);
						foreach (KeyValuePair<string, object> pair in dict)
						{
							Property property = FromObject(pair.Value, creater);
							if (property == null)
							{
								return null;
							}
							dictValue[pair.Key] = property;
						}
						return creater.CreateDictProperty(dictValue, false);
					case "Real":
						type = obj as string;
						if (type == null)
						{
							return null;
						}
						double realValue;
						// Only the three special markers are accepted, since finite reals are
						// written as bare numbers.
						switch (type)
						{
							case "NaN":
								realValue = global::System.Double.NaN;
								break;
							case "+Infinity":
								realValue = global::System.Double.PositiveInfinity;
								break;
							case "-Infinity":
								realValue = global::System.Double.NegativeInfinity;
								break;
							default:
								return null;
						}
						return creater.CreateRealProperty(realValue);
					case "String":
						type = obj as string;
						if (type == null)
						{
							return null;
						}
						// Only the marker "null" is accepted, and it restores a null string;
						// ordinary strings arrive as bare JSON strings.
						if (type == "null")
						{
							return creater.CreateStringProperty(null);
						}
						return null;
				}
				return null;
			}
			List<object> array = obj as List<object>;
			if (array != null)
			{
				int count = array.Count;
				List<Property> arrayValue = new List<Property>(count);
				for (int i = 0; i < count; i++)
				{
					Property property = FromObject(array[i], creater);
					if (property == null)
					{
						return null;
					}
					arrayValue.Add(property);
				}
				// copyNeeded is false because the new list belongs to the node.
				return creater.CreateArrayProperty(arrayValue, false);
			}
			if (obj is bool)
			{
				try
				{
					return creater.CreateBoolProperty(global::System.Convert.ToBoolean(obj));
				}
				catch (global::System.Exception)
				{ }
				return null;
			}
			if (obj is long)
			{
				try
				{
					return creater.CreateIntProperty(global::System.Convert.ToInt64(obj));
				}
				catch (global::System.Exception)
				{ }
				return null;
			}
			if (obj is double)
			{
				try
				{
					return creater.CreateRealProperty(global::System.Convert.ToDouble(obj));
				}
				catch (global::System.Exception)
				{ }
				return null;
			}
			type = obj as string;
			if (type != null)
			{
				return creater.CreateStringProperty(type);
			}
			return null;
		}

		/// <summary>
		/// Non-container nodes report 0; the log is gated on verbose.
		/// </summary>
		public virtual int count
		{
			get
			{
				if (_verbose)
				{
					global::UnityEngine.Debug.LogErrorFormat(
						"Array/Dict用のメソッド/プロパティを、{0}で使用した",
						type
					);
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns null without logging, unlike the other container accessors.
		/// </summary>
		public virtual global::System.Collections.Generic.IEnumerable<Property> properties
		{
			get
			{
				return null;
			}
		}

		public virtual global::System.Collections.Generic.IEnumerable<IndexValuePair<Property>> indiceAndProperties
		{
			get
			{
				InvalidTypeError(Type.Array);
				return null;
			}
		}

		public virtual Property PropertyAtIndex(int index)
		{
			InvalidTypeError(Type.Array);
			return null;
		}

		public virtual void SetPropertyAtIndex(int index, Property property)
		{
			InvalidTypeError(Type.Array);
		}

		public virtual void AddProperty(Property property)
		{
			InvalidTypeError(Type.Array);
		}

		/// <summary>
		/// Typed lookup by index: gives null when the element is missing, or when its Type differs,
		/// in which case the mismatch is logged through InvalidTypeError.
		/// </summary>
		private Property PropertyAtIndex(int index, Type validType)
		{
			Property property = PropertyAtIndex(index);
			if (property == null)
			{
				return null;
			}
			if (property.type != validType)
			{
				InvalidTypeError(validType);
				return null;
			}
			return property;
		}

		public virtual global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, Property>> keysAndProperties
		{
			get
			{
				InvalidTypeError(Type.Dict);
				return null;
			}
		}

		public virtual Property PropertyForKey(string key)
		{
			InvalidTypeError(Type.Dict);
			return null;
		}

		public virtual void SetPropertyForKey(string key, Property property)
		{
			InvalidTypeError(Type.Dict);
		}

		/// <summary>
		/// Typed lookup by key, like the index form, except that a Type mismatch is not logged.
		/// </summary>
		private Property PropertyForKey(string key, Type validType)
		{
			Property property = PropertyForKey(key);
			if (property == null)
			{
				return null;
			}
			if (property.type != validType)
			{
				return null;
			}
			return property;
		}

		public virtual Property[] arrayValue
		{
			get
			{
				InvalidTypeError(Type.Array);
				return null;
			}
			// Subclasses override only the getter, so this setter dispatches to the subclass
			// SetValue; on a wrong type it reaches the logging default.
			set
			{
				SetValue(value);
			}
		}

		public virtual void SetValue(Property[] value)
		{
			InvalidTypeError(Type.Array);
		}

		public virtual void SetValue(List<Property> value, bool copyNeeded)
		{
			InvalidTypeError(Type.Array);
		}

		public virtual bool boolValue
		{
			get
			{
				InvalidTypeError(Type.Bool);
				return false;
			}
			set
			{
				SetValue(value);
			}
		}

		public virtual void SetValue(bool value)
		{
			InvalidTypeError(Type.Bool);
		}

		public virtual byte[] dataValue
		{
			get
			{
				InvalidTypeError(Type.Data);
				return null;
			}
			set
			{
				// The setters for bytes and dictionaries always copy. Call SetValue directly with
				// copyNeeded false to share the caller's object instead.
				SetValue(value, true);
			}
		}

		public virtual void SetValue(byte[] value, bool copyNeeded)
		{
			InvalidTypeError(Type.Data);
		}

		public virtual global::System.DateTime dateValue
		{
			get
			{
				InvalidTypeError(Type.Date);
				return global::System.DateTime.MinValue;
			}
			set
			{
				SetValue(value);
			}
		}

		public virtual void SetValue(global::System.DateTime value)
		{
			InvalidTypeError(Type.Date);
		}

		public virtual Dictionary<string, Property> dictValue
		{
			get
			{
				InvalidTypeError(Type.Dict);
				return null;
			}
			set
			{
				SetValue(value, true);
			}
		}

		public virtual void SetValue(Dictionary<string, Property> value, bool copyNeeded)
		{
			InvalidTypeError(Type.Dict);
		}

		public virtual long intValue
		{
			get
			{
				InvalidTypeError(Type.Int);
				return 0;
			}
			set
			{
				SetValue(value);
			}
		}

		public virtual void SetValue(long value)
		{
			InvalidTypeError(Type.Int);
		}

		public virtual double realValue
		{
			get
			{
				InvalidTypeError(Type.Real);
				return global::System.Double.NaN;
			}
			set
			{
				SetValue(value);
			}
		}

		public virtual void SetValue(double value)
		{
			InvalidTypeError(Type.Real);
		}

		public virtual string stringValue
		{
			get
			{
				InvalidTypeError(Type.String);
				return null;
			}
			set
			{
				SetValue(value);
			}
		}

		public virtual void SetValue(string value)
		{
			InvalidTypeError(Type.String);
		}
	}
}
