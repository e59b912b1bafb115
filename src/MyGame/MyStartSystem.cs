/*
 * Builds the system preferences stage in code. It creates change buttons and three tabbed sheets
 * for text, sound and system, then fills each sheet with ValueSetter controls bound to preference
 * keys by a method string ("Bool", "Float" or "Enum") and a target ("Main", or "SettingChar" for
 * the chosen character). One ColorPickerController is built before the sheets and shared by the
 * stage, the text colour controller and the character controller. PrefSetter makes a Slider or a
 * Toggle for each key, and PrefChoices uses it to make a toggle group for an enum preference, one
 * toggle per enum name.
 */
using System;
using ADV;
using ADV.Controller;
using ADV.Data;
using ADV.Stage;
using ADV.Util;
using ADV.View;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using VELVEREN.Display;
using VELVEREN.UnityEngine.UI;

namespace MyGame
{
    public static partial class MyStart
    {
        /// <summary>
        /// Change buttons, the sheet tabs and their three sheets of preference setters (text, sound with the
        /// characters' settings, system), the colour picker, and the reset and return buttons.
        /// </summary>
        private static void BuildSystemStage(Settings settings)
        {
            var stage = MenuStage<SystemStage>(settings, "system");
            var t = stage.transform;
            Set(stage, "_externalStageChangeButtons", ChangeButtons(t, "Save", "Load", "System", "Title", "Exit"));

            // The tabs are the SheetChanger's children; the sheets start inactive, as SystemStage asks.
            var tabs = Node("Tabs", t).AddComponent<SheetChanger>();
            var sheets = new GameObject[3];
            var names = new[] { "Text", "Sound", "System" };
            // For i = 1 the loop creates the button SoundTab and the node SoundSheet. The sheets
            // are parented to the stage, not to the tabs.
            for (int i = 0; i < sheets.Length; i++)
            {
                MenuButton(tabs.transform, names[i] + "Tab", null, null);
                sheets[i] = Node(names[i] + "Sheet", t);
                sheets[i].SetActive(false);
            }
            Set(tabs, "_sheets", sheets);
            Set(stage, "_sheetChanger", tabs);

            // The picker must exist before BuildTextSheet and BuildSoundSheet, because both store
            // it in their colour controllers.
            var picker = BuildColorPicker(t);
            Set(stage, "_colorPickerController", picker);
            // Sheets 0, 1 and 2 follow the order of names: Text, Sound, System.
            BuildTextSheet(stage, sheets[0].transform, picker);
            BuildSoundSheet(stage, sheets[1].transform, picker);
            BuildSystemSheet(stage, sheets[2].transform);

            Set(stage, "_resetPreferencesButton", MenuButton(t, "Reset", null, null));
            MenuButton(t, "Return", "PopScene", null);
        }

