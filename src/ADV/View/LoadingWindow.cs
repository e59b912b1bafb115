/*
 * Shows a loading message whose trailing dots grow from none to three once per second. Setting
 * text stores the message, widens its Text to fit the message plus three dots and restarts the dot
 * timer. Update does nothing until a message has been set, then rewrites the Text with the current
 * dot suffix.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.View
{
	/// <summary>
	/// ロード中ウィンドウ。
	/// </summary>
	public class LoadingWindow : MonoBehaviour
	{
		//* <<Instance>> *

		private CanvasGroup canvasGroup
		{
			get
			{
				CanvasGroup ret = _canvasGroup;
				if (ret == null)
				{
					ret = gameObject.GetComponent<CanvasGroup>();
					_canvasGroup = ret;
				}

				return ret;
			}
		}

		/// <summary>
		/// 透明度。
		/// </summary>
		public float alpha
		{
			set
			{
				canvasGroup.alpha = value;
			}
			get
			{
				return canvasGroup.alpha;
			}
		}
		
		/// <summary>
		/// 表示テキスト。
		/// </summary>
		public string text
		{
			set
			{
				// 差がなければ何もしない。

				string textText = _textText;

				// Setting the same message again returns here, so the dot animation is not
				// restarted.
				if (string.Equals(value, textText))
				{
					return;
				}

				_textText = value;

				// Text再取得。

				Text text = _text;
				if (text == null)
				{
					_text = text = base.GetComponentInChildren<Text>();
					
					if (text == null)
					{
						return;
					}
				}

				// （デフォルトアセットで）テキスト幅をウィンドウ幅に固定。

				RectTransform textTransform = (RectTransform)text.transform;
				Vector2 size = textTransform.sizeDelta;
				size.x = ((RectTransform)transform).sizeDelta.x;
				textTransform.sizeDelta = size;
				
				// テキストを表示。

				text.text = value + "...";

				// Width is fixed to the text with all three dots, so the box does not resize as
				// the dots come and go.
				size.x = text.preferredWidth;
				textTransform.sizeDelta = size;
				
				text.text = value;

				// 「.」明滅コントロール情報初期化。

				_periodCount = 0;
				_timeForPeriod = 0f;

				if (_periods == null)
				{
					_periods = new string[4] { "", ".", "..", "..." };
				}
			}
			get
			{
				return _textText;
			}
		}
		
		private void Update()
		{
			if (_textText == null)
			{
				return;
			}
			
			// The timer wraps every second. If one frame's delta is so large that the timer is
			// still over a second after wrapping, it restarts at 0.
			if ((_timeForPeriod += Time.deltaTime) > 1f)
			{
				if ((_timeForPeriod -= 1f) > 1f)
				{
					_timeForPeriod = 0f;	// 極端な設定でハマるのを避ける。
				}
			}
			
			// At 10 steps per second with four suffixes, 0.0–0.1s shows no dots, 0.1 one, 0.2 two,
			// and from 0.3 to the end of the second three, since the count is clamped to 3.
			var nowPeriodCount = (int)(_timeForPeriod * PERIOD_STEPS_PER_SECOND);
			var maxPeriodCount = _periods.Length;
			
			if (nowPeriodCount >= maxPeriodCount)
			{
				nowPeriodCount = maxPeriodCount - 1;
			}
			
			// The Text is rewritten only when the dot count changes.
			if (nowPeriodCount == _periodCount)
			{
				return;
			}

			_periodCount = nowPeriodCount;
			
			_text.text = _textText + _periods[_periodCount];
		}
		
		
		//* <<Variables>> *

		Text		_text;
		CanvasGroup	_canvasGroup;
		string		_textText;
		
		int			_periodCount;
		float		_timeForPeriod;
		string[]	_periods;
		
		//* <<Constant>> *
		
		const float	PERIOD_STEPS_PER_SECOND	= 10f;
	}
}
