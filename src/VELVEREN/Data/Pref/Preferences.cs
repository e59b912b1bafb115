/*
 * Stores typed preference values (bool, enum, float, int, uint and string) in one list per type,
 * addressed by descriptors or keys that the PreferenceRules base resolves to a type and a list
 * index. Most setters pass through generic SetValue overloads: these resolve the index, run the
 * optional IValueConverter, pad the list with defaults up to the index, store the value, set the
 * modified flag and raise valueChanged. Enum values take their own path, which checks that the
 * value belongs to the registered enum type. SetValueAsString parses text by type. ReflectJSON and
 * AppendJSON move values in and out of JSON: finite values go in dictionaries per type, while
 * true, false, NaN, the infinities and null strings are listed by key in separate arrays.
 */
namespace VELVEREN.Data.Pref
{
	using System = global::System;
	using UnityEngine = global::UnityEngine;

	//============================================================
	//	Preferences
	//============================================================
	/**
	@brief	プリファレンスクラス
	*/
	//============================================================
	public class Preferences : PreferenceRules
	, IPreferences
	{
	//============================================================
	//	定数
	//============================================================
		/// エナム型のディスクリプタに対応するキー
		const string KEY_ENUM = "enum";
		/// 浮動小数型のディスクリプタに対応するキー
		const string KEY_FLOAT = "float";
		/// 符号付整数型のディスクリプタに対応するキー
		const string KEY_INT = "int";
		/// 符号なし整数型のディスクリプタに対応するキー
		const string KEY_UINT = "uint";
		/// 文字型のディスクリプタに対応するキー
		const string KEY_STRING = "string";
		
		/// 値が真のディスクリプタに対応するキー
		const string KEY_TRUE = "true";
		/// 値が偽のディスクリプタに対応するキー
		const string KEY_FALSE = "false";
		/// 値がNaNのディスクリプタに対応するキー
		const string KEY_NAN = "nan";
		/// 値が正の無限大のディスクリプタに対応するキー
		const string KEY_POSITIVE_INFINITY = "positiveInfinity";
		/// 値が負の無限大のディスクリプタに対応するキー
		const string KEY_NEGATIVE_INFINITY = "negativeInfinity";
		/// 値がnull値のディスクリプタに対応するキー
		const string KEY_NULL = "null";
		
	//============================================================
	//	設定
	//============================================================
		private PreferenceRules				_rules;
		/// 値の変換
		private IValueConverter				_conv;
		/// 値が変更された時に呼ばれるメソッド
		private ValueChanged				_valueChanged;
		
	//============================================================
	//	値
	//============================================================
		/// 真偽値リスト
		private System.Collections.Generic.List<bool>				_boolList;
		/// エナム値リスト
		private System.Collections.Generic.List<object>				_enumList;
		/// float値
		private System.Collections.Generic.List<float>				_floatList;
		/// 符号付整数値
		private System.Collections.Generic.List<int>				_intList;
		/// 符号なし整数型の
		private System.Collections.Generic.List<uint>				_uintList;
		/// 文字列
		private System.Collections.Generic.List<string>			_stringList;
		/// 変更の有無
		private bool										_modified;

	//============================================================
	//	初期化
	//============================================================
		/// <summary>
		/// インスタンスを初期化する
		/// </summary>
		public Preferences()
		{
		}
		
	//============================================================
	//	オブジェクト全般
	//============================================================
		/// <summary>
        /// ハッシュ値を返す
		/// </summary>
        /// <returns>ハッシュ値</returns>
		public override int GetHashCode()
		{
			// Every instance returns 0, so any two instances that Equals treats as equal share a
			// hash even after their values change. The price is that hash-based collections put
			// every instance in one bucket.
			return 0;
		}

		/// <summary>
        /// 同じかどうかを判定する
		/// </summary>
        /// <param name="obj">引数</param>
        /// <returns>引数が自身と同じインスタンスの時はtrue、そうでないときはfalse</returns>
		public override bool Equals(object obj)
		{
			// Rules count as different only when both sides have non-null rules that are different
			// objects. If either side has null rules, only the value lists decide.
			Preferences param = obj as Preferences;
			if( param == null )
			{
				return false;
			}
			
			if( _rules != null
			&& param._rules != null
			&& _rules != param._rules )
			{
				return false;
			}
			if( IsListEquals(_boolList, param._boolList) == false )
			{
				return false;
			}
			if( IsListEquals(_enumList, param._enumList) == false )
			{
				return false;
			}
			if( IsListEquals(_floatList, param._floatList) == false )
			{
				return false;
			}
			if( IsListEquals(_intList, param._intList) == false )
			{
				return false;
			}
			if( IsListEquals(_uintList, param._uintList) == false )
			{
				return false;
			}
			if( IsListEquals(_stringList, param._stringList) == false )
			{
				return false;
			}
		
			// The modified flag, the converter and the change callback play no part in the
			// comparison.
			return true;
		}
		
		/// <summary>
		/// Two null lists are equal, and a null list never equals a non-null one. Otherwise the
		/// lists must match in length and element by element, using each element's Equals. A list
		/// padded to a longer length compares unequal to a shorter one, even when the extra entries
		/// are default values.
		/// </summary>
		private bool IsListEquals<T>(System.Collections.Generic.List<T> list, System.Collections.Generic.List<T> dstList)
		{
			if( list == null )
			{
				return (dstList == null);
			}
			if( dstList == null )
			{
				return false;
			}
			int		count = list.Count;
			if( count != dstList.Count )
			{
				return false;
			}
			
			bool	eq = true;
			for( int i = 0; i < count; i++ )
			{
				if( list[i].Equals(dstList[i]) == false )
				{
					return false;
				}
			}
			
			return eq;
		}

	//============================================================
	//	プロパティ
	//============================================================
		/// <summary>
		/// プリファレンスルールを参照/id指定する
		/// </summary>
		/// <value>プリファレンスルール</value>
		public virtual PreferenceRules rules
		{
			get
			{
				return _rules;
			}
			set
			{
				// Assigning the same rules object returns at once, so the lists are not reset and
				// RulesChanged is not called.
				if( _rules == value )
				{
					return;
				}
				// Setting null passes the outgoing rules to CopyRulesFrom and keeps every value
				// list as it is.
				if( value == null )
				{
					// ルールが無い時は現在の設定を引き継ぐ
					CopyRulesFrom(_rules);
				}
				else
				{
					// 現在の設定をクリアしてから
					ClearRules();
					// 表示値の領域は未定にする
					_boolList = null;
					// The lists for types other than enum are dropped and come back on the next
					// write through SetValue. The JSON checkers treat a null list as holding no
					// value, while the enum list is rebuilt from the new rules.
					_floatList = null;
					_intList = null;
					_uintList = null;
					_stringList = null;
					// 新規の設定分のリストを作る
					_enumList = CreateDefaultEnumList(value);
				}
				// The field is updated before RulesChanged runs, so code in that call that reads
				// rules already gets the new object.
				_rules = value;
				RulesChanged(_rules);
			}
		}
		
		/// <summary>
		/// 値の変換を参照/id指定する
		/// </summary>
		/// <value>値の変換</value>
		public virtual IValueConverter valueConverter
		{
			get
			{
				return _conv;
			}
			set
			{
				// Each typed setter reads this field at call time, so a new converter affects only
				// later writes. Null means values are stored without conversion.
				_conv = value;
			}
		}
		
		/// <summary>
		/// 値が変更された時に呼ばれるメソッドを参照/id指定する
		/// </summary>
		/// <value>値が変更された時に呼ばれるメソッド</value>
		public ValueChanged valueChanged
		{
			get
			{
				return _valueChanged;
			}
			set
			{
				// Assigning replaces any existing delegate; += on the property adds a listener
				// alongside those already set.
				_valueChanged = value;
			}
		}

		/// <summary>
		/// 値が変更されているかの有無を参照/id指定する
		/// </summary>
		/// <value>値が変更されているかの有無</value>
		public virtual bool isModified
		{
			// Set by every typed setter that succeeds, and by SetEnumValue only when the value
			// changes. Only ClearModified resets it; changing the rules leaves it as it is.
			get
			{
				return _modified;
			}
		}
		
		/// <summary>
		/// 変更の有無をクリアする
		/// </summary>
		public virtual void ClearModified()
		{
			_modified = false;
		}
		
		/// <summary>
		/// 指定プリファレンスで値を設定する
		/// </summary>
		/// <param name="values">プリファレンス</param>
		public void SetValuesFrom(Preferences values)
		{
			// Writes each source value through this instance's key setters. A key this instance
			// lacks fails without notice because the result is ignored, converters run again, and
			// every write raises valueChanged.
			if( values == null )
			{
				return;
			}
			foreach( System.Collections.Generic.KeyValuePair<string, int> pair in values.keyDescriptorEnumerable )
			{
				string		key = pair.Key;
				int			descriptor = pair.Value;
				// The type comes from the source descriptor. A type outside the six cases, such as
				// nil, is skipped.
				switch( GetTypeWithDescriptor(descriptor) )
				{
				case TYPE_BOOL:
					SetBoolValue(key, values.GetBoolValue(descriptor));
					break;
					
				case TYPE_ENUM:
					SetEnumValue(key, values.GetEnumValue(descriptor));
					break;
					
				case TYPE_FLOAT:
					SetFloatValue(key, values.GetFloatValue(descriptor));
					break;
					
				case TYPE_INT:
					SetIntValue(key, values.GetIntValue(descriptor));
					break;
					
				case TYPE_UINT:
					SetUIntValue(key, values.GetUIntValue(descriptor));
					break;
					
				case TYPE_STRING:
					SetStringValue(key, values.GetStringValue(descriptor));
					break;
				}
			}
		}
		
		/// <summary>
		/// エナム型の値タイプテーブルを作る
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="enumType">エナム型</param>
		/// <returns>ディスクリプタ</returns>
		public override int CreateEnumValue(string key, System.Type enumType)
		{
			// Registers the key through the base class. On success it appends the first element of
			// Enum.GetValues, which orders members by the unsigned size of their values. enumType
			// must have at least one member, because GetValue(0) on an empty array throws.
			int		desc = base.CreateEnumValue(key, enumType);
			if( desc == INVALID_DESCRIPTOR )
			{
				return INVALID_DESCRIPTOR;
			}
			if( _enumList == null )
			{
				_enumList = new System.Collections.Generic.List<object>();
			}
			_enumList.Add(System.Enum.GetValues(enumType).GetValue(0));
			
			return desc; 
		}

		/// <summary>
		/// 値をセットする
		/// </summary>
		/// <param name="list">リスト</param>
		/// <param name="index">リスト内のインデックス</param>
		/// <param name="eqal">比較デリゲート</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(設定値が異常の場合はfalse)</returns>
		bool SetValue<T>(
			ref System.Collections.Generic.List<T> list,
			int index,
			IsEquals<T> eqal,
			T value)
		{
			
			if( list == null )
			{
				// The list is replaced through ref, so the caller's field, such as _floatList, is
				// created on first write.
				list = new System.Collections.Generic.List<T>();
			}
			
			// デフォルト値が入っていない区分にはデフォルト値を入れる
			int		over = index + 1 - list.Count;
			while( over-- > 0 )
			{
				list.Add(default(T));
			}
			
			// 値が同じなら何もしない
			if( eqal(list[index], value) )
			{
				// An equal value leaves the list untouched.
				return true;
			}
			
			list[index] = value;

			return true;
		}

		/// <summary>
		/// 値をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="list">リスト</param>
		/// <param name="index">リスト内のインデックス</param>
		/// <param name="value">値</param>
		/// <param name="eqal">比較デリゲート</param>
		/// <param name="cvtr">コンバートデリゲート、変換しない時はnull</param>
		/// <returns>正しくセットできればtrue、できなければ(設定値が異常の場合はfalse)</returns>
		bool SetValue<T>(
			int descriptor,
			ref System.Collections.Generic.List<T> list,
			int index,
			T value,
			IsEquals<T> eqal,
			ConvertValue<T> cvtr)
		{
			// コンバートして
			if( cvtr != null
			&& !cvtr(this, descriptor, ref value) )
			{
				// The converter may rewrite value through ref before it is stored. If it returns
				// false, the write stops with no store, no modified flag and no notification.
				return false;
			}
			
			// セットしてみて
			if( !SetValue(ref list, index, eqal, value) )
			{
				return false;
			}
			
			// セットできたら
			_modified = true;
			
			// 通知先に通知する
			if( _valueChanged != null )
			{
				// Listeners run at once, after the store and the flag, and receive the descriptor
				// that was written.
				_valueChanged(this, descriptor);
			}

			return true;
		}
		
		/// <summary>
		/// 値をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="validType">正しい区分値、正しくない場合は値のセットに失敗する</param>
		/// <param name="list">リスト</param>
		/// <param name="value">値</param>
		/// <param name="eqal">比較デリゲート</param>
		/// <param name="cvtr">コンバートデリゲート</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		bool SetValue<T>(int descriptor,
		int validType,
		ref System.Collections.Generic.List<T> list,
		T value,
		IsEquals<T> eqal,
		ConvertValue<T> cvtr)
		{

			// 値を取得して
			int		index;
			// If DecodeDescriptor returns false, the write stops before the converter runs.
			if( !DecodeDescriptor(descriptor, validType, out index) )
			{
				return false;
			}
			
			return SetValue(
				descriptor,
				ref list,
				index,
				value,
				eqal,
				cvtr);
		}
		