        private static void BuildTextSheet(SystemStage stage, Transform sheet, ColorPickerController picker)
        {
            // Only the text speed slider sits inside its own CanvasGroup node, which the stage
            // gets as _textSpeedSliderGroup; the other sliders go straight onto the sheet.
            var speed = Node("TextSpeed", sheet, typeof(CanvasGroup));
            PrefSetter<SliderValueSetter>(speed.transform, "Float", "Main", GamePreferences.KEY_TEXT_SPEED_RATIO);
            Set(stage, "_textSpeedSliderGroup", speed.GetComponent<CanvasGroup>());
            foreach (var key in new[] { GamePreferences.KEY_TEXT_SPEED_ON_AUTOMODE, GamePreferences.KEY_TEXT_WAIT_ON_AUTOMODE, GamePreferences.KEY_MESSAGE_WINDOW_OPAQUE_RATIO })
            {
                PrefSetter<SliderValueSetter>(sheet, "Float", "Main", key);
            }
            foreach (var key in new[] { GamePreferences.KEY_IS_TEXT_DISPLAY_IMMEDIATELY, GamePreferences.KEY_IS_ENABLE_AUTOMODE_DETAILED_SETTINGS, GamePreferences.KEY_IS_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY, GamePreferences.KEY_IS_WAIT_VOICE_ON_AUTOMODE, GamePreferences.KEY_IS_AUTOMODE_EXIT_ONLY_RIGHT_CLICK, GamePreferences.KEY_IS_AUTOMODE_CLICK_TO_NEXT_PAGE, GamePreferences.KEY_IS_CLICK_TO_NEXT_PAGE, GamePreferences.KEY_IS_ALREADY_TEXT_DISPLAY_IMMEDIATELY, GamePreferences.KEY_IS_KEY_ALREADY_TEXT_SKIP_AUTOMATIC, GamePreferences.KEY_IS_CONTINUED_AUTOMODE_AFTER_CHOOSING, GamePreferences.KEY_IS_CONTINUED_SKIPMODE_AFTER_CHOOSING, GamePreferences.KEY_IS_SKIP_UNREAD_TEXT, GamePreferences.KEY_IS_TEXT_COLOR_COMMON })
            {
                // Each of the thirteen boolean keys gets a Toggle bound with method "Bool" to the
                // "Main" target.
                PrefSetter<ToggleValueSetter>(sheet, "Bool", "Main", key);
            }
            // One toggle is made for each name declared in TextAttribute.
            PrefChoices(sheet, GamePreferences.KEY_TEXT_ATTRIBUTE, typeof(GamePreferences.TextAttribute));
            Set(stage, "_sampleText", SampleText(sheet, "SampleText"));
            Set(stage, "_automodeSampleText", SampleText(sheet, "AutomodeSampleText"));

            var colors = Node("TextColors", sheet).AddComponent<TextSettingController>();
            // Each colour button is named by its key, and its Image is what the controller field
            // receives.
            Set(colors, "_normalTextColorImage", ColorButton(colors.transform, colors, GamePreferences.KEY_TEXT_COLOR_NORMAL));
            Set(colors, "_alreadyReadTextColorImage", ColorButton(colors.transform, colors, GamePreferences.KEY_TEXT_COLOR_ALREADY_READ));
            Set(colors, "_colorPickerController", picker);
            Set(stage, "_textSettingController", colors);
        }

        /// <summary>
        /// Volumes, and the characters' settings: one button a character that has preferences, named by its id in
        /// gameData, and the setters of "SettingChar", the character chosen.
        /// </summary>
        private static void BuildSoundSheet(SystemStage stage, Transform sheet, ColorPickerController picker)
        {
            foreach (var key in new[] { GamePreferences.KEY_IS_ENABLE_VOLUME_TOTAL, GamePreferences.KEY_IS_ENABLE_BGM, GamePreferences.KEY_IS_ENABLE_SE, GamePreferences.KEY_IS_ENABLE_VOICE, GamePreferences.KEY_IS_TEXT_DISPLAY_ON_VOICE, GamePreferences.KEY_IS_REDUCE_BGM_VOLUME_ON_VOICE, GamePreferences.KEY_IS_STOP_VOICE_ON_CHANGE_PAGE })
            {
                PrefSetter<ToggleValueSetter>(sheet, "Bool", "Main", key);
            }
            // Four volume keys become sliders, after the seven on/off toggles above.
            foreach (var key in new[] { GamePreferences.KEY_VOLUME_TOTAL, GamePreferences.KEY_VOLUME_BGM, GamePreferences.KEY_VOLUME_SE, GamePreferences.KEY_VOLUME_VOICE })
            {
                PrefSetter<SliderValueSetter>(sheet, "Float", "Main", key);
            }

            var chr = Node("Character", sheet).AddComponent<MyCharacterSettingController>();
            var chrButtons = Node("Characters", chr.transform).AddComponent<ButtonToggleGroup>();
            // Only one character button, hina01, is built here.
            MenuButton(chrButtons.transform, "hina01", null, null);
            Set(chr, "_chrChangeToggleGroup", chrButtons);
            Set(chr, "_chrImage", Node("ChrIcon", chr.transform, typeof(Image)).GetComponent<Image>());
            // Resources.Load returns null if no SpriteAtlas named SysIcons is found in a Resources
            // folder.
            Set(chr, "_icons", Resources.Load<SpriteAtlas>("SysIcons"));
            // These setters target "SettingChar" instead of "Main", so they bind to the
            // preferences of the character currently chosen.
            Set(chr, "_voiceEnabledSetter", PrefSetter<ToggleValueSetter>(chr.transform, "Bool", "SettingChar", ChrPrefRules.KEY_VOICE_ENABLED));
            Set(chr, "_voiceVolumeSetter", PrefSetter<SliderValueSetter>(chr.transform, "Float", "SettingChar", ChrPrefRules.KEY_VOICE_VOLUME));
            Set(chr, "_textColorCommonValueSetter", PrefSetter<ToggleValueSetter>(chr.transform, "Bool", "SettingChar", ChrPrefRules.KEY_TEXT_COLOR_COMMON));
            // Passing chr as the controller makes a press call the character controller's
            // StartChangeTextColor with the character key.
            Set(chr, "_normalTextColorImage", ColorButton(chr.transform, chr, ChrPrefRules.KEY_TEXT_COLOR));
            Set(chr, "_alreadyReadTextColorImage", ColorButton(chr.transform, chr, ChrPrefRules.KEY_ALREADY_READ_TEXT_COLOR));
            Set(chr, "_colorPickerController", picker);
            Set(stage, "_characterSettingController", chr);
        }

