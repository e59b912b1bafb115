/*
 * Stores the game-wide settings as typed properties over the key/value store inherited from
 * Preferences, plus one ChrPrefs per character that has preferences, kept in a dictionary keyed by
 * character id. The constructor builds that dictionary from the global character list; Backup and
 * the protected copy constructor produce a copy, Restore writes a copy's values back, and Equals
 * and isModified look at the base values first and then at the character entries. Save hands
 * DoSave to FileTool.WriteChunks, which writes everything as one JSON string under this object's
 * chunk ID, and Load hands DoLoad to FileTool.ReadChunks, which reads the matching chunk back. A
 * successful Save clears all modification flags through FinishSave.
 */
using VELVEREN.Data;
using VELVEREN.Data.Pref;
using VELVEREN.IO;
using VELVEREN.System.Collections.Generic;
using System.Collections.Generic;

namespace ADV.Data
{
    /// <summary>
    /// ゲーム設定.
    /// </summary>
    /// <remarks>
    /// ゲーム毎に、このクラスをサブクラス化して使用に耐え得るようにする.
    /// </remarks>
    public class GamePreferences : Preferences
    {
        // Preferences サブクラスで登録できるキー一覧.
        // 型は Preferences で定義されているものなら自由.
        // このキー名を指定して GetBoolValue() 等を呼び出すことで読み出し可能.
        public const string KEY_TEXT_SPEED_RATIO = "TextSpeedRatio";
        public const string KEY_IS_TEXT_DISPLAY_IMMEDIATELY = "IsTextDisplayImmediately";

        /// <summary>
        /// The automatic-mode keys back their own speed, wait and display properties, stored
        /// separately from the normal-mode textSpeedRatio and isTextDisplayImmediately.
        /// </summary>
        public const string KEY_IS_ENABLE_AUTOMODE_DETAILED_SETTINGS = "IsEnableAutomodeDetailedSettings";
        public const string KEY_TEXT_SPEED_ON_AUTOMODE = "TextSpeedOnAutoMode";
        public const string KEY_IS_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY = "IsAutomodeTextDisplayImmediately";
        public const string KEY_TEXT_WAIT_ON_AUTOMODE = "TextWaitOnAutoMode";
        public const string KEY_IS_WAIT_VOICE_ON_AUTOMODE = "IsWaitVoiceOnAutoMode";
        public const string KEY_IS_AUTOMODE_EXIT_ONLY_RIGHT_CLICK = "IsAutomodeExitOnlyRightClick";
        public const string KEY_IS_AUTOMODE_CLICK_TO_NEXT_PAGE = "IsAutomodeClickToNextPage";

        /// <summary>
        /// Stored through SetEnumValue and read back by casting GetEnumValue; Shadow and Edge take
        /// 1 and 2 implicitly, so inserting a member before them changes which name an already
        /// stored number maps to.
        /// </summary>
        public enum TextAttribute : byte
        {
            Nil = 0,
            Shadow,
            Edge,
        }

        // region 表示設定.
        public const string KEY_TEXT_ATTRIBUTE = "TextAttribute";
        /// <summary>
        /// The two color keys hold packed uint colors read and written through the uint accessors.
        /// </summary>
        public const string KEY_TEXT_COLOR_NORMAL = "TextColorNormal";
        public const string KEY_TEXT_COLOR_ALREADY_READ = "TextColorAlreadyRead";
        public const string KEY_IS_TEXT_COLOR_COMMON = "IsTextColorCommon";
        public const string KEY_IS_CLICK_TO_NEXT_PAGE = "IsClickToNextPage";
        public const string KEY_IS_ALREADY_TEXT_DISPLAY_IMMEDIATELY = "IsAlreadyTextDisplayImmediately";
        public const string KEY_IS_KEY_ALREADY_TEXT_SKIP_AUTOMATIC = "IsKeyAlreadyTextSkipAutomatic";
        public const string KEY_IS_CONTINUED_AUTOMODE_AFTER_CHOOSING = "IsContinuedAutomodeAfterChoosing";
        public const string KEY_IS_CONTINUED_SKIPMODE_AFTER_CHOOSING = "IsContinuedSkipModeAfterChoosing";
        public const string KEY_IS_SKIP_UNREAD_TEXT = "IsSkipUnreadText";

        /// <summary>
        /// Same layout as TextAttribute: byte-backed, Point fixed at 0 and the rest numbered 1 and
        /// 2 in declaration order.
        /// </summary>
        public enum TextureFilterMode : byte
        {
            Point = 0,
            Bilinear,
            Trilinear,
        }

        // display 表示設定.
        public const string KEY_IS_FULL_SCREEN = "IsFullScreen";
        public const string KEY_IS_ADJUST_ASPECT_RATIO_ON_FULL_SCREEN = "IsAdjustAspectRatioOnFullScreen";
        public const string KEY_TEXTURE_FILTER_MODE = "TextureFilterMode";
        public const string KEY_DISPLAY_SIZE = "DisplaySize";