		/// <summary>
		/// 値をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="validType">正しい区分値、正しくない場合は値のセットに失敗する</param>
		/// <param name="list">リスト</param>
		/// <param name="value">値</param>
		/// <param name="eqal">比較デリゲート</param>
		/// <param name="cvtr">コンバートデリゲート</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		bool SetValue<T>(string key,
		int validType,
		ref System.Collections.Generic.List<T> list,
		T value,
		IsEquals<T> eqal,
		ConvertValue<T> cvtr)
		{
			// 値を取得して
			int		index;
			// GetDescriptorWithKey gives the descriptor and the index together. INVALID_DESCRIPTOR
			// (0) means the key was not resolved, and nothing is converted or stored.
			int		descriptor = GetDescriptorWithKey(key, validType, out index);
			if( descriptor == INVALID_DESCRIPTOR )
			{
				return false;
			}
			
			return SetValue(
				descriptor,
				ref list,
				index,
				value,
				eqal,
				cvtr);
		}
		
		/// <summary>
		/// 真偽値を返す
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="dflt">デスクリプタが異常な場合に返す値</param>
		/// <returns>値、ディスクリプタが不正な場合は指定したdrftの値を返す</returns>
		public virtual bool GetBoolValue(int descriptor, bool dflt = default(bool))
		{
			return GetValue(descriptor, TYPE_BOOL, ref _boolList, dflt);
		}

		/// <summary>
		/// 真偽値を返す
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="dflt">キーが異常な場合に返す値</param>
		/// <returns>値、キーが不正な場合は指定したdrftの値を返す</returns>
		public virtual bool GetBoolValue(string key, bool dflt = default(bool))
		{
			return GetValue(key, TYPE_BOOL, ref _boolList, dflt);
		}
		
		bool ConvertBoolValue(int descriptor, ref bool value)
		{
			if( _conv == null )
			{
				return true;
			}
			return _conv.ConvertBoolValue(this, descriptor, ref value);
		}

		/// <summary>
		/// == on bool; equal values skip the list write in the inner SetValue.
		/// </summary>
		static bool isBoolEquals(bool src, bool dst)
		{
			return (src == dst);
		}
		
		/// <summary>
		/// 真偽値をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		public virtual bool SetBoolValue(int descriptor, bool value)
		{
			// The converter delegate is bound to the current _conv on each call; a null converter
			// passes null, and conversion is skipped.
			return SetValue(
				descriptor,
				TYPE_BOOL,
				ref _boolList,
				value,
				isBoolEquals,
				(_conv != null) ? new ConvertValue<bool>(_conv.ConvertBoolValue) : null);
		}
		
		/// <summary>
		/// 真偽値をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public virtual bool SetBoolValue(string key, bool value)
		{
			return SetValue(
				key,
				TYPE_BOOL,
				ref _boolList,
				value,
				isBoolEquals,
				(_conv != null) ? new ConvertValue<bool>(_conv.ConvertBoolValue) : null);
		}

		/// <summary>
		/// エナム値を返す
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <returns>値、エナム値を得られなければnull</returns>
		public virtual object GetEnumValue(int descriptor)
		{
			// The cast fixes T to object to match _enumList, and null is the fallback.
			return GetValue(descriptor, TYPE_ENUM, ref _enumList, (object)null);
		}

		/// <summary>
		/// エナム値を返す
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <returns>値、エナム値を得られなければnull</returns>
		public virtual object GetEnumValue(string key)
		{
			return GetValue(key, TYPE_ENUM, ref _enumList, (object)null);
		}
		
		/// <summary>
		/// succeed carries the result of the descriptor or key lookup, so the null check still runs
		/// and logs even when that lookup already failed.
		/// </summary>
		bool SetEnumValue(int index, object value, bool succeed)
		{
			// 値をチェックして
			if( value == null )
			{
				succeed = false;
				UnityEngine.Debug.LogError("valueがnull");
			}
			else if( succeed )
			{
				// 区分の異常をチェックし
				System.Type		enumType = EnumTypeAt(index);
				// Enum.IsDefined accepts an instance of enumType, a member name, or a number of
				// the enum's underlying type. A boxed number that names a member therefore passes
				// and is stored as that number. A value of another enum type, or of another
				// integer type, makes IsDefined throw instead of returning false.
				if( !System.Enum.IsDefined(enumType, value) )
				{
					succeed = false;
					UnityEngine.Debug.LogErrorFormat("value({0})は{1}型ではない", value, enumType);
				}
			}
			
			// 設定できるかを判定して
			if( !succeed )
			{
				return false;
			}
			
			// 値が同じなら何もしない
			if( object.Equals(_enumList[index], value) )
			{
				// Unlike the generic setters, an equal value returns before the modified flag and
				// the notification are touched. This path never pads the list, so _enumList must
				// already hold a slot at index.
				return true;
			}
			
			// 値を設定して
			_enumList[index] = value;
			_modified = true;
			
			// 通知先に通知する
			if( _valueChanged != null )
			{
				// The descriptor is rebuilt from the type and the index, so the key overload can
				// notify with a descriptor too.
				_valueChanged(this, EncodeDescriptor(TYPE_ENUM, index));
			}
			return true;
		}
		
		/// <summary>
		/// エナム値をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		public virtual bool SetEnumValue(int descriptor, object value)
		{
			int		index;
			// index is read only when succeed is true, so an unresolved descriptor never touches
			// _enumList.
			var succeed = DecodeDescriptor(descriptor, TYPE_ENUM, out index);
			return SetEnumValue(index, value, succeed);
		}
		
		/// <summary>
		/// エナム値をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public bool SetEnumValue(string key, object value)
		{
			int		index;
			var succeed = GetDescriptorWithKey(key, TYPE_ENUM, out index) != INVALID_DESCRIPTOR;
			return SetEnumValue(index, value, succeed);
		}
		
		/// <summary>
		/// 浮動小数を返す
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="dflt">ディスクリプタが異常な場合に返す値</param>
		/// <returns>値、ディスクリプタが不正な場合は指定したdrftの値を返す</returns>
		public virtual float GetFloatValue(int descriptor, float dflt = 0f)
		{
			// 値が見つからない場合は初期値を返す
			return GetValue(descriptor, TYPE_FLOAT, ref _floatList, dflt);
		}

		/// <summary>
		/// 浮動小数を返す
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="dflt">キーが異常な場合に返す値</param>
		/// <returns>値、キーが不正な場合は指定したdrftの値を返す</returns>
		public virtual float GetFloatValue(string key, float dflt = 0f)
		{
			// 値が見つからない場合は初期値を返す
			return GetValue(key, TYPE_FLOAT, ref _floatList, dflt);
		}

		/// <summary>
		/// == on float means NaN never equals NaN, so NaN written over NaN is stored again. 0f and
		/// -0f compare equal, so writing -0 over 0 keeps the stored 0.
		/// </summary>
		static bool IsFloatEquals(float src, float dst)
		{
			return (src == dst);
		}
		
		/// <summary>
		/// 浮動小数をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		public virtual bool SetFloatValue(int descriptor, float value)
		{
			return SetValue(
				descriptor,
				TYPE_FLOAT,
				ref _floatList,
				value,
				IsFloatEquals,
				(_conv != null) ? new ConvertValue<float>(_conv.ConvertFloatValue) : null);
		}
		
		/// <summary>
		/// 浮動小数をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public virtual bool SetFloatValue(string key, float value)
		{
			return SetValue(
				key,
				TYPE_FLOAT,
				ref _floatList,
				value,
				IsFloatEquals,
				(_conv != null) ? new ConvertValue<float>(_conv.ConvertFloatValue) : null);
		}

		/// <summary>
		/// 符号付整数を返す
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="dflt">ディスクリプタが異常な場合に返す値</param>
		/// <returns>値、ディスクリプタが不正な場合は指定したdrftの値を返す</returns>
		public virtual int GetIntValue(int descriptor, int dflt = 0)
		{
			return GetValue(descriptor, TYPE_INT, ref _intList, dflt);
		}

		/// <summary>
		/// 符号付整数を返す
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="dflt">キーが異常な場合に返す値</param>
		/// <returns>値、キーが不正な場合は指定したdrftの値を返す</returns>
		public virtual int GetIntValue(string key, int dflt = 0)
		{
			return GetValue(key, TYPE_INT, ref _intList, dflt);
		}

		bool IsIntEquals(int src, int dst)
		{
			return (src == dst);
		}
		
		/// <summary>
		/// 符号付整数をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		public virtual bool SetIntValue(int descriptor, int value)
		{
			return SetValue(descriptor,
				TYPE_INT,
				ref _intList,
				value,
				IsIntEquals,
				(_conv != null) ? new ConvertValue<int>(_conv.ConvertIntValue) : null);
		}
		
		/// <summary>
		/// 符号付整数をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public virtual bool SetIntValue(string key, int value)
		{
			return SetValue(
				key,
				TYPE_INT,
				ref _intList,
				value,
				IsIntEquals,
				(_conv != null) ? new ConvertValue<int>(_conv.ConvertIntValue) : null);
		}

		/// <summary>
		/// 符号なし整数を返す
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="dflt">ディスクリプタが異常な場合に返す値</param>
		/// <returns>値、ディスクリプタが不正な場合は指定したdrftの値を返す</returns>
		public virtual uint GetUIntValue(int descriptor, uint dflt = 0)
		{
			return GetValue(descriptor, TYPE_UINT, ref _uintList, dflt);
		}

		/// <summary>
		/// 符号なし整数を返す
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="dflt">キーが異常な場合に返す値</param>
		/// <returns>値、キーが不正な場合は指定したdrftの値を返す</returns>
		public virtual uint GetUIntValue(string key, uint dflt = 0)
		{
			return GetValue(key, TYPE_UINT, ref _uintList, dflt);
		}

		static bool IsUIntEquals(uint src, uint dst)
		{
			return (src == dst);
		}
		
		/// <summary>
		/// 符号なし整数をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		public virtual bool SetUIntValue(int descriptor, uint value)
		{
			return SetValue(descriptor,
				TYPE_UINT,
				ref _uintList,
				value,
				IsUIntEquals,
				(_conv != null) ? new ConvertValue<uint>(_conv.ConvertUIntValue) : null);
		}
		
		/// <summary>
		/// 符号なし整数をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public virtual bool SetUIntValue(string key, uint value)
		{
			return SetValue(
				key,
				TYPE_UINT,
				ref _uintList,
				value,
				IsUIntEquals,
				(_conv != null) ? new ConvertValue<uint>(_conv.ConvertUIntValue) : null);
		}

		/// <summary>
		/// 文字列を返す
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="dflt">ディスクリプタが異常な場合に返す値</param>
		/// <returns>値、ディスクリプタが不正な場合は指定したdrftの値を返す</returns>
		public virtual string GetStringValue(int descriptor, string dflt = default(string))
		{
			return GetValue(descriptor, TYPE_STRING, ref _stringList, dflt);
		}

		/// <summary>
		/// 文字列を返す
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="dflt">キーが異常な場合に返す値</param>
		/// <returns>値、キーが不正な場合は指定したdrftの値を返す</returns>
		public virtual string GetStringValue(string key, string dflt = default(string))
		{
			return GetValue(key, TYPE_STRING, ref _stringList, dflt);
		}
		
		/// <summary>
		/// String == compares contents, and two nulls are equal.
		/// </summary>
		static bool IsStringEquals(string src, string dst)
		{
			return (src == dst);
		}
		
		/// <summary>
		/// 文字列をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(指定文字列がおかしい場合はfalse)</returns>
		public virtual bool SetStringValue(int descriptor, string value)
		{
			return SetValue(
				descriptor,
				TYPE_STRING,
				ref _stringList,
				value,
				IsStringEquals,
				(_conv != null) ? new ConvertValue<string>(_conv.ConvertStringValue) : null);
		}
		
		/// <summary>
		/// 文字列をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="value">値</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public virtual bool SetStringValue(string key, string value)
		{
			return SetValue(
				key,
				TYPE_STRING,
				ref _stringList,
				value,
				IsStringEquals,
				(_conv != null) ? new ConvertValue<string>(_conv.ConvertStringValue) : null);
		}

		/// <summary>
		/// 指定文字列をセットする
		/// </summary>
		/// <param name="descriptor">ディスクリプタ</param>
		/// <param name="strValue">文字列</param>
		/// <returns>正しくセットできればtrue、できなければ(ディスクリプタが見つからない場合はfalse)</returns>
		public virtual bool SetValueAsString(int descriptor, string strValue)
		{
			// status starts false, so any failure caught below makes the method return false.
			bool	status = false;
			int		type = GetTypeWithDescriptor(descriptor);

			try
			{
				switch( type )
				{
				case TYPE_BOOL:
					// bool.Parse accepts true or false in any letter case, with white space around
					// it. Anything else throws and is caught below.
					status = SetBoolValue(descriptor, bool.Parse(strValue));
					break;

				case TYPE_ENUM:
					// A null enum type is logged as a bad descriptor and returns false before any
					// parsing.
					System.Type		enumType = EnumTypeAt(GetIndexWithDescriptor(descriptor));
					if( enumType == null )
					{
						UnityEngine.Debug.LogErrorFormat("デスクリプタ({0})が不当", descriptor);
						return false;
					}
					// Enum.Parse takes a member name, matched with case, or a numeric string. A
					// number that no member has, such as "7", still parses, but the IsDefined
					// check in SetEnumValue then rejects it.
					status = SetEnumValue(descriptor, System.Enum.Parse(enumType, strValue));
					break;

				case TYPE_FLOAT:
					// float.Parse(string) reads the text with the number format of the current
					// culture.
					status = SetFloatValue(descriptor, float.Parse(strValue));
					break;

				case TYPE_INT:
					status = SetIntValue(descriptor, int.Parse(strValue));
					break;

				case TYPE_UINT:
					// uint.Parse rejects a negative such as "-1" with an OverflowException, which
					// is caught below.
					status = SetUIntValue(descriptor, uint.Parse(strValue));
					break;

				case TYPE_STRING:
					status = SetStringValue(descriptor, strValue);
					break;

				default:
					// Nil or any other type code is logged and returns false.
					UnityEngine.Debug.LogError("未実装");
					return false;
				}
			}
			catch( System.Exception )
			{
				// Every exception from inside the switch lands here, including those from
				// converters or valueChanged handlers that the setters call. The type is logged as
				// its numeric code.
				UnityEngine.Debug.LogErrorFormat("文字列({0})を{1}型に変換できない", strValue, type);
			}

			return status;
		}
		
		/// <summary>
		/// 指定文字列をセットする
		/// </summary>
		/// <param name="key">キー文字列</param>
		/// <param name="strValue">文字列</param>
		/// <returns>正しくセットできればtrue、できなければ(キーが見つからない場合はfalse)</returns>
		public virtual bool SetValueAsString(string key, string strValue)
		{
			// The key lookup takes no type, so the parser is chosen from the type of the
			// descriptor that is found.
			int		descriptor = GetDescriptorWithKey(key);
			if( descriptor == INVALID_DESCRIPTOR )
			{
				return false;
			}
			
			return SetValueAsString(descriptor, strValue);
		}

	//============================================================
	//	JSON
	//============================================================
		/// <summary>
		/// JSONから値を反映させる
		/// </summary>
		/// <param name="acc">JSONアクセサ</param>
		public void ReflectJSON(JSONAccessor acc)
		{
			// The dictionary sections are applied before the special-value arrays, so a key listed
			// both under "float" and in "nan" ends up as NaN. Every write goes through the key
			// setters, so unknown keys are ignored, and converters and valueChanged run for each
			// entry.
			if( acc == null )
			{
				return;
			}
			
			// 区分
			ReflectDictValues(acc, KEY_ENUM, ReflectEnum);

			// float
			ReflectDictValues(acc, KEY_FLOAT, ReflectFloat);

			// int
			ReflectDictValues(acc, KEY_INT, ReflectInt);

			// unsigned int
			ReflectDictValues(acc, KEY_UINT, ReflectUInt);

			// string
			ReflectDictValues(acc, KEY_STRING, ReflectString);

			// 特別なfloatやnilとか
			// trueはbool値
			ReflectArrayValues(acc, KEY_TRUE, ReflectTrue);
			
			// falsはbool値
			ReflectArrayValues(acc, KEY_FALSE, ReflectFalse);

			// NaNはfloat値
			ReflectArrayValues(acc, KEY_NAN, ReflectNaN);
			
			// 正の無限大はfloat値
			ReflectArrayValues(acc, KEY_POSITIVE_INFINITY, ReflectPositiveInfinity);
			
			// 負の無限大はfloat値
			ReflectArrayValues(acc, KEY_NEGATIVE_INFINITY, ReflectNegativeInfinity);
			
			// nullはstring値
			ReflectArrayValues(acc, KEY_NULL, ReflectNull);
		}
		
		/// <summary>
		/// For dictionary sections, key is the entry key; for arrays, it is the array element that
		/// names a preference.
		/// </summary>
		private delegate void Reflector(JSONAccessor acc, string key);

		private void ReflectDictValues(JSONAccessor acc, string key, Reflector rflc)
		{
			// 値が無い時は何もしない
			if( !acc.PushDictionaryForKey(key) )
			{
				return;
			}

			// 値を反映する
			foreach( string elKey in acc.keys )
			{
				rflc(acc, elKey);
			}
			
			// Reached only after a successful push, so the accessor goes back to the level it was
			// at before.
			acc.Pop();
		}
		
		private void ReflectEnum(JSONAccessor acc, string key)
		{
			string		value = acc.StringForKey(key);
			if( value == null )
			{
				return;
			}

			// Enum values are kept as text and parsed back by name or number; AppendJSON writes
			// them with ToString.
			SetValueAsString(key, value);
		}

		private void ReflectFloat(JSONAccessor acc, string key)
		{
			double		value = acc.RealForKey(key);
			// A NaN reading is skipped, so NaN reaches a float only through the "nan" array. A
			// double beyond float range becomes an infinity in the cast.
			if( double.IsNaN(value) )
			{
				return;
			}
			SetFloatValue(key, (float)value);
		}

		private void ReflectInt(JSONAccessor acc, string key)
		{
			try
			{
				// Any exception while reading or storing is swallowed, so one bad entry neither
				// stops the remaining keys nor skips the Pop in ReflectDictValues.
				SetIntValue(key, (int)acc.IntForKey(key));
			}
			catch( System.Exception )
			{
			}
		}

		private void ReflectUInt(JSONAccessor acc, string key)
		{
			try
			{
				// Swallows exceptions in the same way as ReflectInt.
				SetUIntValue(key, (uint)acc.IntForKey(key));
			}
			catch( System.Exception )
			{
			}
		}

		private void ReflectString(JSONAccessor acc, string key)
		{
			// Passes the accessor's result straight on, unlike ReflectEnum, which skips a null
			// reading.
			SetStringValue(key, acc.StringForKey(key));
		}

		private void ReflectArrayValues(JSONAccessor acc, string key, Reflector rflc)
		{
			// 値が無い時は何もしない
			if( !acc.PushArrayForKey(key) )
			{
				return;
			}

			// 値を反映する
			int		cnt = acc.count;
			for( int i = 0; i < cnt; i++ )
			{
				// The key parameter is reused to hold each array element in turn; null elements
				// are skipped.
				key = acc.StringAtIndex(i);
				if( key == null )
				{
					continue;
				}
				rflc(acc, key);
			}
			
			acc.Pop();
		}
		
		private void ReflectTrue(JSONAccessor acc, string key)
		{
			// Bools exist in JSON only as the "true" and "false" arrays; no bool dictionary is
			// written.
			SetBoolValue(key, true);
		}
		
		private void ReflectFalse(JSONAccessor acc, string key)
		{
			SetBoolValue(key, false);
		}
		
		private void ReflectNaN(JSONAccessor acc, string key)
		{
			SetFloatValue(key, float.NaN);
		}
		
		private void ReflectPositiveInfinity(JSONAccessor acc, string key)
		{
			SetFloatValue(key, float.PositiveInfinity);
		}
		
		private void ReflectNegativeInfinity(JSONAccessor acc, string key)
		{
			SetFloatValue(key, float.NegativeInfinity);
		}
		
		private void ReflectNull(JSONAccessor acc, string key)
		{
			// A key listed under "null" gets a null string, the reverse of CheckNull on output.
			SetStringValue(key, null);
		}
		
		/// <summary>
		/// JSONに現在の値を追加する
		/// </summary>
		/// <param name="jb">JSONビルダ</param>
		public JSONBuilder AppendJSON(JSONBuilder jb)
		{
			// With no builder given, a new one gets a root dictionary, which is popped at the end.
			// A given builder must sit on a dictionary; the sections go into it and it stays open
			// for the caller.
			bool		createBuilder = (jb == null);
			if( createBuilder )
			{
				jb = new JSONBuilder();
				jb.PushDictionary();
			}
			else if( jb.isCurrentDictionary == false )
			{
				UnityEngine.Debug.LogError("カレントが辞書ではないJSONBuilderを引数に指定した");
				// Nothing is written when the given builder's current container is not a
				// dictionary.
				return null;
			}

			// 区分
			AddJSONValues(jb, TYPE_ENUM, KEY_ENUM, null, AddEnumJSON);
			
			// float
			AddJSONValues(jb, TYPE_FLOAT, KEY_FLOAT, CheckValidFloat, AddFloatJSON);
			
			// int
			AddJSONValues(jb, TYPE_INT, KEY_INT, null, AddIntJSON);
			
			// unsigned int
			AddJSONValues(jb, TYPE_UINT, KEY_UINT, null, AddUIntJSON);
			
			// string
			AddJSONValues(jb, TYPE_STRING, KEY_STRING, CheckValidString, AddStringJSON);
			
			// 特別なfloatやnilとか
			// trueはbool値
			AddJSONValues(jb, TYPE_BOOL, KEY_TRUE, CheckTrue);

			// falesはbool値
			AddJSONValues(jb, TYPE_BOOL, KEY_FALSE, CheckFalse);

			// NaNはfloat値
			AddJSONValues(jb, TYPE_FLOAT, KEY_NAN, CheckNaN);

			// 正の無限大はfloat値
			AddJSONValues(jb, TYPE_FLOAT, KEY_POSITIVE_INFINITY, CheckPositiveInfinity);

			// 負の無限大はfloat値
			AddJSONValues(jb, TYPE_FLOAT, KEY_NEGATIVE_INFINITY, CheckNegativeInfinity);

			// nullはstring値
			AddJSONValues(jb, TYPE_STRING, KEY_NULL, CheckNull);
			
			// Only a builder created here is popped.
			if( createBuilder )
			{
				jb.Pop();
			}

			return jb;
		}
		
		// チェッカ
		private delegate bool ValueChecker(int index);
		
		// アダプタ
		private delegate void ValueAdder(JSONBuilder jb, string key, int index);
		
		// JSONにチェッカとアダプタを指定して値を追加する
		private void AddJSONValues(JSONBuilder jb, int type, string key, ValueChecker chkr, ValueAdder adder)
		{
			// isFirst delays PushDictionary until the first accepted entry, so a type with no
			// qualifying values writes no section, and Pop runs only after a push. Example: float
			// values 1.5, NaN and 2 give a "float" dictionary with two entries, while the NaN key
			// goes to the "nan" array.
			bool		isFirst = true;
			var descList = GetDescriptorsWithValueTYpe(type);
			foreach( int descriptor in descList )
			{
				int		index = GetIndexWithDescriptor(descriptor);
				
				// 文字列が有効で無いなら追加しない
				if( chkr != null
				&& !chkr(index) )
				{
					continue;
				}

				// 初回なら辞書を作る
				if( isFirst )
				{
					isFirst = false;
					jb.PushDictionary(key);
				}
				// Each entry is named by the preference key, which is what ReflectJSON looks up
				// when reading back.
				adder(jb, GetKeyWithDescriptor(descriptor), index);
			}
			
			if( !isFirst )
			{
				jb.Pop();
			}
		}
		
		// JSONにチェッカを指定して値を追加する
		private void AddJSONValues(JSONBuilder jb, int type, string key, ValueChecker chkr)
		{
			// Only key names are written; the array's name carries the value, so a key whose bool
			// is true is listed under "true".
			bool		isFirst = true;
			var descList = GetDescriptorsWithValueTYpe(type);
			foreach( int descriptor in descList )
			{
				int		index = GetIndexWithDescriptor(descriptor);
				
				// 文字列が指定した値で無いなら追加しない
				if( chkr != null
				&& !chkr(index) )
				{
					continue;
				}

				// 初回なら配列を作る
				if( isFirst )
				{
					isFirst = false;
					jb.PushArray(key);
				}
				jb.AddStringValue(GetKeyWithDescriptor(descriptor));
			}
			
			if( !isFirst )
			{
				jb.Pop();
			}
		}
		
		// JSONに区分を追加するアダプタ
		private void AddEnumJSON(JSONBuilder jb, string key, int index)
		{
			// No checker guards enum entries, so _enumList must hold a non-null value at every
			// enum index.
			jb.AddStringValue(key, _enumList[index].ToString());
		}
		
		// float値が有効なフォーマットかを返す
		private bool CheckValidFloat(int index)
		{
			if( _floatList == null || index >= _floatList.Count )
			{
				return false;
			}
			
			// A float key that was never written since the list was recreated lies past the end
			// of the list and is skipped.
			float		val = _floatList[index];
			// NaN and the infinities are left to their own arrays, because a JSON number cannot
			// hold them.
			if( float.IsNaN(val) || float.IsInfinity(val) )
			{
				return false;
			}
			return true;
		}
		
		// JSONにfloat値を追加するアダプタ
		private void AddFloatJSON(JSONBuilder jb, string key, int index)
		{
			jb.AddRealValue(key, (double)_floatList[index]);
		}
		
		// JSONに符号付整数を追加するアダプタ
		private void AddIntJSON(JSONBuilder jb, string key, int index)
		{
			// int has no checker, so a slot past the end is skipped here, after AddJSONValues has
			// already opened the "int" dictionary.
			if( _intList == null || index >= _intList.Count )
			{
				return;
			}
			jb.AddIntValue(key, _intList[index]);
		}
		
		// JSONに符号なし整数を追加するアダプタ
		private void AddUIntJSON(JSONBuilder jb, string key, int index)
		{
			if( _uintList == null || index >= _uintList.Count )
			{
				return;
			}
			// Widened to long so that uint values above int.MaxValue, up to 4294967295, keep their
			// value.
			jb.AddIntValue(key, (long)_uintList[index]);
		}
		
		// 文字列が有効なフォーマットかを返す
		private bool CheckValidString(int index)
		{
			if( _stringList == null || index >= _stringList.Count )
			{
				return false;
			}
			
			string		value = _stringList[index];
			// A null string is left out here and is written in the "null" array by CheckNull
			// instead.
			if( value == null )
			{
				return false;
			}
			return true;
		}
		
		// JSONに文字列を追加するアダプタ
		private void AddStringJSON(JSONBuilder jb, string key, int index)
		{
			jb.AddStringValue(key, _stringList[index]);
		}
		
		// 値がtrueかを返す
		private bool CheckTrue(int index)
		{
			// A slot past the end of the list counts as neither true nor false, so an unwritten
			// bool appears in neither array.
			if( _boolList == null || index >= _boolList.Count )
			{
				return false;
			}
			
			return _boolList[index];
		}

		// 値がfalseかを返す
		private bool CheckFalse(int index)
		{
			if( _boolList == null || index >= _boolList.Count )
			{
				return false;
			}
			
			return !_boolList[index];
		}
		
		// 値がNaNかを返す
		private bool CheckNaN(int index)
		{
			if( _floatList == null || index >= _floatList.Count )
			{
				return false;
			}
			
			return float.IsNaN(_floatList[index]);
		}
		
		// 値が正の無限大かを返す
		private bool CheckPositiveInfinity(int index)
		{
			if( _floatList == null || index >= _floatList.Count )
			{
				return false;
			}
			
			return float.IsPositiveInfinity(_floatList[index]);
		}

		// 値が負の無限大かを返す
		private bool CheckNegativeInfinity(int index)
		{
			if( _floatList == null || index >= _floatList.Count )
			{
				return false;
			}
			
			return float.IsNegativeInfinity(_floatList[index]);
		}
		
		// 値がnullかを返す
		private bool CheckNull(int index)
		{
			if( _stringList == null || index >= _stringList.Count )
			{
				return false;
			}
			
			return (_stringList[index] == null);
		}

	//============================ PRIVATE =======================//
		/// 値の比較
		private delegate bool IsEquals<T>(T src, T dst);
		
		/// 値の変換
		private delegate bool ConvertValue<T>(Preferences prefs, int descriptor, ref T value);

	//============================================================
	//	値の変更通知
	//============================================================
		/// <summary>
		/// 値が変更された時に通知する通知先メソッド
		/// </summary>
		public delegate void ValueChanged(
			/// プリファレンス
			Preferences prefs,
			/// ディスクリプタ
			int descriptor);

	//============================================================
	//	IValueConverter
	//============================================================
		/// <summary>
		/// Preferencesクラスの値の入出力に対する変換を行う制御方法を提供インターフェイス定義
		/// </summary>
		public interface IValueConverter
		{
			/// <summary>
			/// データから真偽値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			bool ConvertBoolValue(
				/// プリファレンス
				Preferences prefs,
				/// ディスクリプタ
				int descriptor,
				/// 値
				ref bool value);

			/// <summary>
			/// データから浮動小数値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			bool ConvertFloatValue(
				/// プリファレンス
				Preferences prefs,
				/// ディスクリプタ
				int descriptor,
				/// 値
				ref float value);

			/// <summary>
			/// データから符号付整数値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			bool ConvertIntValue(
				/// プリファレンス
				Preferences prefs,
				/// ディスクリプタ
				int descriptor,
				/// 値
				ref int value);

			/// <summary>
			/// データから符号なし整数値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			bool ConvertUIntValue(
				/// プリファレンス
				Preferences prefs,
				/// ディスクリプタ
				int descriptor,
				/// 値
				ref uint value);

			/// <summary>
			/// データから文字列値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			bool ConvertStringValue(
				/// プリファレンス
				Preferences prefs,
				/// ディスクリプタ
				int descriptor,
				/// 値
				ref string value);
		}
		
		/// <summary>
		/// IValueConverter を実装した基本クラス
		/// コンバート方法を提供するだけ
		/// </summary>
		public abstract class ValueConverter : IValueConverter
		{
			/// <summary>
			/// データから真偽値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			public bool ConvertBoolValue(Preferences prefs, int descriptor, ref bool value)
			{
				// Every method accepts the value unchanged. The methods are not virtual, so a
				// subclass can change them only by implementing IValueConverter again.
				return true;
			}
			
			/// <summary>
			/// データから浮動小数値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			public bool ConvertFloatValue(Preferences prefs, int descriptor, ref float value)
			{
				return true;
			}

			/// <summary>
			/// データから符号付整数値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			public bool ConvertIntValue(Preferences prefs, int descriptor, ref int value)
			{
				return true;
			}

			/// <summary>
			/// データから符号なし整数値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			public bool ConvertUIntValue(Preferences prefs, int descriptor, ref uint value)
			{
				return true;
			}

			/// <summary>
			/// データから文字列値に変換する
			/// </summary>
			/// <param name="prefs">プリファレンス</param>
			/// <param name="descriptor">ディスクリプタ</param>
			/// <param name="value">値</param>
			/// <returns>変換できればtrue、できなければfalse</returns>
			public bool ConvertStringValue(Preferences prefs, int descriptor, ref string value)
			{
				return true;
			}
		}
	}
}
