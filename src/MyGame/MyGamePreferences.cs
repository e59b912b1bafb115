/*
 * Sets up the game's preference store with its default values and supplies the My* character
 * preference types. The constructor registers its keys in five typed groups: bool, enum, float,
 * uint and string. For each key it asks the base to create a value and then writes the default
 * through the matching setter. The protected copy constructor only passes the source to the base,
 * so Backup skips these defaults and relies on the base copy. CreateChrPrefRules and
 * CreateChrPrefs must stay paired, because the latter casts the rules it receives to
 * MyChrPrefRules.
 */
using ADV.Data;
using System.Collections.Generic;

namespace MyGame
{
    public class MyGamePreferences : GamePreferences
    {
        /// <summary>
        /// Matches the typed setters such as SetBoolValue, so one generic InitValues serves every
        /// value type; the returned bool is ignored.
        /// </summary>
        private delegate bool ValueSetter<T>(int descriptor, T value);

        /// <summary>
        /// Pairs a key with the enum type it is registered with and its boxed default, since a
        /// KeyValuePair cannot also carry the type.
        /// </summary>
        private struct EnumV
        {
            public string key;

            public System.Type type;

            public object value;

            public EnumV(string key_, System.Type type_, object value_)
                : this()
            {
                key = key_;
                type = type_;
                value = value_;
            }
        }

        public const float MAX_TEXT_APPEAR_SECOND = 0.5f;

        public const float MIN_TEXT_APPEAR_SECOND = 0f;

        public const float INIT_TEXT_APPEAR_SECOND = 0.07f;

        /// <summary>
        /// Default text speed as a ratio.
        /// </summary>
        public const float INIT_TEXT_SPEED_RATIO = 0.86f;

        public const float MAX_TEXT_WAIT_SECOND_ON_AUTOMODE = 5f;

        public const float MIN_TEXT_WAIT_SECOND_ON_AUTOMODE = 0f;

        public const float INIT_TEXT_WAIT_SECOND_ON_AUTOMODE = 0.3f;

        /// <summary>
        /// Auto-mode wait default as a ratio, for KEY_TEXT_WAIT_ON_AUTOMODE below.
        /// </summary>
        private const float INIT_TEXT_WAIT_RATIO_ON_AUTOMODE = 0.06f;

        /// <summary>
        /// Registration follows the order of the calls below; the base assigns each descriptor, and
        /// a key for which it returns INVALID_DESCRIPTOR gets no default written.
        /// </summary>
        public MyGamePreferences(uint chunkID)
            : base(chunkID)
        {
            InitValues(PrefValueType.Bool, SetBoolValue, new KeyValuePair<string, bool>(KEY_IS_TEXT_DISPLAY_IMMEDIATELY, false), new KeyValuePair<string, bool>(KEY_IS_ENABLE_AUTOMODE_DETAILED_SETTINGS, false), new KeyValuePair<string, bool>(KEY_IS_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY, false), new KeyValuePair<string, bool>(KEY_IS_WAIT_VOICE_ON_AUTOMODE, true), new KeyValuePair<string, bool>(KEY_IS_AUTOMODE_EXIT_ONLY_RIGHT_CLICK, true), new KeyValuePair<string, bool>(KEY_IS_AUTOMODE_CLICK_TO_NEXT_PAGE, false), new KeyValuePair<string, bool>(KEY_IS_TEXT_COLOR_COMMON, false), new KeyValuePair<string, bool>(KEY_IS_CLICK_TO_NEXT_PAGE, false), new KeyValuePair<string, bool>(KEY_IS_ALREADY_TEXT_DISPLAY_IMMEDIATELY, true), new KeyValuePair<string, bool>(KEY_IS_KEY_ALREADY_TEXT_SKIP_AUTOMATIC, false), new KeyValuePair<string, bool>(KEY_IS_CONTINUED_AUTOMODE_AFTER_CHOOSING, false), new KeyValuePair<string, bool>(KEY_IS_CONTINUED_SKIPMODE_AFTER_CHOOSING, false), new KeyValuePair<string, bool>(KEY_IS_SKIP_UNREAD_TEXT, false), new KeyValuePair<string, bool>(KEY_IS_FULL_SCREEN, false), new KeyValuePair<string, bool>(KEY_IS_ADJUST_ASPECT_RATIO_ON_FULL_SCREEN, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_JUMP_PREV_CHOOSE, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_QUICK_JUMP, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_INITIALIZE, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_REFLECT_SETTINGS, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_LOAD, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_SAVE_OVERWRITE, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_SAVE_COPY, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_SAVE_DELETE, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_RETURN_TITLE, true), new KeyValuePair<string, bool>(KEY_IS_APPROVE_QUIT_GAME, true), new KeyValuePair<string, bool>(KEY_IS_RIGHT_CLICK_TO_SYSTEM_PREFERENCES, false), new KeyValuePair<string, bool>(KEY_IS_SPACE_KEY_SAME_ENTER_KEY, false), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_INFORMATION, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_POPUP, true), new KeyValuePair<string, bool>(KEY_IS_TRACK_MOUSE_CURSOR_AUTOMATIC, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_EFFECT, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_BIG_EFFECT, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_SMALL_EFFECT, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_SCREEN_EFFECT, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_MOVIE, true), new KeyValuePair<string, bool>(KEY_IS_DISPLAY_SYSTEM_EFFECT, true), new KeyValuePair<string, bool>(KEY_IS_ENABLE_VOLUME_TOTAL, true), new KeyValuePair<string, bool>(KEY_IS_ENABLE_BGM, true), new KeyValuePair<string, bool>(KEY_IS_ENABLE_SE, true), new KeyValuePair<string, bool>(KEY_IS_ENABLE_VOICE, true), new KeyValuePair<string, bool>(KEY_IS_TEXT_DISPLAY_ON_VOICE, true), new KeyValuePair<string, bool>(KEY_IS_REDUCE_BGM_VOLUME_ON_VOICE, true), new KeyValuePair<string, bool>(KEY_IS_STOP_VOICE_ON_CHANGE_PAGE, false), new KeyValuePair<string, bool>(KEY_IS_CHARACTER_TEXT_SETTING_SAME, false));
            // Each enum key is created with CreateEnumValue and its type before SetEnumValue
            // writes the boxed default.
            InitEnumValues(new EnumV(KEY_TEXT_ATTRIBUTE, typeof(TextAttribute), TextAttribute.Shadow), new EnumV(KEY_DISPLAY_SIZE, typeof(DisplaySize), DisplaySize.W1280H720), new EnumV(KEY_TEXTURE_FILTER_MODE, typeof(TextureFilterMode), TextureFilterMode.Bilinear));
            // The auto-mode text speed repeats the 0.86 literal rather than using
            // INIT_TEXT_SPEED_RATIO, so changing one of these defaults leaves the other as it is.
            InitValues(PrefValueType.Float, SetFloatValue, new KeyValuePair<string, float>(KEY_TEXT_SPEED_RATIO, INIT_TEXT_SPEED_RATIO), new KeyValuePair<string, float>(KEY_TEXT_SPEED_ON_AUTOMODE, 0.86f), new KeyValuePair<string, float>(KEY_TEXT_WAIT_ON_AUTOMODE, INIT_TEXT_WAIT_RATIO_ON_AUTOMODE), new KeyValuePair<string, float>(KEY_MESSAGE_WINDOW_OPAQUE_RATIO, 1f), new KeyValuePair<string, float>(KEY_VOLUME_TOTAL, 0.9f), new KeyValuePair<string, float>(KEY_VOLUME_BGM, 0.7f), new KeyValuePair<string, float>(KEY_VOLUME_SE, 0.8f), new KeyValuePair<string, float>(KEY_VOLUME_VOICE, 0.8f));
            InitValues(PrefValueType.UInt, SetUIntValue, new KeyValuePair<string, uint>(KEY_TEXT_COLOR_NORMAL, uint.MaxValue), new KeyValuePair<string, uint>(KEY_TEXT_COLOR_ALREADY_READ, 4294967040u));
            InitValues(PrefValueType.String, SetStringValue, new KeyValuePair<string, string>(KEY_CHARACTER_TEXT_SETTING_SAME_ID, "Chr0"));
        }