        // action 操作設定.
        public const string KEY_IS_APPROVE_JUMP_PREV_CHOOSE = "IsApproveJumpPrevChoose";
        public const string KEY_IS_APPROVE_QUICK_JUMP = "IsApproveQuickJump";
        public const string KEY_IS_APPROVE_INITIALIZE = "IsApproveInitialize";
        public const string KEY_IS_APPROVE_REFLECT_SETTINGS = "IsApproveReflectSettings";
        public const string KEY_IS_APPROVE_LOAD = "IsApproveLoad";
        public const string KEY_IS_APPROVE_SAVE_OVERWRITE = "IsApproveSaveOverwrite";
        public const string KEY_IS_APPROVE_SAVE_COPY = "IsApproveSaveCopy";
        public const string KEY_IS_APPROVE_SAVE_DELETE = "IsApproveSaveDelete";
        public const string KEY_IS_APPROVE_RETURN_TITLE = "IsApproveReturnTitle";
        public const string KEY_IS_APPROVE_QUIT_GAME = "IsApproveQuitGame";

        public const string KEY_MESSAGE_WINDOW_OPAQUE_RATIO = "MessageWindowOpaqueRatio";

        public const string KEY_IS_RIGHT_CLICK_TO_SYSTEM_PREFERENCES = "IsRightClickToSystemPreferences";
        public const string KEY_IS_SPACE_KEY_SAME_ENTER_KEY = "IsSpaceKeySameEnterKey";

        public const string KEY_IS_DISPLAY_INFORMATION = "IsDisplayInformation";
        public const string KEY_IS_DISPLAY_POPUP = "IsDisplayPopup";
        public const string KEY_IS_TRACK_MOUSE_CURSOR_AUTOMATIC = "IsTrackMouseCursorAutomatic";

        // effect 演出効果設定.
        public const string KEY_IS_DISPLAY_EFFECT = "IsDisplayEffect";
        public const string KEY_IS_DISPLAY_BIG_EFFECT = "IsDisplayBigEffect";
        public const string KEY_IS_DISPLAY_SMALL_EFFECT = "IsDisplaySmallEffect";
        public const string KEY_IS_DISPLAY_SCREEN_EFFECT = "IsDisplayScreenEffect";
        public const string KEY_IS_DISPLAY_MOVIE = "IsDisplayMovie";
        public const string KEY_IS_DISPLAY_SYSTEM_EFFECT = "IsDisplaySystemEffect";

        // audio 音量設定.
        public const string KEY_IS_ENABLE_VOLUME_TOTAL = "IsEnableVolumeTotal";
        /// <summary>
        /// Each audio channel has an enable key and a volume key; the enable getters pass true and
        /// the volume getters pass 1 as their default.
        /// </summary>
        public const string KEY_VOLUME_TOTAL = "VolumeTotal";
        public const string KEY_IS_ENABLE_BGM = "IsEnableBGM";
        public const string KEY_VOLUME_BGM = "VolumeBGM";
        public const string KEY_IS_ENABLE_SE = "IsEnableSE";
        public const string KEY_VOLUME_SE = "VolumeSE";
        public const string KEY_IS_ENABLE_VOICE = "IsEnableVoice";
        public const string KEY_VOLUME_VOICE = "VolumeVoice";
        public const string KEY_IS_TEXT_DISPLAY_ON_VOICE = "IsTextDisplayOnVoice";
        public const string KEY_IS_REDUCE_BGM_VOLUME_ON_VOICE = "IsReduceBGMVolumeOnVoice";

        // system 御作法設定
        public const string KEY_IS_STOP_VOICE_ON_CHANGE_PAGE = "IsStopVoiceOnChangePage";

        // character 登場人物
        public const string KEY_IS_CHARACTER_TEXT_SETTING_SAME = "IsCharacterTextSettingSame";
        public const string KEY_CHARACTER_TEXT_SETTING_SAME_ID = "CharacterTextSettingSameId";

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="chunkID">チャンクID</param>
        public GamePreferences(uint chunkID)
        {
            // The chunk ID is what DoLoad matches incoming chunks against and what DoSave writes
            // under; 0 makes DoSave write nothing.
            _chunkID = chunkID;

            // When no character list exists, _chrPrefsDict stays null. ClearModified(), DoSave(),
            // isModified and the copy constructor allow for that; the other members here index or
            // enumerate it directly.
            ChrDataList chrDataList = ChrDataList.chrDataList;
            if (chrDataList != null)
            {
                ChrPrefRules rules = CreateChrPrefRules(); // 生成を共通化するため、事前に生成しておく.
                // Capacity is the full character count even though characters without preferences
                // are skipped below, so it is only an upper bound.
                _chrPrefsDict = new Dictionary<string, ChrPrefs>(chrDataList.count);
                foreach (ChrData chrData in chrDataList)
                {
                    // Characters whose hasPreferences is false get no entry, so GetCharPrefsWithId
                    // logs an error for them and DoLoad ignores their saved JSON.
                    if (!chrData.hasPreferences)
                    {
                        continue;
                    }
                    string id = chrData.id;
                    ChrPrefs chrPrefs = CreateChrPrefs(rules, id);
                    // Assigning through the indexer rather than Add means a repeated id replaces
                    // the earlier entry instead of throwing.
                    _chrPrefsDict[id] = chrPrefs;
                }
            }
        }

