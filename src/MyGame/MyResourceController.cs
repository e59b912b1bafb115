/*
 * Maps resource keys to asset bundles and builds the holders that load them. A request passes
 * through AssetBundleKeyWithResourceKey, which picks a bundle key from the resource type and key.
 * It then goes to the ResourceSupply, which returns the AssetBundleHolder for that key. It ends in
 * an asynchronous BundleResourceHolder named by the resource key. CreateAssetBundleHolder turns a
 * bundle key into a file path through the nested name mapper, whose shared default instance caches
 * each mapped name.
 */
using ADV;
using ADV.Resource;
using VELVEREN.System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MyGame
{
    public class MyResourceController : IResourcePreparer
    {
        public class BundleNameObfuscator
        {
            /// <summary>
            /// Created on first access of the default property and shared from then on.
            /// </summary>
            private static BundleNameObfuscator _default;

            /// <summary>
            /// Caches each input's mapped name, null results included, so each distinct key is
            /// mapped only once.
            /// </summary>
            private Dictionary<string, string> _obfuscatedDict;

            /// <summary>
            /// Scratch buffer reused by the mapping; it is emptied before every return that follows
            /// an append.
            /// </summary>
            private StringBuilder _sb;

            public static BundleNameObfuscator defaultObfuscator
            {
                get
                {
                    if (_default == null)
                    {
                        _default = new BundleNameObfuscator();
                    }
                    return _default;
                }
            }

            public BundleNameObfuscator()
            {
                _obfuscatedDict = new Dictionary<string, string>(16);
                _sb = new StringBuilder(16);
            }

            /// <summary>
            /// Returns null for null input without caching it; any other input is looked up first
            /// and mapped only on a miss.
            /// </summary>
            public string ConvertObfuscatedName(string baseStr)
            {
                if (baseStr == null)
                {
                    return null;
                }
                string value;
                if (!_obfuscatedDict.TryGetValue(baseStr, out value))
                {
                    value = Obfuscate(baseStr);
                    _obfuscatedDict[baseStr] = value;
                }
                return value;
            }

            /// <summary>
            /// Accepts only names under 13 characters made of digits, lowercase letters and
            /// underscores; anything else gives null. The shift is the sum of the character codes
            /// mod 26. Even positions keep lowercase letters and send digit d to 'z'-d, while odd
            /// positions mirror letters across the alphabet and send d to 'a'+d; '_' becomes 'a'.
            /// The shift is then added, and 25 is subtracted until the code is at most 'z'.
            /// Example: "bg" sums to 201, so the shift is 19; 'b' gives 117 'u', and 'g' mirrors to
            /// 116, plus 19 is 135, less 25 is 110 'n', giving "un".
            /// </summary>
            private string Obfuscate(string str)
            {
                if (str.Length >= 13)
                {
                    return null;
                }
                int shift = 0;
                string text = str;
                foreach (char c in text)
                {
                    shift += c;
                }
                shift %= 26;
                int position = 0;
                text = str;
                foreach (char c2 in text)
                {
                    bool isOdd = (position & 1) != 0;
                    int code;
                    if (c2 >= '0' && c2 <= '9')
                    {
                        if (isOdd)
                        {
                            code = c2 + 97 - 48;
                        }
                        else
                        {
                            code = 122 - (c2 - 48);
                        }
                    }
                    else if (c2 >= 'a' && c2 <= 'z')
                    {
                        if (isOdd)
                        {
                            code = 122 - c2 + 97;
                        }
                        else
                        {
                            code = c2;
                        }
                    }
                    else if (c2 == '_')
                    {
                        code = 97;
                    }
                    else
                    {
                        code = 0;
                    }
                    if (code == 0)
                    {
                        _sb.Length = 0;
                        return null;
                    }
                    code += shift;
                    while (code > 122)
                    {
                        code -= 25;
                    }
                    _sb.Append((char)code);
                    position++;
                }
                string result = _sb.ToString();
                _sb.Length = 0;
                return result;
            }
        }

        /// <summary>
        /// Parsed event background key: the lowercase character id, the text from its underscore
        /// onward, and the bundle index computed by CreateEventBGInfo.
        /// </summary>
        public struct EventBGInfo
        {
            private string _chrId;

            private string _footer;

            private int _fileIndex;

            public string chrId
            {
                get
                {
                    return _chrId;
                }
            }

            public string footer
            {
                get
                {
                    return _footer;
                }
            }

            public int fileIndex
            {
                get
                {
                    return _fileIndex;
                }
            }

            public EventBGInfo(string chrId, string footer, int fileIndex)
            {
                _chrId = chrId;
                _footer = footer;
                _fileIndex = fileIndex;
            }

            public string CreateBundleFileName()
            {
                return CreateBundleFileName(_chrId, _fileIndex);
            }

            /// <summary>
            /// Joins "ev", the id and the index with no separators, so id "abc" with index 102
            /// gives "evabc102".
            /// </summary>
            public static string CreateBundleFileName(string chrId, int fileIndex)
            {
                return "ev" + chrId + fileIndex;
            }
        }

        private const string RESOURCES_INIT_PATH = "Init";
        private const string RESOURCES_ICON_PATH = "Icons";
        public const string BUNDLE_DIR_PATH = "../Bundles/";

        /// <summary>
        /// Group 1 is the lowercase id, group 2 the rest from the underscore, group 3 either ev or
        /// hev, and group 4 the digits after it.
        /// </summary>
        private static Regex _eventRegex = new Regex("^([a-z]+)(_((?:ev)|(?:hev))([0-9]+).*)$");

        private string _bundleDirPath;
        private bool _isDebug;

        /// <summary>
        /// Parses rsrcKey with _eventRegex and accepts only numbers from 1 to 499. The number is
        /// divided by 5 with truncation, and hev adds 100, so "abc_hev12x" gives id "abc", footer
        /// "_hev12x" and index 12/5+100=102. On any failure it logs an error naming the key, sets
        /// info to default and returns false.
        /// </summary>
        public static bool CreateEventBGInfo(string rsrcKey, out EventBGInfo info)
        {
            string chrId = null;
            int result = -1;
            Match match = _eventRegex.Match(rsrcKey);
            if (match.Success)
            {
                GroupCollection groups = match.Groups;
                chrId = groups[1].Value;
                if (int.TryParse(groups[4].Value, out result) && result > 0 && result < 500)
                {
                    result /= 5;
                    if (groups[3].Value == "hev")
                    {
                        result += 100;
                    }
                    info = new EventBGInfo(chrId, groups[2].Value, result);
                    return true;
                }
            }
            info = default(EventBGInfo);
            Debug.LogErrorFormat("イベントリソース {0} は、イベントリソースの命名規則に反している", rsrcKey);
            return false;
        }

        public MyResourceController(bool isDebug)
        {
            _bundleDirPath = Path.Combine(Application.dataPath, BUNDLE_DIR_PATH);
            _isDebug = isDebug;
        }

        /// <summary>
        /// Most types share one fixed bundle per type. Character, event background and script keys
        /// derive the bundle from rsrcKey, and stage animations whose key starts with "bg" share
        /// the background bundle. Unrecognized types and unparsable event keys return null.
        /// </summary>
        public string AssetBundleKeyWithResourceKey(string rsrcKey, ResourceType type)
        {
            string value;
            switch (type)
            {
                case ResourceType.Background:
                    value = "bg";
                    break;
                case ResourceType.BGM:
                    value = "bgm";
                    break;
                case ResourceType.Character:
                    value = CreateBundleKeyWithChrResourceKey(rsrcKey);
                    break;
                case ResourceType.ChrAnimation:
                    value = "ca";
                    break;
                case ResourceType.EventBG:
                    if (!CreateEventBGInfo(rsrcKey, out EventBGInfo info))
                    {
                        return null;
                    }
                    value = info.CreateBundleFileName();
                    break;
                case ResourceType.Init:
                    value = "init";
                    break;
                case ResourceType.Icons:
                    value = "icons";
                    break;
                case ResourceType.Script:
                    value = rsrcKey.ToLower();
                    break;
                case ResourceType.SE:
                    value = "se";
                    break;
                case ResourceType.StageAnimation:
                    if (rsrcKey.StartsWith("bg"))
                    {
                        value = "bg";
                        break;
                    }
                    value = "sa";
                    break;
                default:
                    return null;
            }
            return value;
        }

        /// <summary>
        /// Returns the characters before the first digit, so "abc01" gives "abc"; a key that starts
        /// with a digit or has no digit returns null.
        /// </summary>
        private string CreateBundleKeyWithChrResourceKey(string rsrcKey)
        {
            int length = 0;
            foreach (char c in rsrcKey)
            {
                if (c >= '0' && c <= '9')
                {
                    if (length == 0)
                    {
                        break;
                    }
                    return rsrcKey.Substring(0, length);
                }
                length++;
            }
            return null;
        }

        /// <summary>
        /// The file path is the bundle directory plus the mapped name of bndlKey, while the holder
        /// keeps the unmapped key.
        /// </summary>
        public AssetBundleHolder CreateAssetBundleHolder(string bndlKey)
        {
            string path = BundleNameObfuscator.defaultObfuscator.ConvertObfuscatedName(bndlKey);
            return AssetBundleHolder.Create(bndlKey, _bundleDirPath + path, "0123456789012345");
        }

        /// <summary>
        /// When Settings.settings.isDebug is set, Init resources come from an
        /// InternalResourceHolder at Init/&lt;key&gt;. Every other request goes through a bundle,
        /// and null is returned when no bundle key or bundle holder is found.
        /// </summary>
        public ResourceHolder CreateResourceHolder(ResourceSupply rsrcSply, string rsrcKey, ResourceType type)
        {
            if (type == ResourceType.Init && Settings.settings.isDebug)
            {
                return InternalResourceHolder.Create(rsrcKey, System.IO.Path.Combine(RESOURCES_INIT_PATH, rsrcKey), false);
            }
            string bndlKey = AssetBundleKeyWithResourceKey(rsrcKey, type);
            if (bndlKey == null)
            {
                return null;
            }
            AssetBundleHolder bndlHldr = rsrcSply.GetCreateAssetBundleHolderWithKey(bndlKey);
            if (bndlHldr == null)
            {
                return null;
            }
            return BundleResourceHolder.CreateAsync(rsrcKey, rsrcKey, bndlHldr);
        }

        /// <summary>
        /// Rejects any chrKey not found in the loaded character list; the bundle is then chosen
        /// from rsrcKey's letter prefix, not from chrKey.
        /// </summary>
        public ResourceHolder CreateChrResourceHolder(ResourceSupply rsrcSply, string chrKey, string patKey, string rsrcKey)
        {
            if (!IsValidChr(chrKey))
            {
                return null;
            }
            string bndlKey = AssetBundleKeyWithResourceKey(rsrcKey, ResourceType.Character);
            AssetBundleHolder bndlHldr = rsrcSply.GetCreateAssetBundleHolderWithKey(bndlKey);
            if (bndlHldr == null)
            {
                return null;
            }
            return BundleResourceHolder.CreateAsync(rsrcKey, rsrcKey, bndlHldr);
        }

        /// <summary>
        /// The scene key is used as the bundle key directly, with no type mapping.
        /// </summary>
        public ResourceHolder CreateVoiceResourceHolder(ResourceSupply rsrcSply, string lowerSceneKey, string voiceKey)
        {
            AssetBundleHolder bndlHldr = rsrcSply.GetCreateAssetBundleHolderWithKey(lowerSceneKey);
            if (bndlHldr == null)
            {
                return null;
            }
            return BundleResourceHolder.CreateAsync(voiceKey, voiceKey, bndlHldr);
        }

        /// <summary>
        /// Returns false without logging when no character list is loaded, and logs an error naming
        /// chrKey when the list has no entry for it.
        /// </summary>
        private bool IsValidChr(string chrKey)
        {
            ADV.Data.ChrDataList chrDataList = ADV.Data.ChrDataList.chrDataList;
            if (chrDataList == null)
            {
                return false;
            }
            if (chrDataList.ChrDataWithID(chrKey) == null)
            {
                Debug.LogError(string.Format("キャラキー{0}は無効", chrKey));
                return false;
            }
            return true;
        }
    }
}
