/*
 * Array node of the property tree. It holds child Property objects in a List and writes them as a
 * plain JSON array with no "k"/"v" wrapper, which FromObject rebuilds from a List<object>. The
 * Property[] overload of SetValue always copies its input. The List overload with copyNeeded false
 * keeps the caller's list itself, so later changes to that list show through.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VELVEREN.System.Collections.Generic;

namespace VELVEREN.Data
{
	public class ArrayProperty : Property
	{
		/// <summary>
		/// Not null after construction: both SetValue overloads replace a null argument with an
		/// empty list.
		/// </summary>
		private List<Property> _value;

		public ArrayProperty(Property[] value)
		{
			SetValue(value);
		}

		public ArrayProperty(List<Property> value, bool copyNeeded)
		{
			SetValue(value, copyNeeded);
		}

		public sealed override Type type
		{
			get
			{
				return Type.Array;
			}
		}

		public override int count
		{
			get
			{
				return ListTool.GetCount(_value);
			}
		}

		protected List<Property> innerValue
		{
			get
			{
				return _value;
			}
		}

		public override Property[] arrayValue
		{
			get
			{
				// Returns a new array on each call, so resizing it does not touch the stored list;
				// the elements are still the same Property objects.
				return _value.ToArray();
			}
		}

		public override void SetValue(Property[] value)
		{
			if (value == null)
			{
				_value = new List<Property>();
				return;
			}
			_value = new List<Property>(value);
		}

		public override void SetValue(List<Property> value, bool copyNeeded)
		{
			if (value == null)
			{
				value = new List<Property>();
			}
			else if (copyNeeded)
			{
				// Copies only when asked. With copyNeeded false, as FromObject passes for the list
				// it has just built, the node and the caller share one list.
				value = new List<Property>(value);
			}
			_value = value;
		}

		public override global::System.Collections.Generic.IEnumerable<Property> properties
		{
			get
			{
				// Hands out the stored list itself rather than a copy.
				return _value;
			}
		}

		public override global::System.Collections.Generic.IEnumerable<IndexValuePair<Property>> indiceAndProperties
		{
			get
			{
				return ListTool.GetIndexValueEnumerable(_value);
			}
		}

		public override Property PropertyAtIndex(int index)
		{
			// Any index for which ListTool.GetAt yields null is reported. With 3 items the message
			// shows the range (0〜2); with none it shows no range.
			if (ListTool.GetAt(_value, index) == null)
			{
				int count = _value.Count;
				global::UnityEngine.Debug.LogErrorFormat(
					"インデックス{0}は不当{1}",
					index,
					(count > 0) ? string.Format("(0〜{0})", count - 1) : ""
				);
				return null;
			}
			return _value[index];
		}

		public override void SetPropertyAtIndex(int index, Property property)
		{
			// Null entries are dropped silently, so elements added through this method and
			// AddProperty are never null.
			if (property == null)
			{
				return;
			}
			ListTool.SetAt(_value, index, property);
		}

		public override void AddProperty(Property property)
		{
			if (property == null)
			{
				return;
			}
			_value.Add(property);
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			// For example, children 1 and true give "[1,true]", and an empty list gives "[]".
			sb.Append('[');
			int i = 0;
			foreach (Property property in _value)
			{
				if (i != 0)
				{
					sb.Append(',');
				}
				property.ToString(sb);
				i++;
			}
			sb.Append(']');
		}
	}
}
