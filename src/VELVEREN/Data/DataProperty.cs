/*
 * Byte-array leaf that writes its bytes as Base64 inside the {"k":"Data","v":...} wrapper, which
 * FromObject decodes with Convert.FromBase64String.
 */
using System;
using System.Text;
using VELVEREN.System;

namespace VELVEREN.Data
{
	public class DataProperty : Property
	{
		private byte[] _value;

		public DataProperty(byte[] value, bool copyNeeded)
		{
			SetValue(value, copyNeeded);
		}

		public sealed override Type type
		{
			get
			{
				return Type.Data;
			}
		}

		public override byte[] dataValue
		{
			get
			{
				// The getter returns a copy made by ArrayTool.Copy, while innerValue exposes the
				// stored array to subclasses.
				return ArrayTool.Copy(_value);
			}
		}

		protected byte[] innerValue
		{
			get
			{
				return _value;
			}
		}

		public override void SetValue(byte[] value, bool copyNeeded)
		{
			if (value == null)
			{
				value = new byte[] { };
			}
			else if (copyNeeded)
			{
				value = ArrayTool.Copy(value);
			}
			_value = value;
		}

		public override void ToString(StringBuilder sb)
		{
			if (sb == null)
			{
				return;
			}
			ToStringHeader(sb);
			// For example, bytes 1,2,3 give {"k":"Data","v":"AQID"}, and an empty array gives an
			// empty string.
			sb.Append('"').Append(global::System.Convert.ToBase64String(_value)).Append('"');
			ToStringFooter(sb);
		}
	}
}
