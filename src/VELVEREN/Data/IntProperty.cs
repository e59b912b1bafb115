/*
 * Integer leaf that holds a long and writes it as bare digits. FromObject maps JSON numbers that
 * MiniJSON parses as long back to this type, while RealProperty adds ".0" so that whole reals stay
 * reals.
 */
using System;
using System.Text;

namespace VELVEREN.Data
{
	public class IntProperty : Property
	{
		private long _value;

		public IntProperty(long value)
		{
			_value = value;
		}

		public sealed override Type type
		{
			get
			{
				return Type.Int;
			}
		}

		public override long intValue
		{
			get
			{
				return _value;
			}
		}

		public override void SetValue(long value)
		{
			_value = value;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			sb.Append(_value.ToString());
		}
	}
}