        /// <summary>
        /// Copy constructor used by Backup; despite its name, dst is the source being copied. The
        /// chunk ID and base values are taken over, and a new character dictionary is built instead
        /// of sharing the source's.
        /// </summary>
        protected GamePreferences(GamePreferences dst)
        {
            rules = dst;
            _chunkID = dst._chunkID;
            SetValuesFrom(dst);
            Dictionary<string, ChrPrefs> dict = dst._chrPrefsDict;
            // A source without a character dictionary yields a copy whose dictionary is also null.
            if (dict == null)
            {
                return;
            }
            _chrPrefsDict = new Dictionary<string, ChrPrefs>(dict.Count);
            foreach (KeyValuePair<string, ChrPrefs> pair in dict)
            {
                // Keys match the source one for one, which Restore relies on when it indexes this
                // dictionary with a copy's ids.
                _chrPrefsDict[pair.Key] = pair.Value.Backup();
            }
        }

        /// <summary>
        /// Every instance hashes to 0, so instances that Equals treats as equal always share a hash
        /// even while their values change; hashed collections then fall back to Equals for every
        /// lookup.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Equality requires a GamePreferences argument, equal base values and, for each character
        /// entry of this object, an entry with the same id in the argument that compares equal. The
        /// loop walks this object's ids, not the argument's.
        /// </summary>
        public override bool Equals(object dst)
        {
            GamePreferences dstGamePreferences = dst as GamePreferences;
            if (dstGamePreferences == null)
            {
                return false;
            }

            if (!base.Equals(dst))
            {
                return false;
            }

            foreach (ChrPrefs chrPrefs in _chrPrefsDict.Values)
            {
                // A missing id makes GetCharPrefsWithId log an error and return null, which ends
                // the comparison with false.
                ChrPrefs dstChrPrefs = dstGamePreferences.GetCharPrefsWithId(chrPrefs.id);
                if (dstChrPrefs == null)
                {
                    return false;
                }
                if (!chrPrefs.Equals(dstChrPrefs))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 複製して返す.
        /// </summary>
        /// <returns></returns>
        public virtual GamePreferences Backup()
        {
            // This constructs a plain GamePreferences, so a subclass that does not override Backup
            // gets a base-type copy.
            return new GamePreferences(this);
        }

        /// <summary>
        /// 情報を復元する.
        /// </summary>
        /// <param name="dst">復元元</param>
        public virtual void Restore(GamePreferences dst)
        {
            // A null source leaves everything unchanged.
            if (dst == null)
            {
                return;
            }

            // Base values are copied first, then each character entry of the source is restored
            // into the entry with the same id here; the indexer throws KeyNotFoundException for an
            // id this object lacks, so the source is expected to have the same character set, as a
            // Backup of this object does.
            SetValuesFrom(dst);

            // キャラ設定の復元.
            foreach (KeyValuePair<string, ChrPrefs> pair in dst._chrPrefsDict)
            {
                _chrPrefsDict[pair.Key].Restore(pair.Value);
            }
        }

        /// <summary>
        /// キャラ設定ルールを生成する.
        /// </summary>
        /// <returns>キャラ設定ルール</returns>
        protected virtual ChrPrefRules CreateChrPrefRules()
        {
            // Called once per run of the public constructor, so every ChrPrefs created there
            // receives the same rules object; subclasses can override it to supply their own
            // rules.
            return new ChrPrefRules();
        }

        /// <summary>
        /// キャラ設定を生成する.
        /// </summary>
        /// <returns>キャラ設定</returns>
        protected virtual ChrPrefs CreateChrPrefs(ChrPrefRules rules, string id)
        {
            // Receives the shared rules and the character id; overriding it changes the concrete
            // type stored in the dictionary.
            return ChrPrefs.CreateChrPrefs(rules, id);
        }

        /// <summary>
        /// チャンクID を返す.
        /// </summary>
        /// <value>チャンクID</value>
        public uint chunkID { get { return _chunkID; } }

        /// <summary>
        /// キャラ設定データ数を返す.
        /// </summary>
        /// <value>キャラ設定データ数</value>
        public int chrPrefsCount { get { return DictionaryTool.GetCount(_chrPrefsDict); } }

        /// <summary>
        /// キャラ設定データの列挙子を返す.
        /// </summary>
        /// <value>キャラ設定データの列挙子</value>
        public IEnumerable<ChrPrefs> chrPrefsEnumerable
        {
            // Lazy iterator: nothing runs until enumeration starts, and changing the dictionary
            // while a caller is still enumerating makes the next step throw
            // InvalidOperationException. Order follows the dictionary, not the character list.
            get
            {
                foreach (ChrPrefs chrPrefs in _chrPrefsDict.Values)
                {
                    yield return chrPrefs;
                }
            }
        }

        /// <summary>
        /// ID に合致したキャラ設定を返す.
        /// </summary>
        /// <param name="id">キャラ ID</param>
        /// <returns>合致するキャラ設定</returns>
        public ChrPrefs GetCharPrefsWithId(string id)
        {
            // A missing id, a null id and a null dictionary all raise exceptions that land in the
            // catch, which logs the id and falls through to return null, so callers must check for
            // null.
            try
            {
                return _chrPrefsDict[id];
            }
            catch (System.Exception)
            {
                UnityEngine.Debug.LogErrorFormat("キャラID({0})が不当", id);
            }
            return null;
        }

        /// <summary>
        /// 文字送りの速さを返す.
        /// </summary>
        /// <value>文字送り速足</value>
        public float textSpeedRatio
        {
            // The second argument 1 is the default handed to GetFloatValue; the setter stores the
            // float as given, with no clamping in this class.
            get { return GetFloatValue(KEY_TEXT_SPEED_RATIO, 1); }
            set { SetFloatValue(KEY_TEXT_SPEED_RATIO, value); }
        }

        /// <summary>
        /// テキストを即表示するか否かを返す.
        /// </summary>
        public bool isTextDisplayImmediately
        {
            // Bool getters that pass no second argument call the overload without a default, while
            // those passing true, such as isWaitVoiceOnAutoMode or isClickToNextPage, supply one.
            get { return GetBoolValue(KEY_IS_TEXT_DISPLAY_IMMEDIATELY); }
            set { SetBoolValue(KEY_IS_TEXT_DISPLAY_IMMEDIATELY, value); }
        }

        public bool isEnableAutomodeDetailedSettings
        {
            get { return GetBoolValue(KEY_IS_ENABLE_AUTOMODE_DETAILED_SETTINGS); }
            set { SetBoolValue(KEY_IS_ENABLE_AUTOMODE_DETAILED_SETTINGS, value); }
        }

        public float textSpeedOnAutoMode
        {
            // Automatic-mode speed and wait are kept under their own keys and default to 1,
            // independent of textSpeedRatio.
            get { return GetFloatValue(KEY_TEXT_SPEED_ON_AUTOMODE, 1); }
            set { SetFloatValue(KEY_TEXT_SPEED_ON_AUTOMODE, value); }
        }

        public bool isAutomodeTextDisplayImmediately
        {
            get { return GetBoolValue(KEY_IS_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY); }
            set { SetBoolValue(KEY_IS_AUTOMODE_TEXT_DISPLAY_IMMEDIATELY, value); }
        }

        public float textWaitOnAutoMode
        {
            get { return GetFloatValue(KEY_TEXT_WAIT_ON_AUTOMODE, 1); }
            set { SetFloatValue(KEY_TEXT_WAIT_ON_AUTOMODE, value); }
        }

        public bool isWaitVoiceOnAutoMode
        {
            get { return GetBoolValue(KEY_IS_WAIT_VOICE_ON_AUTOMODE, true); }
            set { SetBoolValue(KEY_IS_WAIT_VOICE_ON_AUTOMODE, value); }
        }

        public bool isAutomodeExitOnlyRightClick
        {
            get { return GetBoolValue(KEY_IS_AUTOMODE_EXIT_ONLY_RIGHT_CLICK); }
            set { SetBoolValue(KEY_IS_AUTOMODE_EXIT_ONLY_RIGHT_CLICK, value); }
        }

        public bool isAutomodeClickToNextPage
        {
            get { return GetBoolValue(KEY_IS_AUTOMODE_CLICK_TO_NEXT_PAGE, true); }
            set { SetBoolValue(KEY_IS_AUTOMODE_CLICK_TO_NEXT_PAGE, value); }
        }

        /// <summary>
        /// テキストの装飾を返す.
        /// </summary>
        public TextAttribute textAttribute
        {
            // The stored value is cast to TextAttribute; an enum cast does not check range, so a
            // stored number outside 0 to 2 comes back as an unnamed value.
            get { return (TextAttribute)GetEnumValue(KEY_TEXT_ATTRIBUTE); }
            set { SetEnumValue(KEY_TEXT_ATTRIBUTE, value); }
        }

        /// <summary>
        /// 表示テキストの色(通常)を返す.
        /// </summary>
        public uint textColorNormal
        {
            // Stored as packed uint colors; this getter and textColorAlreadyRead each pass their
            // own constant default.
            get { return GetUIntValue(KEY_TEXT_COLOR_NORMAL, 0xFFFFFFFF); }
            set { SetUIntValue(KEY_TEXT_COLOR_NORMAL, value); }
        }

        /// <summary>
        /// 表示テキストの色(既読)を返す.
        /// </summary>
        public uint textColorAlreadyRead
        {
            get { return GetUIntValue(KEY_TEXT_COLOR_ALREADY_READ, 0xFFFFFF00); }
            set { SetUIntValue(KEY_TEXT_COLOR_ALREADY_READ, value); }
        }

        /// <summary>
        /// テキストメッセージ表示色を全キャラ共通にするか否かを返す.
        /// </summary>
        public bool isTextColorCommon
        {
            // Only stores the flag; ChrPrefsReflectData.ReflectChrPrefs reads it to choose the
            // game-wide colors over each character's own.
            get { return GetBoolValue(KEY_IS_TEXT_COLOR_COMMON); }
            set { SetBoolValue(KEY_IS_TEXT_COLOR_COMMON, value); }
        }

        public bool isClickToNextPage
        {
            get { return GetBoolValue(KEY_IS_CLICK_TO_NEXT_PAGE, true); }
            set { SetBoolValue(KEY_IS_CLICK_TO_NEXT_PAGE, value); }
        }

        /// <summary>
        /// 既読テキストの即表示を返す.
        /// </summary>
        public bool isAlreadyTextDisplayImmediately
        {
            get { return GetBoolValue(KEY_IS_ALREADY_TEXT_DISPLAY_IMMEDIATELY); }
            set { SetBoolValue(KEY_IS_ALREADY_TEXT_DISPLAY_IMMEDIATELY, value); }
        }

        /// <summary>
        /// 既読テキスト自動送りを返す.
        /// </summary>
        public bool isAlreadyTextSkipAutomatic
        {
            get { return GetBoolValue(KEY_IS_KEY_ALREADY_TEXT_SKIP_AUTOMATIC); }
            set { SetBoolValue(KEY_IS_KEY_ALREADY_TEXT_SKIP_AUTOMATIC, value); }
        }

        /// <summary>
        /// 選択肢後オートを返す.
        /// </summary>
        public bool isContinuedAutomodeAfterChoosing
        {
            get { return GetBoolValue(KEY_IS_CONTINUED_AUTOMODE_AFTER_CHOOSING, true); }
            set { SetBoolValue(KEY_IS_CONTINUED_AUTOMODE_AFTER_CHOOSING, value); }
        }

        /// <summary>
        /// 選択肢後スキップを返す.
        /// </summary>
        public bool isContinuedSkipModeAfterChoosing
        {
            get { return GetBoolValue(KEY_IS_CONTINUED_SKIPMODE_AFTER_CHOOSING, true); }
            set { SetBoolValue(KEY_IS_CONTINUED_SKIPMODE_AFTER_CHOOSING, value); }
        }

        /// <summary>
        /// 未読スキップを返す.
        /// </summary>
        public bool isSkipUnreadText
        {
            get { return GetBoolValue(KEY_IS_SKIP_UNREAD_TEXT); }
            set { SetBoolValue(KEY_IS_SKIP_UNREAD_TEXT, value); }
        }

        /// <summary>
        /// フルスクリーンを返す.
        /// </summary>
        public bool isFullScreen
        {
            get { return GetBoolValue(KEY_IS_FULL_SCREEN); }
            set { SetBoolValue(KEY_IS_FULL_SCREEN, value); }
        }

        /// <summary>
        /// フルスクリーン状態時にアスペクト比を調整するか否かを返す.
        /// </summary>
        public bool isAdjustAspectRatioOnFullScreen
        {
            get { return GetBoolValue(KEY_IS_ADJUST_ASPECT_RATIO_ON_FULL_SCREEN, true); }
            set { SetBoolValue(KEY_IS_ADJUST_ASPECT_RATIO_ON_FULL_SCREEN, value); }
        }

        /// <summary>
        /// テクスチャのフィルタリングモードを返す.
        /// </summary>
        public TextureFilterMode textureFilterMode
        {
            get { return (TextureFilterMode)GetEnumValue(KEY_TEXTURE_FILTER_MODE); }
            set { SetEnumValue(KEY_TEXTURE_FILTER_MODE, value); }
        }

        /// <summary>
        /// 表示サイズを返す.
        /// </summary>
        public DisplaySize displaySize
        {
            // DisplaySize values round-trip through the same enum storage and unchecked cast as
            // the two nested enums.
            get { return (DisplaySize)GetEnumValue(KEY_DISPLAY_SIZE); }
            set { SetEnumValue(KEY_DISPLAY_SIZE, value); }
        }

        /// <summary>
        /// 前の選択肢への移動時に確認するか否かを返す.
        /// </summary>
        public bool isApproveJumpPrevChoose
        {
            // The isApprove flags pass true as default for jumping back, quick jump and
            // initialize; the others call the overload without a default.
            get { return GetBoolValue(KEY_IS_APPROVE_JUMP_PREV_CHOOSE, true); }
            set { SetBoolValue(KEY_IS_APPROVE_JUMP_PREV_CHOOSE, value); }
        }

        /// <summary>
        /// せっかちモードに切り替える際に確認するか否かを返す.
        /// </summary>
        public bool isApproveQuickJump
        {
            get { return GetBoolValue(KEY_IS_APPROVE_QUICK_JUMP, true); }
            set { SetBoolValue(KEY_IS_APPROVE_QUICK_JUMP, value); }
        }

        /// <summary>
        /// 初期化時に確認するか否かを返す.
        /// </summary>
        public bool isApproveInitialize
        {
            get { return GetBoolValue(KEY_IS_APPROVE_INITIALIZE, true); }
            set { SetBoolValue(KEY_IS_APPROVE_INITIALIZE, value); }
        }

        /// <summary>
        /// 設定変更後及びシステム設定オープン時に確認するか否かを返す.
        /// </summary>
        public bool isApproveReflectSettings
        {
            get { return GetBoolValue(KEY_IS_APPROVE_REFLECT_SETTINGS); }
            set { SetBoolValue(KEY_IS_APPROVE_REFLECT_SETTINGS, value); }
        }

        /// <summary>
        /// ロード時に確認するか否かを返す.
        /// </summary>
        public bool isApproveLoad
        {
            get { return GetBoolValue(KEY_IS_APPROVE_LOAD); }
            set { SetBoolValue(KEY_IS_APPROVE_LOAD, value); }
        }

        /// <summary>
        /// データ（上書き保存時）に確認するか否かを返す.
        /// </summary>
        public bool isApproveSaveOverwrite
        {
            get { return GetBoolValue(KEY_IS_APPROVE_SAVE_OVERWRITE); }
            set { SetBoolValue(KEY_IS_APPROVE_SAVE_OVERWRITE, value); }
        }

        /// <summary>
        /// データ（コピー時）に確認するか否かを返す.
        /// </summary>
        public bool isApproveSaveCopy
        {
            get { return GetBoolValue(KEY_IS_APPROVE_SAVE_COPY); }
            set { SetBoolValue(KEY_IS_APPROVE_SAVE_COPY, value); }
        }

        /// <summary>
        /// データ（削除時）に確認するか否かを返す.
        /// </summary>
        public bool isApproveSaveDelete
        {
            get { return GetBoolValue(KEY_IS_APPROVE_SAVE_DELETE); }
            set { SetBoolValue(KEY_IS_APPROVE_SAVE_DELETE, value); }
        }

        /// <summary>
        /// タイトルへ戻る際に確認するか否かを返す.
        /// </summary>
        public bool isApproveReturnTitle
        {
            get { return GetBoolValue(KEY_IS_APPROVE_RETURN_TITLE); }
            set { SetBoolValue(KEY_IS_APPROVE_RETURN_TITLE, value); }
        }

        /// <summary>
        /// ゲーム終了時に確認するか否かを返す.
        /// </summary>
        public bool isApproveQuitGame
        {
            get { return GetBoolValue(KEY_IS_APPROVE_QUIT_GAME); }
            set { SetBoolValue(KEY_IS_APPROVE_QUIT_GAME, value); }
        }

        /// <summary>
        /// メッセージウィンドウの背景不透明度を返す.
        /// </summary>
        public float messageWindowOpaqueRatio
        {
            // Default 1; nothing in this class limits the stored ratio to any range.
            get { return GetFloatValue(KEY_MESSAGE_WINDOW_OPAQUE_RATIO, 1); }
            set { SetFloatValue(KEY_MESSAGE_WINDOW_OPAQUE_RATIO, value); }
        }

        /// <summary>
        /// 右クリックでシステム設定を開くか否かを返す.
        /// </summary>
        public bool isRightClickToSystemPreferences
        {
            get { return GetBoolValue(KEY_IS_RIGHT_CLICK_TO_SYSTEM_PREFERENCES); }
            set { SetBoolValue(KEY_IS_RIGHT_CLICK_TO_SYSTEM_PREFERENCES, value); }
        }

        /// <summary>
        /// スペースキーをエンターキーと同じ挙動にするか否かを返す.
        /// </summary>
        public bool isSpaceKeySameEnterKey
        {
            get { return GetBoolValue(KEY_IS_SPACE_KEY_SAME_ENTER_KEY); }
            set { SetBoolValue(KEY_IS_SPACE_KEY_SAME_ENTER_KEY, value); }
        }

        /// <summary>
        /// 情報パネルを表示するか否かを返す.
        /// </summary>
        public bool isDisplayInformation
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_INFORMATION); }
            set { SetBoolValue(KEY_IS_DISPLAY_INFORMATION, value); }
        }

