using System.IO;
using System.Text.RegularExpressions;
using ADV;
using ADV.Data;
using ADV.Resource;
using ADV.Stage;

namespace MyGame
{
    /// <summary>
    /// This game's settings: its first scene, its resources, stages, init data and preferences.
    /// </summary>
    public class MySettings : Settings
    {
        private MyResourceController _resourcePreparer;

        public override string initialSceneKey { get { return "s01"; } }

        public override IResourcePreparer resourcePreparer
        {
            get
            {
                if (_resourcePreparer == null)
                {
                    _resourcePreparer = new MyResourceController(isDebug);
                }
                return _resourcePreparer;
            }
        }

        /// <summary>
        /// Each menu stage is a prefab that the start handed to Resources under "Stages/".
        /// </summary>
        public override StagePreparer CreateStagePreparer(string id)
        {
            switch (id)
            {
                case "title":
                case "save":
                case "load":
                case "system":
                case "bonus":
                    return ResourceStagePreparerer.Create(id, "Stages/" + id);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The save-info scheme takes its chunk ids from Settings; SaveData.Create needs it.
        /// </summary>
        protected override void FirstInit()
        {
            base.FirstInit();
            if (SaveInfoScheme.currentSaveInfoScheme == null)
            {
                SaveInfoScheme.currentSaveInfoScheme = SaveInfoScheme.Create(1, SaveInfoScheme.Flags.TitleEnabled | SaveInfoScheme.Flags.CaptionEnabled | SaveInfoScheme.Flags.DateTimeEnabled | SaveInfoScheme.Flags.LockEnabled | SaveInfoScheme.Flags.ThumbnailEnabled | SaveInfoScheme.Flags.QuicksaveEnabled | SaveInfoScheme.Flags.AutoloadEnabled, CHUNK_ID_SAVE_INFO, CHUNK_ID_SAVE_INFO_THUMBNAIL, 6, 6, 160, 90);
            }
        }

        /// <summary>
        /// A movie key is a file path under the data folder (CreateMoviePath), so it has an extension; the other
        /// ids of gameData "bgms" are BGM; a picture key is an event picture when it follows the event naming rule
        /// (evbg), a background otherwise.
        /// </summary>
        public override ResourceType ResourceTypeWithKey(string key)
        {
            if (Path.HasExtension(key))
            {
                return ResourceType.Nil;
            }
            var bgms = anyInfos.bgmInfoList;
            for (int i = 0; i < bgms.count; i++)
            {
                if (bgms.TitleIdAt(i) == key)
                {
                    return ResourceType.BGM;
                }
            }
            return Regex.IsMatch(key, "^[a-z]+_(ev|hev)[0-9]+") ? ResourceType.EventBG : ResourceType.Background;
        }

        /// <summary>
        /// The speed ratio maps onto the delay of each character, from MAX_TEXT_APPEAR_SECOND (ratio 0) to none
        /// (ratio 1, shown at once as the text window does with 1000 a second): the default ratio 0.86 gives
        /// INIT_TEXT_APPEAR_SECOND.
        /// </summary>
        public override float CalclateTextAppearsCharCountInSecond(float speedRatio, out float charAppearTime)
        {
            charAppearTime = MyGamePreferences.MAX_TEXT_APPEAR_SECOND * (1f - speedRatio);
            return charAppearTime > 0f ? 1f / charAppearTime : 1000f;
        }

        /// <summary>
        /// The auto-mode wait ratio maps onto 0 to MAX_TEXT_WAIT_SECOND_ON_AUTOMODE seconds.
        /// </summary>
        public override float CalclateTextWaitTime(float waitTimeRatio)
        {
            return MyGamePreferences.MAX_TEXT_WAIT_SECOND_ON_AUTOMODE * waitTimeRatio;
        }

        protected override InitData CreateInitData()
        {
            return new MyInitData();
        }

        protected override GamePreferences CreateGamePreferences()
        {
            return new MyGamePreferences(CHUNK_ID_PREFERENCES);
        }
    }
}
