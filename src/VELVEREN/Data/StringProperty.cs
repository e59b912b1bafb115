/*
 * String leaf. A non-null value is written as an escaped JSON string, while null is written as
 * {"k":"String","v":"null"}, so FromObject can tell a null string from the text "null".
 */
using System;
using System.Text;

namespace VELVEREN.Data
{
	public class StringProperty : Property
	{
		private string _value;

		public StringProperty(string value)
		{
			_value = value;
		}

		public sealed override Type type
		{
			get
			{
				return Type.String;
			}
		}

		public override string stringValue
		{
			get
			{
				return _value;
			}
		}

		public override void SetValue(string value)
		{
			_value = value;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			if (_value != null)
			{
				sb.Append('"').Append(JSONBuilder.ConvertStringValue(_value)).Append('"');
				return;
			}
			ToStringHeader(sb);
			sb.Append("\"null\"");
			ToStringFooter(sb);
		}
	}
}