        /// <summary>
        /// ポップアップメニューを表示するか否かを返す.
        /// </summary>
        public bool isDisplayPopup
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_POPUP); }
            set { SetBoolValue(KEY_IS_DISPLAY_POPUP, value); }
        }

        /// <summary>
        /// マウスカーソルを自動で追従させるか否かを返す.
        /// </summary>
        public bool isTrackMouseCursorAutomatic
        {
            get { return GetBoolValue(KEY_IS_TRACK_MOUSE_CURSOR_AUTOMATIC); }
            set { SetBoolValue(KEY_IS_TRACK_MOUSE_CURSOR_AUTOMATIC, value); }
        }

        /// <summary>
        /// 演出を表示するか否かを返す.
        /// </summary>
        public bool isDisplayEffect
        {
            // All six effect flags pass true as default, so effects read as on until another value
            // is stored.
            get { return GetBoolValue(KEY_IS_DISPLAY_EFFECT, true); }
            set { SetBoolValue(KEY_IS_DISPLAY_EFFECT, value); }
        }

        /// <summary>
        /// 大演出を表示するか否かを返す.
        /// </summary>
        public bool isDisplayBigEffect
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_BIG_EFFECT, true); }
            set { SetBoolValue(KEY_IS_DISPLAY_BIG_EFFECT, value); }
        }

        /// <summary>
        /// 小演出を表示するか否かを返す.
        /// </summary>
        public bool isDisplaySmallEffect
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_SMALL_EFFECT, true); }
            set { SetBoolValue(KEY_IS_DISPLAY_SMALL_EFFECT, value); }
        }

        /// <summary>
        /// 画面エフェクトを表示するか否かを返す.
        /// </summary>
        public bool isDisplayScreenEffect
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_SCREEN_EFFECT, true); }
            set { SetBoolValue(KEY_IS_DISPLAY_SCREEN_EFFECT, value); }
        }

        /// <summary>
        /// 動画を表示するか否かを返す.
        /// </summary>
        public bool isDisplayMovie
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_MOVIE, true); }
            set { SetBoolValue(KEY_IS_DISPLAY_MOVIE, value); }
        }

        /// <summary>
        /// システム演出を表示するか否かを返す.
        /// </summary>
        public bool isDisplaySystemEffect
        {
            get { return GetBoolValue(KEY_IS_DISPLAY_SYSTEM_EFFECT, true); }
            set { SetBoolValue(KEY_IS_DISPLAY_SYSTEM_EFFECT, value); }
        }

        /// <summary>
        /// 全体音量を有効にするか否かを返す.
        /// </summary>
        public bool isEnableVolumeTotal
        {
            // Enable flags and volumes are stored separately here; combining them into a played
            // volume happens elsewhere, as ChrPrefsReflectData does for voice from
            // already-reflected data.
            get { return GetBoolValue(KEY_IS_ENABLE_VOLUME_TOTAL, true); }
            set { SetBoolValue(KEY_IS_ENABLE_VOLUME_TOTAL, value); }
        }

        /// <summary>
        /// 全体音量を返す.
        /// </summary>
        public float volumeTotal
        {
            get { return GetFloatValue(KEY_VOLUME_TOTAL, 1); }
            set { SetFloatValue(KEY_VOLUME_TOTAL, value); }
        }

        /// <summary>
        /// BGMを有効にするか否かを返す.
        /// </summary>
        public bool isEnableBGM
        {
            get { return GetBoolValue(KEY_IS_ENABLE_BGM, true); }
            set { SetBoolValue(KEY_IS_ENABLE_BGM, value); }
        }

        /// <summary>
        /// BGM音量を返す.
        /// </summary>
        public float volumeBGM
        {
            get { return GetFloatValue(KEY_VOLUME_BGM, 1); }
            set { SetFloatValue(KEY_VOLUME_BGM, value); }
        }

        /// <summary>
        /// SEを有効にするか否かを返す.
        /// </summary>
        public bool isEnableSE
        {
            get { return GetBoolValue(KEY_IS_ENABLE_SE, true); }
            set { SetBoolValue(KEY_IS_ENABLE_SE, value); }
        }

        /// <summary>
        /// SE音量を返す.
        /// </summary>
        public float volumeSE
        {
            get { return GetFloatValue(KEY_VOLUME_SE, 1); }
            set { SetFloatValue(KEY_VOLUME_SE, value); }
        }

        /// <summary>
        /// Voiceを有効にするか否かを返す.
        /// </summary>
        public bool isEnableVoice
        {
            get { return GetBoolValue(KEY_IS_ENABLE_VOICE, true); }
            set { SetBoolValue(KEY_IS_ENABLE_VOICE, value); }
        }

        /// <summary>
        /// Voice音量を返す.
        /// </summary>
        public float volumeVoice
        {
            get { return GetFloatValue(KEY_VOLUME_VOICE, 1); }
            set { SetFloatValue(KEY_VOLUME_VOICE, value); }
        }

        /// <summary>
        /// Voice時にテキスト表示を行うか否かを返す.
        /// </summary>
        public bool isTextDisplayOnVoice
        {
            // Default true; ChrPrefsReflectData still shows text when the reflected voice volume
            // is 0, whatever the reflected flag says.
            get { return GetBoolValue(KEY_IS_TEXT_DISPLAY_ON_VOICE, true); }
            set { SetBoolValue(KEY_IS_TEXT_DISPLAY_ON_VOICE, value); }
        }

        /// <summary>
        /// Voice時にBGMの音量を下げるか否かを返す.
        /// </summary>
        public bool isReduceBGMVolumeOnVoice
        {
            get { return GetBoolValue(KEY_IS_REDUCE_BGM_VOLUME_ON_VOICE); }
            set { SetBoolValue(KEY_IS_REDUCE_BGM_VOLUME_ON_VOICE, value); }
        }

        /// <summary>
        /// ページを変えたときに音声を停止するか否かを返す.
        /// </summary>
        public bool isStopVoiceOnChangePage
        {
            get { return GetBoolValue(KEY_IS_STOP_VOICE_ON_CHANGE_PAGE); }
            set { SetBoolValue(KEY_IS_STOP_VOICE_ON_CHANGE_PAGE, value); }
        }

        /// <summary>
        /// 文字送りは全キャラ共通にするか否かを返す.
        /// </summary>
        /// <remarks>
        /// true: キャラクターIDが無くても文字送りは共通.
        /// </remarks>
        public bool isCharacterTextSettingSame
        {
            // Stored independently of characterTextSettingSameId; setting either one does not
            // check that the id exists in the character dictionary.
            get { return GetBoolValue(KEY_IS_CHARACTER_TEXT_SETTING_SAME); }
            set { SetBoolValue(KEY_IS_CHARACTER_TEXT_SETTING_SAME, value); }
        }

        /// <summary>
        /// 文字送りは全キャラ共通にする場合の、参照先キャラクターIDを返す.
        /// </summary>
        public string characterTextSettingSameId
        {
            // Uses the string accessors of the base store, with no default passed to the getter.
            get { return GetStringValue(KEY_CHARACTER_TEXT_SETTING_SAME_ID); }
            set { SetStringValue(KEY_CHARACTER_TEXT_SETTING_SAME_ID, value); }
        }

        public override bool isModified
        {
            get
            {
                // Base values are checked first; a null dictionary then means nothing else can be
                // modified, otherwise any single modified character entry makes the whole object
                // modified.
                if (base.isModified)
                {
                    return true;
                }
                if (_chrPrefsDict == null)
                {
                    return false;
                }
                foreach (ChrPrefs chrPrefs in _chrPrefsDict.Values)
                {
                    if (chrPrefs.isModified)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override void ClearModified()
        {
            // Mirrors isModified: base flags first, then each character entry when the dictionary
            // exists.
            base.ClearModified();
            if (_chrPrefsDict != null)
            {
                foreach (ChrPrefs chrPrefs in _chrPrefsDict.Values)
                {
                    chrPrefs.ClearModified();
                }
            }
        }

        /// <summary>
        /// ファイルから設定を読み込む.
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="baseKey">暗号化ベースキー</param>
        /// <returns>成否</returns>
        public bool Load(string path, string baseKey, uint preferencesID)
        {
            // The result is ReadChunks' own; DoLoad, passed as the callback for the chunks read,
            // returns true in every case, including chunks it ignores.
            return ADV.IO.FileTool.ReadChunks(
                path,
                baseKey,
                DoLoad);
        }

        /// <summary>
        /// ファイルに設定を保存する.
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="baseKey">暗号化ベースキー</param>
        /// <param name="movePath">移動先パス</param>
        /// <returns>成否</returns>
        public bool Save(string path, string baseKey, string movePath)
        {
            // WriteChunks receives the move path and DoSave as the writer callback; the save
            // counts as done only when it reports success.
            bool isSuccess = ADV.IO.FileTool.WriteChunks(
                path,
                baseKey,
                movePath,
                DoSave);
            // Flags are cleared only after a successful write, so after a failure isModified still
            // reports the unsaved changes.
            if (isSuccess)
            {
                FinishSave();
            }
            return isSuccess;
        }

        /// <summary>
        /// ファイル読み込み.
        /// </summary>
        /// <param name="chunk"></param>
        protected virtual bool DoLoad(BinaryChunk chunk)
        {
            // Every exit returns true: a chunk with another ID, text that is not valid JSON, and a
            // chunk without either section all leave the settings unchanged.
            if (chunk.id != _chunkID)
            {
                return true;
            }

            JSONAccessor jsa = new JSONAccessor();
            if (!jsa.Init(chunk.ToString()))
            {
                return true;
            }

            // Expected layout, as DoSave writes it: a root object with a GamePreferences object
            // for the base values and a ChrPreferences object mapping each character id to its
            // values, e.g. {"GamePreferences":{...},"ChrPreferences":{"a":{...}}}.
            if (jsa.PushDictionaryForKey(JSON_KEY_GAME_PREFERENCES))
            {
                ReflectJSON(jsa);
                jsa.Pop();
            }

            if (jsa.PushDictionaryForKey(JSON_KEY_CHR_PREFERENCES))
            {
                // Ids with no entry here are skipped and characters absent from the file keep
                // their current values; each successful Push is matched by a Pop so the accessor
                // returns to the parent level.
                foreach (string id in jsa.keys)
                {
                    if (jsa.PushDictionaryForKey(id))
                    {
                        ChrPrefs chrPrefs;
                        if (_chrPrefsDict.TryGetValue(id, out chrPrefs))
                        {
                            chrPrefs.ReflectJSON(jsa);
                        }
                        jsa.Pop();
                    }
                }
                jsa.Pop();
            }

            return true;
        }

        /// <summary>
        /// Overridable hook that clears the modification flags through ClearModified.
        /// </summary>
        protected virtual void FinishLoad()
        {
            ClearModified();
        }

        /// <summary>
        /// ファイル書き込み.
        /// </summary>
        /// <param name="chunkWriter">チャンクライター</param>
        /// <returns>成否</returns>
        protected virtual bool DoSave(ChunkWriter chunkWriter)
        {
            // Chunk ID 0 means nothing is written, yet the call still reports success.
            if (_chunkID == 0)
            {
                return true;
            }

            // Builds the root object and the GamePreferences section from the base values via
            // AppendJSON; each Push is closed by a matching Pop before ToString.
            JSONBuilder jsb = new JSONBuilder(null);
            jsb.PushDictionary();
            jsb.PushDictionary(JSON_KEY_GAME_PREFERENCES);
            AppendJSON(jsb);
            jsb.Pop();
            // The ChrPreferences section is written only when at least one character entry exists,
            // which DoLoad accepts because it reads that section only when present.
            if (DictionaryTool.GetCount(_chrPrefsDict) > 0)
            {
                jsb.PushDictionary(JSON_KEY_CHR_PREFERENCES);
                foreach (ChrPrefs chrPrefs in _chrPrefsDict.Values)
                {
                    jsb.PushDictionary(chrPrefs.id);
                    chrPrefs.AppendJSON(jsb);
                    jsb.Pop();
                }
                jsb.Pop();
            }
            jsb.Pop();
            // The whole JSON text goes into one chunk under this object's ID, the same ID DoLoad
            // filters on.
            chunkWriter.SetString(_chunkID, jsb.ToString());
            return true;
        }

        /// <summary>
        /// Called by Save only after WriteChunks succeeds.
        /// </summary>
        protected virtual void FinishSave()
        {
            ClearModified();
        }

        /// <summary>
        /// Assigned only by the two constructors.
        /// </summary>
        private uint _chunkID; //!< 独自チャンクID

        /// <summary>
        /// Character id to settings; null when no character list existed at construction, and
        /// entries are added only by the constructors, so loading never creates new ones.
        /// </summary>
        private Dictionary<string, ChrPrefs> _chrPrefsDict;

        //------------------------------------------------------------
        // JSON
        //------------------------------------------------------------
        private const string JSON_KEY_GAME_PREFERENCES = "GamePreferences";
        /// <summary>
        /// Both section names are shared by DoSave and DoLoad; renaming one stops files written
        /// with the old name from loading that section.
        /// </summary>
        private const string JSON_KEY_CHR_PREFERENCES = "ChrPreferences";
    }
}