        /// <summary>
        /// Creates each key with the given value type and writes its default through setr, in array
        /// order; a key whose creation returns INVALID_DESCRIPTOR is skipped without error.
        /// </summary>
        private void InitValues<T>(PrefValueType valueType, ValueSetter<T> setr, params KeyValuePair<string, T>[] kvps)
        {
            foreach (KeyValuePair<string, T> keyValuePair in kvps)
            {
                string key = keyValuePair.Key;
                T value = keyValuePair.Value;
                int descriptor = CreateValue(valueType, key);
                if (descriptor != INVALID_DESCRIPTOR)
                {
                    setr(descriptor, value);
                }
            }
        }

        /// <summary>
        /// Same loop as InitValues, but each entry gives its own enum type to CreateEnumValue and
        /// the default is written as an object.
        /// </summary>
        private void InitEnumValues(params EnumV[] enumvs)
        {
            foreach (EnumV enumV in enumvs)
            {
                string key = enumV.key;
                object value = enumV.value;
                int descriptor = CreateEnumValue(key, enumV.type);
                if (descriptor != INVALID_DESCRIPTOR)
                {
                    SetEnumValue(descriptor, value);
                }
            }
        }

        /// <summary>
        /// Factory override so the base builds MyChrPrefRules; CreateChrPrefs depends on this type.
        /// </summary>
        protected override ChrPrefRules CreateChrPrefRules()
        {
            return new MyChrPrefRules();
        }

        /// <summary>
        /// The cast throws InvalidCastException if rules is not a MyChrPrefRules, so the rules must
        /// come from CreateChrPrefRules above.
        /// </summary>
        protected override ChrPrefs CreateChrPrefs(ChrPrefRules rules, string id)
        {
            return new MyChrPrefs((MyChrPrefRules)rules, id);
        }

        /// <summary>
        /// Copy constructor used by Backup; it passes the source straight to the base and does not
        /// run the default registrations.
        /// </summary>
        protected MyGamePreferences(GamePreferences dst)
            : base(dst)
        {
        }

        /// <summary>
        /// Returns a MyGamePreferences rather than a plain GamePreferences, so the copy keeps these
        /// factory overrides.
        /// </summary>
        public override GamePreferences Backup()
        {
            return new MyGamePreferences(this);
        }
    }
}
