/*
 * Drives the adventure message window. Incoming text is split into pages by the hyphenator, and
 * each page is shown in turn through the animated Text component. Pages advance on player input,
 * on a timer in auto mode, or at once in skip mode. SetText stores the string and its options,
 * chooses a reveal speed from the preferences and the current mode, and starts the first page.
 * When a page's reveal ends, TextAnimationFinished either waits, schedules an auto advance, or
 * feeds the next page. After the last page, _FeedText calls finishTextHandler. The window also
 * manages its toolbar buttons, name, face icon, position and visibility.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ADV.Data;
using ADV.Controller;
using ADV.Resource;


using UnityEngine.UI;



namespace ADV
{
	namespace View
	{
		[Serializable]
		public class TextWindow : MonoBehaviour, VELVEREN.Display.IHidden
		{
#pragma warning disable 414
			/// <summary>
			/// Each index is both a bit position in ButtonEnabled and a slot in _buttons, so the
			/// serialized button array must follow this order.
			/// </summary>
			private const short BUTTON_INDEX_SAVE				= 0;
			private const short BUTTON_INDEX_LOAD				= 1;
			private const short BUTTON_INDEX_QUICK_SAVE			= 2;
			private const short BUTTON_INDEX_QUICK_LOAD			= 3;
			private const short BUTTON_INDEX_AUTO				= 4;
			private const short BUTTON_INDEX_SKIP				= 5;
			private const short BUTTON_INDEX_LOG				= 6;
			private const short BUTTON_INDEX_PREVIOUS_CHOOSE	= 7;
			private const short BUTTON_INDEX_SYSTEM				= 8;

			[Flags]
			public enum ButtonEnabled : short
			{
				Save			= 1 << BUTTON_INDEX_SAVE
				, Load			= 1 << BUTTON_INDEX_LOAD
				, QuickSave		= 1 << BUTTON_INDEX_QUICK_SAVE
				, QuickLoad		= 1 << BUTTON_INDEX_QUICK_LOAD
				, Auto			= 1 << BUTTON_INDEX_AUTO
				, Skip			= 1 << BUTTON_INDEX_SKIP
				, Log			= 1 << BUTTON_INDEX_LOG
				, PreviousChoose= 1 << BUTTON_INDEX_PREVIOUS_CHOOSE
				, System		= 1 << BUTTON_INDEX_SYSTEM
			}

			public const ButtonEnabled ALL_BUTTON_ENABLED
				= ButtonEnabled.Save | ButtonEnabled.Load
				| ButtonEnabled.QuickSave | ButtonEnabled.QuickLoad
				| ButtonEnabled.Auto | ButtonEnabled.Skip
				| ButtonEnabled.Log | ButtonEnabled.PreviousChoose
				| ButtonEnabled.System;
			/// <summary>
			/// Leaves out the save, load, quick save, quick load and previous-choice buttons.
			/// </summary>
			public const ButtonEnabled OMAKE_BUTTON_ENABLED
				= ButtonEnabled.Auto | ButtonEnabled.Skip
				| ButtonEnabled.Log | ButtonEnabled.System;

			public enum TextMode : int
			{
				Normal = 0
				, Auto
				, Skip
			}
#pragma warning restore 414

			public delegate void FinishTextHandler(TextWindow textWindow);




			private const string NOTIFICATION_KEY_TEXT_MODE = "textMode";



			private int _fontSize				= 2;
			private JPNTextHypenatorInfo _hypenatorInfo;
			[SerializeField]
			private UnityEngine.UI.Text _nameText;
			[SerializeField]
			private RawImage _faceIcon;
			[SerializeField]
			private Text _text;
			[SerializeField]
			private UnityEngine.UI.Text _tempText;
			[SerializeField]
			private ImageAnimator _nextIcon;
			[SerializeField]
			private Button[] _buttons;
			private RawImage _windowImage;
			private Vector3 _basePos;
			private AttributedTextInfo _textInfo;
			private bool _kickOut;
			[SerializeField]
			private UnityEngine.UI.Text _debugText;
			private ToggleButton _automodeButton;
			private ToggleButton _skipmodeButton;
			private Vector2 _faceIconBasePos;
			public FinishTextHandler finishTextHandler;

			private string _baseText;
			private List<string> _textList;
			private int _textIndex;
			private TextMode _textMode;
			private bool _textSkipped;
			private ButtonEnabled _buttonEnabled;
			private ButtonEnabled _buttonInteractable;
			private bool _hidden;
			private bool _invisible;
			private bool _textDisplay				= true;
			private string _chrId;
			private bool _alreadyRead;
			private bool _returnToSpace;
			private Coroutine _automodeCoroutine;




			#region 外部関数

			/// <summary>
			/// Must run before Clear, which dereferences the auto and skip toggle buttons found
			/// here. Both masks are assigned directly while every button is made interactable, so
			/// the masks and the actual button states start out in agreement.
			/// </summary>
			public void Init()
			{
				TellChangeParentSize();

				_buttonInteractable = _buttonEnabled = ButtonEnabled.Save
					| ButtonEnabled.Load
					| ButtonEnabled.QuickSave | ButtonEnabled.QuickLoad
					| ButtonEnabled.Auto | ButtonEnabled.Skip
					| ButtonEnabled.Log | ButtonEnabled.PreviousChoose
					| ButtonEnabled.System;

				foreach(Button button in _buttons)
					button.interactable = true;
				_automodeButton		= _buttons[BUTTON_INDEX_AUTO] as ToggleButton;
				_skipmodeButton		= _buttons[BUTTON_INDEX_SKIP] as ToggleButton;
				nextIconHidden		= true;
			}


			/// <summary>
			/// The text-mode notification is removed only when the mode was not already Normal.
			/// </summary>
			public void Clear()
			{
				_baseText					= null;
				_textList					= null;
				_textIndex					= 0;
				if(_textMode != TextMode.Normal)
				{
					_textMode = TextMode.Normal;
					Adventure.adventure.notificationController.DisappearNotification(NOTIFICATION_KEY_TEXT_MODE);
				}
				_textSkipped				= false;
				_chrId						= null;
				_alreadyRead				= false;
				_textDisplay				= true;
				StopAutomodeCoroutine();
				_text.text					= null;
				isTextPaused				= false;
				nextIconHidden				= true;
				fontScale					= 1F;
				SetPosOffset(Vector2.zero);
				SetName(null);
				SetFaceIconWithKey(null);
				SetButtonInteractable(ButtonEnabled.Save | ButtonEnabled.Load
					| ButtonEnabled.QuickSave | ButtonEnabled.QuickLoad
					| ButtonEnabled.Auto | ButtonEnabled.Skip | ButtonEnabled.Log
					| ButtonEnabled.PreviousChoose | ButtonEnabled.System);
				_automodeButton.isToggled	= false;
				_skipmodeButton.isToggled	= false;
			}


			public void SetPosOffset(Vector2 ofs)
			{
				Vector3 local = _basePos;
				local.x += ofs.x;
				local.y += ofs.y;
				transform.localPosition	= local;
			}

			/// <summary>
			/// Places the window at x 0 and at the parent rect's minimum y. SetPosOffset later adds
			/// offsets to this base position.
			/// </summary>
			public void TellChangeParentSize()
			{
				_basePos =
					new Vector3(
						0F
						, ((RectTransform)transform.parent).rect.y
						, 0F
					);
				transform.localPosition	= _basePos;
			}


			/// <summary>
			/// Clamps the value to the range 0.3–1.5 and applies it to both x and y. The getter
			/// reads only x.
			/// </summary>
			public float fontScale
			{
				get { return _text.transform.localScale.x; }
				set
				{
					if(value > 1.5F)
						value = 1.5F;
					else if(value < 0.3F)
						value = 0.3F;

					Transform parTra = _text.transform;
					Vector3 scale = parTra.localScale;
					scale.y = scale.x = value;
					parTra.localScale = scale;
				}
			}


			public TextMode textMode { get { return _textMode; } }

			public bool isTextSkipped { get { return _textSkipped; } }

			public string nameText
			{
				get { return _nameText == null ? null : _nameText.text; }
				set
				{
					if(_nameText == null)
						return;
					_nameText.text = value;
				}
			}

			public bool nextIconHidden
			{
				get { return _nextIcon == null ? true : _nextIcon.hidden; }
				set
				{
					if(_nextIcon == null)
						return;
					_nextIcon.hidden = value;
				}
			}

			/// <summary>
			/// A null key or a key with no resource leaves the icon transparent with zero size.
			/// Otherwise the icon is white and sized to the texture's pixels. Its position is the
			/// base position plus a per-key offset scaled by the icon's local scale.
			/// </summary>
			public void SetFaceIconWithKey(string key)
			{
				Texture2D texture = null;
				Settings settings	= Settings.settings;


				if(key != null)
				{
					ResourceHolder resHoldr = settings.systemResources.ResourceHolderWithKey(key);
						if(resHoldr != null)
							texture = resHoldr.texture;
				}

				_faceIcon.texture = texture;
				Color color;
				Vector2 texVec;
				if(texture == null)
				{
					color	= Color.clear;
					texVec	= Vector2.zero;
				}
				else
				{
					color	= Color.white;
					texVec	= new Vector2(texture.width, texture.height);
				}
				_faceIcon.color = color;
				RectTransform rTra = (RectTransform)_faceIcon.transform;
				rTra.localPosition = _faceIconBasePos + settings.CreateFaceIconOffset(key) * (Vector2)rTra.localScale;
				rTra.sizeDelta = texVec;
			}

			/// <summary>
			/// _tempText is the text Awake hands to the hyphenator, so measuring and display stay
			/// at the same size. The current message is then re-split, because page breaks depend
			/// on the font size.
			/// </summary>
			public int fontSize
			{
				get { return _fontSize; }
				set
				{
					if(value == _fontSize)
						return;

					_fontSize		= value;
					_text.fontSize	= value;
					_tempText.fontSize = value;
					_hypenatorInfo.Setup(0);

					RestartText();
				}
			}

			public bool hyphnationKickout
			{
				get { return _kickOut; }
				set { _kickOut = value; }
			}

			public bool isHidden
			{
				get { return _hidden; }
				set { SetActive(value, ref _hidden); }
			}
			public bool isInvisible
			{
				get { return _invisible; }
				set { SetActive(value, ref _invisible); }
			}
			public bool isHiddenOrInvisible { get { return _hidden || _invisible; } }
			public bool isInvisibleNotHidden { get { return _invisible && !_hidden; } }
			/// <summary>
			/// The GameObject is active only while both flags are false. For example, clearing the
			/// hidden flag while the invisible flag is still set keeps it inactive.
			/// </summary>
			private void SetActive(bool value, ref bool @set)
			{
				if(value == @set)
					return;

				@set = value;
				gameObject.SetActive(!(_hidden || _invisible));
			}

			public bool isTextAnimating { get { return _text.isAnimating; } }

			public bool isTextPaused
			{
				get { return _text.isPaused; }
				set { _text.isPaused = value; }
			}

			public UnityEngine.UI.Text debugText { get { return _debugText; } }


			private void Awake()
			{
				_windowImage	= GetComponent<RawImage>();
				_textInfo		= new AttributedTextInfo(_text);


				_hypenatorInfo	= new JPNTextHypenatorInfo();
				if(_tempText != null)
					_hypenatorInfo.text	= _tempText;
				if(_nameText != null)
					_nameText.text = null;
				_text.text		= null;
				// Routes each page's end of reveal into this window's paging logic.
				_text.finishAnimationHandler = TextAnimationFinished;

				_hypenatorInfo.Setup(0);
				_faceIconBasePos = _faceIcon.transform.localPosition;
			}


			public void SetName(string name)
			{
				_nameText.text = name;
			}

			public bool nameHidden
			{
				get { return !_nameText.gameObject.activeSelf; }
				set { _nameText.gameObject.SetActive(!value); }
			}




			/// <summary>
			/// Any pending auto-mode advance is cancelled first, so an old timer cannot feed the
			/// new message. Text that is not displayed is drawn in Color.clear.
			/// </summary>
			public void SetText(
				string			text
				, string		chrId
				, Color			color
				, bool			returnToSpace
				, bool			alreadyRead
				, bool			textDisplay
			)
			{
				StopAutomodeCoroutine();

				_returnToSpace = returnToSpace;
				_chrId = chrId;
				_alreadyRead = alreadyRead;
				_textDisplay	= textDisplay;
				_text.color	= _textDisplay ? color : Color.clear;

				SetTextSpeed();
				_baseText = text;
				RestartText();
			}


			/// <summary>
			/// A rate of 1000 chars/s with a zero appear time means instant display: there is no
			/// fade or scale window. The speed is instant when the text is not displayed or a skip
			/// is requested, and otherwise depends on the mode's preferences. Changing the speed
			/// through these setters stops a running animation in Text.
			/// </summary>
			private void SetTextSpeed()
			{
				if(_textDisplay && !Adventure.adventure.hasSkipRequesting)
				{
					GamePreferencesReflectData reflectData = Settings.settings.gamePreferencesReflectData;
					GamePreferences preferences = reflectData.gamePreferences;
					bool cond;

					float charCount = 1000F;
					float charTime	= 0F;
					switch(_textMode)
					{
					case TextMode.Normal:
						cond = preferences.isTextDisplayImmediately;
						if(!cond)
							cond	= _alreadyRead && preferences.isAlreadyTextDisplayImmediately;
						if(!cond)
						{
							charCount	= reflectData.appearsChrCountInSecond;
							charTime		= reflectData.chrAppearTime;
						}
						break;

					case TextMode.Auto:
						cond = reflectData.isAutomodeTextDisplayImmediately;
						if(!cond)
							cond	= _alreadyRead && preferences.isAlreadyTextDisplayImmediately;
						if(!cond)
						{
							charCount	= reflectData.automodeAppearsChrCountInSecond;
							charTime		= reflectData.automodeChrAppearTime;
						}
						break;

					case TextMode.Skip:
						// Skip mode reveals instantly only read text, unless skipping unread text
						// is allowed. Otherwise it uses the normal speed.
						cond = _alreadyRead || preferences.isSkipUnreadText;
						if(!cond)
						{
							charCount	= reflectData.appearsChrCountInSecond;
							charTime		= reflectData.chrAppearTime;
						}
						break;

					default:
						cond = true;
						break;
					}

					if(!cond)
					{
						_text.appearsCharCountInSecond	= charCount;
						_text.characterAppearTime		= charTime;
						return;
					}
				}

				_text.appearsCharCountInSecond	= 1000F;
				_text.characterAppearTime		= 0F;
			}


			/// <summary>
			/// ŒŸ³
			/// </summary>
			private void RestartText()
			{
				// Called from SetText and from the fontSize setter. It does nothing if no message
				// is set or the conversion yields no pages.
				if(_baseText == null)
					return;

				_textList = Settings.settings.jpnTextHypenator.ConvertText(
					_hypenatorInfo, _baseText, _kickOut, _returnToSpace
				);

				int textCount;
				if(ReferenceEquals(_textList, null) || (textCount = _textList.Count) == 0)
					return;

				// Hidden text jumps straight to the last page, so its reveal ends the message
				// almost immediately.
				_textIndex = _textDisplay ? 0 : textCount - 1;
				_text.text = _textList[_textIndex];
				_text.StartAnimation();
			}


			/// <summary>
			/// ŒŸ³
			/// </summary>
			private void TextAnimationFinished(Text text)
			{
				// After this, _textIndex points to the next page to show. Reaching Count marks the
				// message as fully shown for _FeedText.
				if(_textIndex < _textList.Count)
					_textIndex++;

				_textSkipped		= false;
				nextIconHidden		= false;
				// A global skip request overrides the mode and advances at once.
				if(Adventure.adventure.hasSkipRequesting)
				{
					_textSkipped = true;
					_FeedText();
					return;
				}
				switch(_textMode)
				{
				case TextMode.Auto:
					nextIconHidden = true;
					// The coroutine runs on the Adventure object, and WaitAutomode itself waits
					// while this window is inactive.
					_automodeCoroutine = Adventure.adventure.StartCoroutine(WaitAutomode());
					break;

				case TextMode.Skip:
					if(_alreadyRead || Settings.settings.gamePreferences.isSkipUnreadText)
					{
						_textSkipped = true;
						_FeedText();
						break;
					}
					// Unread text without permission to skip unread text falls back to waiting for
					// input.
					goto case TextMode.Normal;

				case TextMode.Normal:
					break;
				}
			}


			/// <summary>
			/// Does nothing when no page is being revealed or waiting for input.
			/// </summary>
			public void StartInstantSkip()
			{
				if(nextIconHidden && !_text.isAnimating)
					return;

				_textSkipped = true;
				_FeedText();
			}


			/// <summary>
			/// Waits at least one frame, and then for the auto-mode delay. Optionally it also waits
			/// for the voice to stop, and then for the window to become active, before advancing.
			/// </summary>
			private IEnumerator WaitAutomode()
			{
				Settings			settings		= Settings.settings;
				GamePreferencesReflectData refData	= settings.gamePreferencesReflectData;
				float time = refData.textWaitOnAutoMode;
				do
				{
					yield return null;
				}
				while((time -= Time.deltaTime) > 0F);

				if(refData.isWaitVoiceOnAutoMode)
				{
					VoiceController voiceCtrl = Adventure.adventure.voiceController;
					while(voiceCtrl.isPlaying)
						yield return null;
				}

				nextIconHidden = false;
				while(!gameObject.activeSelf)
					yield return null;
				_FeedText();

				_automodeCoroutine = null;
			}

			private void StopAutomodeCoroutine()
			{
				if(_automodeCoroutine != null)
				{
					Adventure.adventure.StopCoroutine(_automodeCoroutine);
					_automodeCoroutine	= null;
				}
			}


			public void ChangeAutomode()
			{ ChangeModeCommon(_textMode == TextMode.Auto ? TextMode.Normal : TextMode.Auto); }
			public void ChangeSkipmode()
			{ ChangeModeCommon(_textMode == TextMode.Skip ? TextMode.Normal : TextMode.Skip); }

			/// <summary>
			/// Cancels a pending auto advance and shows the next icon, so the current page counts
			/// as finished. Entering Auto or Skip while a page is waiting or revealing feeds it at
			/// once. The notification key is built from the mode name, for example
			/// "textModeTitle_Auto".
			/// </summary>
			private void ChangeModeCommon(TextMode textMode)
			{
				NotificationController notify = Adventure.adventure.notificationController;
				notify.DisappearNotification(NOTIFICATION_KEY_TEXT_MODE);
				_textMode = textMode;
				if(_automodeCoroutine != null)
				{
					StopAutomodeCoroutine();
					nextIconHidden = false;
				}

				if(_textMode == TextMode.Skip)
					Adventure.adventure.ResetInstantSkip();
				if(_textMode != TextMode.Normal)
					notify.AppearNotification(
						Settings.settings.systemLocalizedStrings, NOTIFICATION_KEY_TEXT_MODE
						, "textModeTitle_" + _textMode, true
					);
				_textSkipped = false;
				if(_textMode != TextMode.Normal && (!nextIconHidden || _text.isAnimating))
					_FeedText();

				_automodeButton.isToggled	= _textMode == TextMode.Auto;
				_skipmodeButton.isToggled	= _textMode == TextMode.Skip;
			}



			/// <summary>
			/// Handles player input. In Normal mode, a click during a reveal completes the page, or
			/// with click-to-next-page it ends the whole message. In Auto mode, input turns auto
			/// off when automodeChangable is set; otherwise it acts as Normal. In Skip mode, input
			/// turns skip off. Returns true only when finishTextHandler was called.
			/// </summary>
			public bool FeedText(bool automodeChangable)
			{
				switch(_textMode)
				{
				case TextMode.Normal:
					if(_text.isAnimating)
					{
						StopAutomodeCoroutine();
						nextIconHidden = false;
						if(Settings.settings.gamePreferences.isClickToNextPage)
						{
							// Jumping the index to Count and aborting, without the finish
							// callback, makes _FeedText end the message right away. The next icon
							// was just shown, so the guard in _FeedText passes.
							_textIndex = _textList.Count;
							_text.AbortAnimation();
							return _FeedText();
						}
						_text.FinishAnimation();
					}
					else
						return _FeedText();
					break;

				case TextMode.Auto:
					if(!automodeChangable)
						goto case TextMode.Normal;
					ChangeAutomode();
					break;

				case TextMode.Skip:
					ChangeSkipmode();
					break;
				}
				return false;
			}

			private bool _FeedText()
			{
				if(isHidden || _textList == null)
					return false;



				// The next-icon state guards the handler: once it is hidden here, further calls
				// return false until a page finishes again.
				if(_textIndex >= _textList.Count)
				{
					if(nextIconHidden)
						return false;
					nextIconHidden = true;
					if(finishTextHandler != null)
						finishTextHandler(this);
					return true;
				}

				// A page still revealing is completed first; only a later call shows the next
				// page.
				if(_text.isAnimating)
					_text.FinishAnimation();
				else
				{
					_text.text = _textList[_textIndex];
					_text.StartAnimation();
					nextIconHidden = true;
				}
				return false;
			}




			/// <summary>
			/// Reapplies the window opacity, the text speed and the text attributes. The text
			/// colour is chosen by the speaker's character ID, with separate colours for read and
			/// unread text.
			/// </summary>
			public void ReflectGamePreferences()
			{
				Settings settings = Settings.settings;
				Color winColor = _windowImage.color;
				winColor.a = settings.gamePreferences.messageWindowOpaqueRatio;
				_windowImage.color = winColor;
				SetTextSpeed();
				GamePreferencesTool.ReflectText(_textInfo);

				IVolumeTextColorGetter volTextColGetter =
					Adventure.adventure.VolumeTextColorGetterWithCharacterID(_chrId);
				_text.color = _alreadyRead ? volTextColGetter.alreadyReadTextColor : volTextColGetter.textColor;
			}


			/// <summary>
			/// Only buttons whose bit differs between prevValue and newValue are touched. Each such
			/// button becomes interactable only if its bit is set in both newValue and otherValue.
			/// For example, clearing Save from the interactable mask disables button 0 even though
			/// it is still enabled.
			/// </summary>
			private ButtonEnabled _SetButtonEnabled(
				ButtonEnabled newValue
				, ButtonEnabled prevValue
				, ButtonEnabled otherValue
			)
			{
				if(newValue != prevValue)
				{
					short new_		= (short)newValue;
					short prev_		= (short)prevValue;
					short other_	= (short)otherValue;
					short flag		= 1;
					int count	= _buttons.Length;

					for(short i = 0; i < count; i++)
					{
						if(((flag & new_) ^ (flag & prev_)) != 0)
							_buttons[i].interactable = (flag & new_ & other_) != 0;

						flag <<= 1;
					}
				}
				return newValue;
			}


			public void SetButtonEnabled(ButtonEnabled buttonEnabled)
			{
				_buttonEnabled = _SetButtonEnabled(buttonEnabled, _buttonEnabled, _buttonInteractable);
			}

			public void SetButtonInteractable(ButtonEnabled buttonInteractable)
			{
				_buttonInteractable = _SetButtonEnabled(buttonInteractable, _buttonInteractable, _buttonEnabled);
			}

			/// <summary>
			/// Reads the real button state and returns false when there is no button at that index.
			/// </summary>
			private bool IsButtonEnabled(int index)
			{
				Button button = VELVEREN.System.ArrayTool.GetAt(_buttons, index);
				return button != null ? button.interactable : false;
			}

			public bool isSaveButtonEnabled			{ get { return IsButtonEnabled(BUTTON_INDEX_SAVE); } }
			public bool isLoadButtonEnabled			{ get { return IsButtonEnabled(BUTTON_INDEX_LOAD); } }
			public bool isQuickSaveButtonEnabled	{ get { return IsButtonEnabled(BUTTON_INDEX_QUICK_SAVE); } }
			public bool isQuickLoadButtonEnabled	{ get { return IsButtonEnabled(BUTTON_INDEX_QUICK_LOAD); } }
			public bool isAutoButtonEnabled			{ get { return IsButtonEnabled(BUTTON_INDEX_AUTO); } }
			public bool isSkipButtonEnabled			{ get { return IsButtonEnabled(BUTTON_INDEX_SKIP); } }
			public bool isLogButtonEnabled			{ get { return IsButtonEnabled(BUTTON_INDEX_LOG); } }
			public bool isPreviousChooseButtonEnabled{ get { return IsButtonEnabled(BUTTON_INDEX_PREVIOUS_CHOOSE); } }
			public bool isSystemButtonEnabled		{ get { return IsButtonEnabled(BUTTON_INDEX_SYSTEM); } }

			/// <summary>
			/// Changes only the QuickSave bit and reapplies the mask through SetButtonInteractable.
			/// </summary>
			public bool isQuickSaveButtonIntaractable
			{
				get { return (_buttonInteractable & ButtonEnabled.QuickSave) != 0; }
				set
				{
					ButtonEnabled enb = _buttonInteractable & ~ButtonEnabled.QuickSave;
					if(value)
						enb |= ButtonEnabled.QuickSave;
					SetButtonInteractable(enb);
				}
			}


			#endregion
		}
	}
}
