/*
 * Holds one default AlertLocalizer for the whole program in a static field, and lets subclasses
 * choose which button of an alert counts as cancel. The base rule picks the first button whenever
 * there is at least one.
 */
namespace VELVEREN.Controller
{
	//============================================================
	//	AlertLocalizer
	//============================================================
	/// <summary>
	/// Ｕの警告ダイアログをローカライズする機能の提供
	/// </summary>
	//============================================================
	public abstract class AlertLocalizer
	{
	//============================================================
	//	ローカライザ
	//============================================================
		/// <summary>
		/// システムが使うＵのデフォルト警告ダイアログの参照/指定
		/// </summary>
		/// <value>システムが使うＵのデフォルト警告ダイアログ</value>
		public static AlertLocalizer defaultAlertLocalizer
		{
			get { return _default; }
			set { _default = value; }
		}
		/// <summary>
		/// Static, so every caller shares one instance; it stays null until a value is assigned
		/// through defaultAlertLocalizer.
		/// </summary>
		private static AlertLocalizer	_default;
		
	//============================================================
	//	仮想メソッド
	//============================================================
		/// <summary>
		/// キャンセルボタンのインデックスを返す
		/// デフォルトは先頭を返すので、任意の場合はオーバーライドすること
		/// </summary>
		/// <param name="buttonCount">ボタン数</param>
		/// <returns>キャンセルボタンのインデックス、キャンセルボタンが無い時は-1</returns>
		public virtual int GetCancelButtonIndex(int buttonCount)
		{
			// A count of zero or less means there are no buttons, so -1 reports that there is no
			// cancel button. For 3 buttons the result is 0.
			if( buttonCount <= 0 )
			{
				return -1;
			}
			return 0;
		}
	}

	//============================================================
	//	AlertLocalizerJaJP
	//============================================================
	/// <summary>
	/// AlertLocalizer-JP
	/// </summary>
	//============================================================
	public class AlertLocalizerJaJP : AlertLocalizer
	{
	}
}
