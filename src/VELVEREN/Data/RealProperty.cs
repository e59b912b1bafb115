/*
 * Floating-point leaf. Finite values are written as bare JSON numbers; NaN and the infinities are
 * written as {"k":"Real","v":marker} using the three constants, which match the strings FromObject
 * accepts.
 */
using System;
using System.Text;

namespace VELVEREN.Data
{
	public class RealProperty : Property
	{
		public const string NaN = "NaN";
		public const string PositiveInfinity = "+Infinity";
		public const string NegativeInfinity = "-Infinity";

		private double _value;

		public RealProperty(double value)
		{
			_value = value;
		}

		public sealed override Type type
		{
			get
			{
				return Type.Real;
			}
		}

		public override double realValue
		{
			get
			{
				return _value;
			}
		}

		public override void SetValue(double value)
		{
			_value = value;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			string special;
			if (double.IsNaN(_value))
			{
				special = NaN;
			}
			else if (double.IsPositiveInfinity(_value))
			{
				special = PositiveInfinity;
			}
			else if (double.IsNegativeInfinity(_value))
			{
				special = NegativeInfinity;
			}
			else
			{
				// Round-trip digits, invariant culture, and a point so that it reads back as a real.
				string text = _value.ToString("R", global::System.Globalization.CultureInfo.InvariantCulture);
				sb.Append(text);
				// For example, 3 gives "3", which gets ".0" appended so it reads back as a real;
				// 0.5 and 1E+20 already qualify.
				if (text.IndexOfAny(new char[] { '.', 'E' }) < 0)
				{
					sb.Append(".0");
				}
				return;
			}
			ToStringHeader(sb);
			sb.Append('"').Append(special).Append('"');
			ToStringFooter(sb);
		}
	}
}
