/*
 * Date leaf that writes only DateTime.Ticks inside the {"k":"Date","v":...} wrapper. FromObject
 * rebuilds it with new DateTime(ticks), so DateTime.Kind comes back as Unspecified.
 */
using System;
using System.Text;

namespace VELVEREN.Data
{
	public class DateProperty : Property
	{
		private global::System.DateTime _value;

		public DateProperty(global::System.DateTime value)
		{
			_value = value;
		}

		public sealed override Type type
		{
			get
			{
				return Type.Date;
			}
		}

		public override global::System.DateTime dateValue
		{
			get
			{
				return _value;
			}
		}

		public override void SetValue(global::System.DateTime value)
		{
			_value = value;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			ToStringHeader(sb);
			sb.Append(_value.Ticks);
			ToStringFooter(sb);
		}
	}
}
