/*
 * Turns the raw GamePreferences values into the effective values the adventure runtime reads, and
 * applies display-size, text-speed and text-outline settings to Unity objects.
 * GamePreferencesReflectData holds a snapshot: Reflect scales each channel volume by the master
 * volume, converts text speeds and colors through Settings, packs boolean options into one bit
 * field, and refreshes one ChrPrefsReflectData per character id. AttributedTextInfo caches the
 * Outline and Shadow components on a UI Text so that GamePreferencesTool.ReflectText can toggle
 * them. SetResolution changes the screen mode and then queues AdjustResolution, which rescales the
 * adventure's resolution root and repositions the stage, padding, text window and choice buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.System;
using VELVEREN.Display;
using VELVEREN.Data;

namespace ADV.Data
{
	public class GamePreferencesReflectData : IVolumeTextColorGetter
	{
		/// <summary>
		/// Each mask is one bit of _enables. Reflect rebuilds the bit field from the preferences,
		/// and the bool properties read the bits back through IsEnabled.
		/// </summary>
		private const int  MASK_TEXT_DISPLAY_ON_VOICE           = 1 << 0;
		private const int  MASK_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY = 1 << 1;
		private const int  MASK_WAIT_VOICE_ON_AUTOMODE          = 1 << 2;
		private const int  MASK_AUTOMODE_EXIT_ONLY_RIGHT_CLICK  = 1 << 3;
		private const int  MASK_AUTOMODE_CLICK_TO_NEXT_PAGE		= 1 << 4;
		private const int  MASK_DISPLAY_BIG_EFFECT              = 1 << 5;
		private const int  MASK_DISPLAY_SMALL_EFFECT            = 1 << 6;
		private const int  MASK_DISPLAY_SCREEN_EFFECT           = 1 << 7;
		private const int  MASK_DISPLAY_MOVIE                   = 1 << 8;
		private const int  MASK_DISPLAY_SYSTEM_EFFECT           = 1 << 9;
		//----------------------------------------------------------------------------------------------
		private float                           _bgmVolume;
		private float                           _seVolume;
		private float                           _voiceVolume;
		private float                           _appearsChrCountInSecond;
		private float                           _chrAppearTime;
		private Color                           _textColor;
		private Color                           _alreadyReadTextColor;
		private int                             _enables;
		private float                           _automodeAppearsChrCountInSecond;
		private float                           _automodeChrAppearTime;
		private float                           _textWaitOnAutoMode;
		/// <summary>
		/// Holds one entry per character id. It is created on the first Reflect and reused
		/// afterwards, so entries already returned by ChrDataWithId are updated in place. Ids that
		/// disappear from the preferences are not removed.
		/// </summary>
		private Dictionary<string, ChrPrefsReflectData> _chrDict;
		
		private GamePreferences                 _prefs;

		/// <summary>
		/// The constructor is private, so instances come only from Create. The snapshot is filled
		/// at once, so every property is valid from construction.
		/// </summary>
		private GamePreferencesReflectData(GamePreferences prefs)
		{
			_prefs = prefs;
			Reflect();
		}

		public static GamePreferencesReflectData Create(GamePreferences prefs)
		{
			// A null preferences object yields no instance instead of failing inside Reflect.
			if( prefs == null ){return null;}
			return new GamePreferencesReflectData(prefs);
		}
		
		private bool IsEnabled(int mask)                {return (_enables & mask) != 0;}
		/// <summary>
		/// Sets or clears only the bits in mask; with enabled false, ~mask keeps every other bit
		/// unchanged.
		/// </summary>
		private void SetEnabled(bool enabled, int mask)
		{
			if( enabled )	{	_enables |= mask;	}
			else			{	_enables &= ~mask;	}
		}
		//----------------------------------------------------------------------------------------------
		public GamePreferences   gamePreferences         {get{return _prefs;}}
		public float             bgmVolume               {get{return _bgmVolume;}}
		public float             seVolume                {get{return _seVolume;}}
		public float             voiceVolume             {get{return _voiceVolume;}}
		public float             appearsChrCountInSecond {get{return _appearsChrCountInSecond;}}
		public float             chrAppearTime           {get{return _chrAppearTime;}}
		public float             automodeAppearsChrCountInSecond {get{return _automodeAppearsChrCountInSecond;}}
		public float             automodeChrAppearTime           {get{return _automodeChrAppearTime;}}
		public float             textWaitOnAutoMode              {get{return _textWaitOnAutoMode;}}
		public bool isAutomodeTextDisplayImmediately             {get{return IsEnabled(MASK_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY);}}
		public bool isWaitVoiceOnAutoMode                        {get{return IsEnabled(MASK_WAIT_VOICE_ON_AUTOMODE);}}
		public bool isAutomodeExitOnlyRightClick                 {get{return IsEnabled(MASK_AUTOMODE_EXIT_ONLY_RIGHT_CLICK);}}
		public bool isAutomodeClickToNextPage					 {get{return IsEnabled(MASK_AUTOMODE_CLICK_TO_NEXT_PAGE);}}

		public Color textColor                         {get{return _textColor;}}
		public Color alreadyReadTextColor              {get{return _alreadyReadTextColor;}}
		public bool isTextDisplayOnVoice               {get{return IsEnabled(MASK_TEXT_DISPLAY_ON_VOICE);}}
		public bool isDisplayBigEffect                 {get{return IsEnabled(MASK_DISPLAY_BIG_EFFECT);}}
		public bool isDisplaySmallEffect               {get{return IsEnabled(MASK_DISPLAY_SMALL_EFFECT);}}
		public bool isDisplayScreenEffect              {get{return IsEnabled(MASK_DISPLAY_SCREEN_EFFECT);}}
		public bool isDisplayMovie                     {get{return IsEnabled(MASK_DISPLAY_MOVIE);}}
		public bool isDisplaySystemEffect              {get{return IsEnabled(MASK_DISPLAY_SYSTEM_EFFECT);}}

		//----------------------------------------------------------------------------------------------

		public ChrPrefsReflectData ChrDataWithId(string id)
		{
			// Dictionary.TryGetValue throws on a null key, so null is handled first; an unknown id
			// also returns null.
			if( id == null ){return null;}
			ChrPrefsReflectData data;
			_chrDict.TryGetValue(id, out data);
			return data;
		}

		/// <summary>
		/// Recomputes only the BGM volume. SE, voice and per-character values keep their last
		/// reflected values until Reflect runs again.
		/// </summary>
		public void ReflectBGMVolume()
		{
			ReflectBGMVolume( _prefs.isEnableVolumeTotal ? _prefs.volumeTotal : 0 );
		}

		private void ReflectBGMVolume(float totalVolume)
		{
			// A disabled BGM channel gives 0; otherwise the channel volume is scaled by the
			// master. For example, volumeBGM 0.8 with volumeTotal 0.5 gives 0.4.
			_bgmVolume = _prefs.isEnableBGM ? _prefs.volumeBGM * totalVolume : 0;
		}
		/// <summary>
		/// Rebuilds the whole snapshot and can be called again whenever the preferences change.
		/// </summary>
		public void Reflect()
		{
			var    settings        = Settings.settings;

			// A disabled master volume makes totalVolume 0. That silences every channel below and
			// is also passed on to each character's reflect data.
			float  totalVolume     = _prefs.isEnableVolumeTotal ? _prefs.volumeTotal : 0f;
			ReflectBGMVolume(totalVolume);
			_seVolume              = _prefs.isEnableSE  ? _prefs.volumeSE * totalVolume    : 0;
			_voiceVolume           = _prefs.isEnableVoice ? _prefs.volumeVoice * totalVolume : 0;
			// Settings converts the text speed ratio into characters per second, and returns the
			// per-character appear time as a second output.
			_appearsChrCountInSecond = settings.CalclateTextAppearsCharCountInSecond(_prefs.textSpeedRatio,
				out _chrAppearTime);

			// The bit field is cleared before any SetEnabled call, so options from a previous
			// Reflect never linger. Bits not set below stay off, such as all effect bits when
			// isDisplayEffect is false.
			_enables = 0;
			// With detailed auto-mode settings on, auto mode gets its own speed, wait time and
			// four flags.
			if( _prefs.isEnableAutomodeDetailedSettings )
			{
				_automodeAppearsChrCountInSecond = settings.CalclateTextAppearsCharCountInSecond(_prefs.textSpeedOnAutoMode,
					out _automodeChrAppearTime);
				_textWaitOnAutoMode           = settings.textSpeedCreater.CalclateTextWaitTime(_prefs.textWaitOnAutoMode);
				SetEnabled(_prefs.isAutomodeTextDisplayImmediately, MASK_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY);
				SetEnabled(_prefs.isWaitVoiceOnAutoMode, MASK_WAIT_VOICE_ON_AUTOMODE);

				SetEnabled(_prefs.isAutomodeExitOnlyRightClick, MASK_AUTOMODE_EXIT_ONLY_RIGHT_CLICK);
				SetEnabled(_prefs.isAutomodeClickToNextPage, MASK_AUTOMODE_CLICK_TO_NEXT_PAGE);
			}
			else
			{
				// Without detailed settings, auto mode mirrors normal reading: the same speeds, no
				// extra wait and the normal immediate-display flag. The wait-voice,
				// right-click-exit and click-to-next-page bits stay cleared from the reset above.
				_automodeAppearsChrCountInSecond = _appearsChrCountInSecond;
				_automodeChrAppearTime           = _chrAppearTime;
				_textWaitOnAutoMode              = 0;
				SetEnabled(_prefs.isTextDisplayImmediately, MASK_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY);
			}

			// Colors are stored as packed ARGB32 values and converted to Unity Color here.
			_textColor            = ColorTool.ConvertARGB32ToColor(_prefs.textColorNormal);
			_alreadyReadTextColor = ColorTool.ConvertARGB32ToColor(_prefs.textColorAlreadyRead);

			// 音声の音量が０ならば強制的に true とする.
			SetEnabled(_prefs.isTextDisplayOnVoice || _voiceVolume == 0, MASK_TEXT_DISPLAY_ON_VOICE);

			// The master effect switch gates the five effect bits. When it is off, they remain
			// cleared from the reset above whatever the individual options say.
			if( _prefs.isDisplayEffect )
			{
				SetEnabled(_prefs.isDisplayBigEffect,    MASK_DISPLAY_BIG_EFFECT);
				SetEnabled(_prefs.isDisplaySmallEffect,  MASK_DISPLAY_SMALL_EFFECT);
				SetEnabled(_prefs.isDisplayScreenEffect, MASK_DISPLAY_SCREEN_EFFECT);
				SetEnabled(_prefs.isDisplayMovie,        MASK_DISPLAY_MOVIE);
				SetEnabled(_prefs.isDisplaySystemEffect, MASK_DISPLAY_SYSTEM_EFFECT);
			}

			// The capacity comes from the character count only on the first call; later calls
			// reuse the existing dictionary.
			if( _chrDict == null ){	_chrDict = new Dictionary<string, ChrPrefsReflectData>(_prefs.chrPrefsCount);	}
			foreach( var prefs in _prefs.chrPrefsEnumerable )
			{
				var   chrId = prefs.id;
				ChrPrefsReflectData chrPrefsReflectData;
				// A new character id gets an entry once; an existing entry is refreshed in place.
				if( !_chrDict.TryGetValue(chrId, out chrPrefsReflectData) )
				{
					chrPrefsReflectData = new ChrPrefsReflectData();
					_chrDict[chrId] = chrPrefsReflectData;
				}
				// Each character receives this snapshot, the raw preferences and the same
				// totalVolume used for the global channels.
				chrPrefsReflectData.ReflectChrPrefs(this, _prefs, prefs, totalVolume);
			}
		}
	}

	/// <summary>
	/// Pairs a UI Text with its Outline and Shadow effects, so text attributes can be switched
	/// without searching the components each time.
	/// </summary>
	public class AttributedTextInfo
	{
		private Text     _text;
		private Outline  _outline;
		private Shadow   _shadow;

		public AttributedTextInfo(){}
		public AttributedTextInfo(Text text)
		{
			this.text = text;
		}

		public Text text
		{
			get{return _text;}
			set{
				if( value != null )
				{
					var     outlineType = typeof(Outline);
					var     shadowType  = typeof(Shadow);
					// Outline derives from Shadow in Unity UI, so GetComponents<Shadow> returns
					// both kinds. The exact type comparisons below keep an Outline from being
					// taken as the shadow, and subclasses of either type are not matched.
					var     components = value.GetComponents<Shadow>();
					foreach( var component in components )
					{
						var type = component.GetType();
						// Only the first component of each exact type is kept.
						if( _outline == null && type == outlineType )
						{
							_outline = (Outline)component;
						}
						if( _shadow == null && type == shadowType )
						{
							_shadow = component;
						}
					}
				}
				else
				{
					// Clearing the text drops both cached effects.
					_outline = null;
					_shadow  = null;
				}
				_text = value;
			}
		}
		public Outline outine  {get{return _outline;}}
		public Shadow  shadow  {get{return _shadow;}}
	};

	public static class GamePreferencesTool
	{
		/// <summary>
		/// Maps a DisplaySize value to its pixel width and height; any value without a case gives 0
		/// by 0.
		/// </summary>
		public static Vector2Int GetDisplaySize(DisplaySize size)
		{
			int  w,h;
			switch( size )
			{
			case DisplaySize.W1280H720:	w = 1280; h =  720;	break;
			case DisplaySize.W1024H576:	w = 1024; h =  576;	break;
			case DisplaySize.W960H540:	w =  960; h =  540;	break;
			case DisplaySize.W1280H960:	w = 1280; h =  960;	break;
			case DisplaySize.W1024H768:	w = 1024; h =  768;	break;
			case DisplaySize.W800H600:	w =  800; h =  600;	break;
			default:					w =    0; h =    0;	break;
			}
			return new Vector2Int(w,h);
		}

		/// <summary>
		/// Applies the size and full-screen options stored in prefs; prefs must not be null.
		/// </summary>
		public static void SetResolutionWithPrefs(GamePreferences prefs)
		{
			SetResolution( prefs.displaySize,
				prefs.isFullScreen, prefs.isAdjustAspectRatioOnFullScreen );
		}

		/// <summary>
		/// Changes the screen mode at once and defers the layout. AdjustResolution runs only after
		/// two nested main-thread queue passes, and at that point it reads the current
		/// Screen.fullScreen instead of the requested isFullScreen.
		/// </summary>
		public static void SetResolution(DisplaySize displaySize, bool isFullScreen, bool isAdjustAspectRatioOnFullScreen)
		{
			var  size = GetDisplaySize(displaySize);    
			UnityEngine.Screen.SetResolution( size.x, size.y, isFullScreen );
			var  asyncExec = Settings.settings.asyncExecuter;
			asyncExec.AddExecutionOnMainThread(dummy0 =>
			{
				asyncExec.AddExecutionOnMainThread(dummy1 =>
				{
					AdjustResolution(displaySize, UnityEngine.Screen.fullScreen, isAdjustAspectRatioOnFullScreen);
				}, null);
			}, null);
		}

		/// <summary>
		/// Fits the adventure layout to the window; without an adventure instance it does nothing.
		/// </summary>
		public static void AdjustResolution(DisplaySize size, bool isFullScreen, bool adjustAspectRatioOnFullScreen)
		{
			var  adv = Adventure.adventure;
			if( adv == null ){	return;		}

			var    root    = adv.resolutionRoot;
			// In a window the scale is always kept uniform. In full screen it is uniform only when
			// adjustAspectRatioOnFullScreen is set; otherwise each axis is scaled separately to
			// fill the screen.
			bool   adjust  = isFullScreen ? adjustAspectRatioOnFullScreen : true;
			// Full screen uses the actual screen pixels; a window uses the selected display size.
			var    resolution = isFullScreen ? new Vector2Int(Screen.width,Screen.height) : GetDisplaySize(size);
			var    settings = Settings.settings;
			var    prefSize = new Vector2(settings.windowWidth, settings.windowHeight);
			var    rscale   = new Vector2( resolution.x / prefSize.x,  resolution.y / prefSize.y );

			// Uniform scaling takes the smaller axis factor so the whole design area fits. For
			// example, with a 1280 by 720 design size and a 1024 by 768 window, rscale starts as
			// (0.8, 1.0667) and becomes (0.8, 0.8).
			if( adjust )
			{
				if( rscale.x < rscale.y )
				{
					rscale.y = rscale.x;
				}
				else
				{
					rscale.x = rscale.y;
				}
			}

			root.localScale = new Vector3( rscale.x, rscale.y, 1 );
			// This is the design-space height left over after scaling. In the example, 768 / 0.8 -
			// 720 = 240, so the root becomes 1280 by 960. With a stretched full screen,
			// resolution.y / rscale.y equals the design height and the padding is 0.
			float	  paddingSize = resolution.y / rscale.y - prefSize.y;

			adv.resolutionRoot.sizeDelta = new Vector2( prefSize.x, prefSize.y + paddingSize );

			//---------

			var  controller = adv.mainStageController;
			// The stage controller is centred on the resolution in pixels before the stage
			// position is recomputed.
			controller.transform.localPosition = (Vector3)new Vector2( resolution.x/2.0f, resolution.y/2.0f );

			controller.SetStagePosition();
			// The padding object is shown only when there is leftover height, and it is then sized
			// to that height; with zero or negative padding it is hidden.
			bool  isPadding = paddingSize > 0;
			var    resolutionPadding = adv.resolutionPadding;
			resolutionPadding.gameObject.SetActive( isPadding );
			if( isPadding )
			{
				resolutionPadding.sizeDelta = new Vector2( 0, paddingSize );
			}

			// The text window and the choice buttons are repositioned last, after the root size
			// has changed.
			controller.textWindow.TellChangeParentSize();
			adv.overlay.choiceController.SetButtonPosition();
		}

		/// <summary>
		/// Applies the current text speed to a text view, choosing the auto-mode or the normal
		/// settings. With immediate display on, the animation is finished at once instead.
		/// </summary>
		public static void ReflectTextSpeed(View.Text text, bool isAutomode)
		{
			if( text == null ) return;
			var  settings = Settings.settings;
			if( settings == null ){	return;	       }

			var prefs   = settings.gamePreferences;
			bool isImmediately
				= isAutomode ? prefs.isAutomodeTextDisplayImmediately : prefs.isTextDisplayImmediately;
			if( !isImmediately )
			{
				float characterAppearTime;
				float  charCount = Settings.settings.textSpeedCreater.CalclateTextAppearsCharCountInSecond(
						(isAutomode ? prefs.textSpeedOnAutoMode: prefs.textSpeedRatio ),
						out characterAppearTime );

				// A non-positive speed is replaced by 1000 characters per second with no
				// per-character delay.
				if( charCount <= 0 )
				{
					charCount = 1000;
					characterAppearTime = 0;
				}
				text.appearsCharCountInSecond = charCount;
				text.characterAppearTime      = characterAppearTime;

				text.StartAnimation();
			}
			else
			{
				text.FinishAnimation();
			}
		}

		/// <summary>
		/// Uses the text attribute from the current preferences; does nothing when no Settings
		/// instance exists.
		/// </summary>
		public static void ReflectText(AttributedTextInfo  textInfo)
		{
			var  settings = Settings.settings;
			if( settings == null ){	return;	}
			ReflectText(textInfo, settings.gamePreferences.textAttribute);
		}

		public static void ReflectText(AttributedTextInfo  textInfo, GamePreferences.TextAttribute  attr)
		{
			if( textInfo == null ) return;
			bool isShadow = false;
			bool isEdge   = false;
			// Shadow enables only the shadow and Edge only the outline; any other attribute turns
			// both off. Missing components are skipped.
			switch( attr )
			{
			case GamePreferences.TextAttribute.Shadow:   isShadow = true;  break;
			case GamePreferences.TextAttribute.Edge:     isEdge   = true;  break;
			}
			var    outline = textInfo.outine;
			if( outline != null ){	outline.enabled = isEdge;  }
			var    shadow = textInfo.shadow;
			if( shadow  != null ){	shadow .enabled = isShadow;}
		}
	}
}
