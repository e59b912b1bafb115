/*
 * Boolean leaf that stores one bool and writes it as the bare JSON literal true or false, which
 * FromObject reads back through its bool branch.
 */
using System;
using System.Text;
using VELVEREN.System;

namespace VELVEREN.Data
{
	public class BoolProperty : Property
	{
		private bool _value;

		public BoolProperty(bool value)
		{
			_value = value;
		}

		public sealed override Type type
		{
			get
			{
				return Type.Bool;
			}
		}

		public override bool boolValue
		{
			get
			{
				return _value;
			}
		}

		public override void SetValue(bool value)
		{
			_value = value;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			sb.Append(_value ? "true" : "false");
		}
	}
}
