/*
 * Factory through which FromObject builds every node. A subclass can override any Create method to
 * return its own Property subclasses, and installing it as defaultPropertyCreater makes parses
 * without an explicit creater use it.
 */
using UnityEngine;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using System;
using System.Collections.Generic;
using MiniJSON;

namespace VELVEREN.Data
{
	public class PropertyCreater
	{
		public static PropertyCreater _default = null;

		/// <summary>
		/// Created lazily on first read. Assigning null resets it to a plain PropertyCreater, but
		/// keeps the current instance if it is already exactly that type.
		/// </summary>
		public static PropertyCreater defaultPropertyCreater
		{
			get
			{
				if (_default == null)
				{
					_default = new PropertyCreater();
				}
				return _default;
			}
			set
			{
				if (value == null)
				{
					if ((_default != null) && (_default.GetType() == typeof(PropertyCreater)))
					{
						return;
					}
					value = new PropertyCreater();
				}
				_default = value;
			}
		}

		public virtual Property CreateArrayProperty(Property[] value)
		{
			return new ArrayProperty(value);
		}

		/// <summary>
		/// Passes copyNeeded through, so with false the created node keeps the caller's list.
		/// </summary>
		public virtual Property CreateArrayProperty(List<Property> value, bool copyNeeded)
		{
			return new ArrayProperty(value, copyNeeded);
		}

		public virtual Property CreateBoolProperty(bool value)
		{
			return new BoolProperty(value);
		}

		public virtual Property CreateDataProperty(byte[] value, bool copyNeeded)
		{
			return new DataProperty(value, copyNeeded);
		}

		public virtual Property CreateDateProperty(global::System.DateTime value)
		{
			return new DateProperty(value);
		}

		public virtual Property CreateDictProperty(Dictionary<string, Property> value, bool copyNeeded)
		{
			return new DictProperty(value, copyNeeded);
		}

		public virtual Property CreateIntProperty(long value)
		{
			return new IntProperty(value);
		}

		public virtual Property CreateRealProperty(double value)
		{
			return new RealProperty(value);
		}

		public virtual Property CreateStringProperty(string value)
		{
			return new StringProperty(value);
		}
	}
}
