/*
 * Declares the value-type codes and the descriptor constants for preferences. Each TYPE_ constant
 * is the integer of a PrefValueType member, so Nil is 0 and String is 6, which makes
 * PREF_VALUE_TYPE_COUNT 7. INVALID_DESCRIPTOR is 0.
 */
namespace VELVEREN.Data.Pref
{
	public abstract class PreferencesBase
	{
		public enum PrefValueType : byte
		{
			Nil = 0,
			Bool,
			Enum,
			Float,
			Int,
			UInt,
			String,
		}

		/// デスクリプタ不当を示す値
		public const int	INVALID_DESCRIPTOR = 0;
		
		// 値タイプ
		protected const int	TYPE_NIL = (int)PrefValueType.Nil;
		protected const int	TYPE_BOOL = (int)PrefValueType.Bool;
		protected const int	TYPE_ENUM = (int)PrefValueType.Enum;
		protected const int	TYPE_FLOAT = (int)PrefValueType.Float;
		protected const int	TYPE_INT = (int)PrefValueType.Int;
		protected const int	TYPE_UINT = (int)PrefValueType.UInt;
		protected const int	TYPE_STRING = (int)PrefValueType.String;
		
		/// タイプ配列引数に指定した最大配列数分のタイプが作られている数
		public const int PREF_VALUE_TYPE_COUNT = TYPE_STRING + 1;
		
		// デスクリプタのタイプ部分のマスク
		protected const int	VALID_TYPE_BITS = 126;	// 0111_1110
	}
}