        private static void BuildSystemSheet(SystemStage stage, Transform sheet)
        {
            var fullScreen = PrefSetter<ToggleValueSetter>(sheet, "Bool", "Main", GamePreferences.KEY_IS_FULL_SCREEN);
            // PrefSetter returns the setter, and the stage needs the Toggle that sits on the same
            // object.
            Set(stage, "_fullScreenToggle", fullScreen.GetComponent<Toggle>());
            PrefChoices(sheet, GamePreferences.KEY_DISPLAY_SIZE, typeof(DisplaySize));
            PrefChoices(sheet, GamePreferences.KEY_TEXTURE_FILTER_MODE, typeof(GamePreferences.TextureFilterMode));
            // Each of these 21 keys gets a "Bool" toggle on the "Main" target.
            foreach (var key in new[] { GamePreferences.KEY_IS_ADJUST_ASPECT_RATIO_ON_FULL_SCREEN, GamePreferences.KEY_IS_APPROVE_JUMP_PREV_CHOOSE, GamePreferences.KEY_IS_APPROVE_QUICK_JUMP, GamePreferences.KEY_IS_APPROVE_INITIALIZE, GamePreferences.KEY_IS_APPROVE_REFLECT_SETTINGS, GamePreferences.KEY_IS_APPROVE_LOAD, GamePreferences.KEY_IS_APPROVE_SAVE_OVERWRITE, GamePreferences.KEY_IS_APPROVE_SAVE_COPY, GamePreferences.KEY_IS_APPROVE_SAVE_DELETE, GamePreferences.KEY_IS_APPROVE_RETURN_TITLE, GamePreferences.KEY_IS_APPROVE_QUIT_GAME, GamePreferences.KEY_IS_RIGHT_CLICK_TO_SYSTEM_PREFERENCES, GamePreferences.KEY_IS_SPACE_KEY_SAME_ENTER_KEY, GamePreferences.KEY_IS_DISPLAY_INFORMATION, GamePreferences.KEY_IS_DISPLAY_POPUP, GamePreferences.KEY_IS_DISPLAY_EFFECT, GamePreferences.KEY_IS_DISPLAY_BIG_EFFECT, GamePreferences.KEY_IS_DISPLAY_SMALL_EFFECT, GamePreferences.KEY_IS_DISPLAY_SCREEN_EFFECT, GamePreferences.KEY_IS_DISPLAY_MOVIE, GamePreferences.KEY_IS_DISPLAY_SYSTEM_EFFECT })
            {
                PrefSetter<ToggleValueSetter>(sheet, "Bool", "Main", key);
            }
        }

