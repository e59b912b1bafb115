/*
 * String-keyed node of the tree, always written inside the {"k":"Dict","v":{...}} wrapper.
 * FromObject accepts a JSON object only in that form, so a bare object does not read back.
 * Property.FindProperty walks paths through the PropertyForKey of this class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELVEREN.System.Collections.Generic;

namespace VELVEREN.Data
{
	public class DictProperty : Property
	{
		private global::System.Collections.Generic.Dictionary<string, Property> _value;

		/// <summary>
		/// With copyNeeded false the node keeps the caller's dictionary, as FromObject does with
		/// the dictionary it builds.
		/// </summary>
		public DictProperty(global::System.Collections.Generic.Dictionary<string, Property> value, bool copyNeeded)
		{
			SetValue(value, copyNeeded);
		}

		public sealed override Type type
		{
			get
			{
				return Type.Dict;
			}
		}

		public override int count
		{
			get
			{
				return DictionaryTool.GetCount(_value);
			}
		}

		/// <summary>
		/// Unlike dictValue, which goes through DictionaryTool.Copy, this public getter returns the
		/// stored dictionary itself.
		/// </summary>
		public global::System.Collections.Generic.Dictionary<string, Property> innerValue
		{
			get
			{
				return _value;
			}
		}

		public override global::System.Collections.Generic.Dictionary<string, Property> dictValue
		{
			get
			{
				return DictionaryTool.Copy(_value);
			}
		}

		public override void SetValue(global::System.Collections.Generic.Dictionary<string, Property> value, bool copyNeeded)
		{
			if (value == null)
			{
				value = new global::System.Collections.Generic.Dictionary<string, Property>();
			}
			else if (copyNeeded)
			{
				value = DictionaryTool.Copy(value);
			}
			_value = value;
		}

		public override global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, Property>> keysAndProperties
		{
			get
			{
				return DictionaryTool.GetKeyValuePairs(_value);
			}
		}

		public override Property PropertyForKey(string key)
		{
			Property property = DictionaryTool.GetWithKey(_value, key);
			// Logs whenever GetWithKey yields null, whatever Property.verbose says, and passes the
			// null on to the caller.
			if (property == null)
			{
				global::UnityEngine.Debug.LogErrorFormat(
					"キー{0}は不当",
					key
				);
			}
			return property;
		}

		public override void SetPropertyForKey(string key, Property property)
		{
			// Null or empty keys and null values are ignored; an existing key is overwritten.
			if (string.IsNullOrEmpty(key) || (property == null))
			{
				return;
			}
			_value[key] = property;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			ToStringHeader(sb);
			sb.Append('{');
			int i = 0;
			foreach (KeyValuePair<string, Property> pair in _value)
			{
				Property property = pair.Value;
				if (i != 0)
				{
					sb.Append(',');
				}
				// For example, key a holding 1 gives {"k":"Dict","v":{"a":1}}.
				sb.Append('"');
				sb.Append(JSONBuilder.ConvertStringValue(pair.Key));
				sb.Append("\":");
				property.ToString(sb);
				i++;
			}
			sb.Append('}');
			ToStringFooter(sb);
		}
	}
}