        /// <summary>
        /// The picker with its red, green and blue sliders, and its decide and cancel buttons.
        /// </summary>
        private static ColorPickerController BuildColorPicker(Transform parent)
        {
            // ColorPicker is added by Node before the controller, so the GetComponent call on the
            // next line finds it.
            var ctrl = Node("ColorPicker", parent, typeof(ColorPicker)).AddComponent<ColorPickerController>();
            var picker = ctrl.GetComponent<ColorPicker>();
            Set(ctrl, "_picker", picker);
            var channels = new[] { "Red", "Green", "Blue" };
            for (int i = 0; i < channels.Length; i++)
            {
                var slider = Node(channels[i], ctrl.transform, typeof(Slider)).AddComponent<ColorSlider>();
                slider.hsvpicker = picker;
                // The channel is the array index, so Red is 0, Green is 1 and Blue is 2.
                slider.channel = i;
            }
            // Both buttons call FinishColorPick: decide passes true and cancel passes false.
            MenuButton(ctrl.transform, "PickDecide", null, null).onClick.AddPersistentListener(ctrl, "FinishColorPick", true);
            MenuButton(ctrl.transform, "PickCancel", null, null).onClick.AddPersistentListener(ctrl, "FinishColorPick", false);
            return ctrl;
        }

        /// <summary>
        /// A Toggle or a Slider (as T asks), named by its key, with the ValueSetter that binds it to the key of the
        /// preferences target.
        /// </summary>
        private static T PrefSetter<T>(Transform parent, string method, string target, string key, string value = null, string name = null) where T : ValueSetter
        {
            // Only SliderValueSetter gets a Slider; every other T, ButtonValueSetter included,
            // gets a Toggle, which PrefChoices relies on when it reads the Toggle. The object name
            // falls back to the key when no name is given.
            var go = Node(name ?? key, parent, typeof(Image), typeof(T) == typeof(SliderValueSetter) ? typeof(Slider) : typeof(Toggle));
            var setter = go.AddComponent<T>();
            setter.method = method;
            setter.target = target;
            setter.key = key;
            // The value stays null unless one is passed, and only PrefChoices passes one.
            setter.value = value;
            return setter;
        }

        /// <summary>
        /// One toggle a value of an enum preference, in a toggle group; the row is a layout group that the stage lays
        /// out itself.
        /// </summary>
        private static void PrefChoices(Transform parent, string key, Type enumType)
        {
            // The row is named by the key, and its ToggleGroup is what ties the choices together.
            var row = Node(key, parent, typeof(Image), typeof(ToggleGroup), typeof(StopHorizontalLayoutGroup));
            foreach (var value in Enum.GetNames(enumType))
            {
                // For a key K and enum name A, this makes the node K_A bound with method "Enum"
                // and value "A".
                var setter = PrefSetter<ButtonValueSetter>(row.transform, "Enum", "Main", key, value, key + "_" + value);
                // Sharing the row's ToggleGroup means only one choice of the preference is on at a
                // time.
                setter.GetComponent<Toggle>().group = row.GetComponent<ToggleGroup>();
            }
        }

        /// <summary>
        /// A button whose image shows the colour of key; pressing it starts picking that colour (the call and its key
        /// are set in the editor).
        /// </summary>
        private static Image ColorButton(Transform parent, Component controller, string key)
        {
            var button = MenuButton(parent, key, null, null);
            // The key is passed as the listener's argument, so one controller method serves every
            // colour button.
            button.onClick.AddPersistentListener(controller, "StartChangeTextColor", key);
            return button.GetComponent<Image>();
        }

        private static ADV.View.Text SampleText(Transform parent, string name)
        {
            // The sample text carries Shadow and Outline effects along with a fixed sample
            // sentence.
            var text = Node(name, parent, typeof(ADV.View.Text), typeof(Shadow), typeof(Outline)).GetComponent<ADV.View.Text>();
            text.text = "文字の速さと色の見本です。";
            return text;
        }
    }
}
