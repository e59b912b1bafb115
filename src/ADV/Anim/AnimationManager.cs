/*
 * Keeps a registry of animater managers keyed by id and fills it through a creation delegate
 * passed to Create, the only way to build an instance. Managers named by a built-in id are made on
 * first lookup, with that id used for both delegate arguments. CreateInheritances registers extra
 * managers built from a base id under a new id, optionally with their own default parameters.
 * SetDefaults parses a dictionary of id to parameter text into each manager's default. Failures
 * are logged and turn the result false, while the remaining entries are still processed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using VELVEREN.Data;

namespace ADV.Anim
{
    public class AnimationManager
    {
        // デリゲートの宣言
        public delegate AnimaterManager CreateAnimaterManager(string builtinId, string registingId);

        private const string KEY_ANIMATERS = "animaters";
        private CreateAnimaterManager _creater;
        private Dictionary<string, AnimaterManager> _animMngrDict;

        private AnimationManager(CreateAnimaterManager creater)
        {
            _creater = creater;
            _animMngrDict = new Dictionary<string, AnimaterManager>(4);
        }

        public AnimaterManager AnimaterManagerWithId(string id)
        {
            AnimaterManager mngr;

            try
            {
                // TryGetValue throws on a null id; that case returns null instead of creating a
                // manager.
                _animMngrDict.TryGetValue(id, out mngr);
            }
            catch (Exception)
            {
                return null;
            }

            // A null result from the delegate is stored too, so later lookups for that id call the
            // delegate again.
            if (mngr == null)
            {
                // まだ生成されていないので生成する
                mngr = _creater(id, id);
                _animMngrDict[id] = mngr;
            }

            return mngr;
        }

        public bool SetDefaults(ObjectTreeAccessor acc)
        {
            if (acc == null || !acc.isCurrentDictionary)
            {
                Debug.LogError("accがnull、またはカレントが辞書ではない");
                return false;
            }

            bool rv = true;
            foreach (string key in acc.keys)
            {
                string param = acc.StringForKey(key, null);
                // Entries with missing or empty parameter text are skipped without affecting the
                // result.
                if (VELVEREN.System.StringTool.GetLength(param) == 0)
                    continue;

                AnimaterManager mngr = this.AnimaterManagerWithId(key);
                if (mngr == null)
                {
                    rv = false;
                    Debug.LogErrorFormat("アニメータマネージャ {0} が存在しないので、デフォルトパラメタ {1} を初期化できない", key, param);
                    continue;
                }

                if (mngr.CreateAnimationParamsAsDefault(param) == null)
                {
                    rv = false;
                    continue;
                }
            }
            return rv;
        }

        // アニメータマネージャを生成する
        public bool CreateInheritances(ObjectTreeAccessor acc)
        {
            if (acc == null || !acc.isCurrentArray)
            {
                Debug.LogError("accがnull、カレントが配列ではない");
                return false;
            }

            bool rv = true;
            int count = acc.count;
            for (int i = 0; i < count; i++)
            {
                // 辞書をスタックに積む
                if (!acc.PushDictionaryAtIndex(i))
                {
                    // The continue also skips the Pop at the end of the loop body, which is paired
                    // only with a successful push.
                    rv = false;
                    continue;
                }

                // この辞書ツリーからidとbasesを取得する
                string id = acc.StringForKey("id", null);
                string bs = acc.StringForKey("base", null);
                if (id == null || bs == null)
                {
                    rv = false;
                    Debug.LogError("idまたはbaseが存在しない");
                }
                else if (_animMngrDict.ContainsKey(id))
                {
                    // Ids already in the registry, including built-in ones created by earlier
                    // lookups, are rejected rather than replaced.
                    rv = false;
                    Debug.LogErrorFormat("キャラ用アニメータマネージャ {0} は既に存在する", id);
                }
                else
                {
                    // アニメータマネージャを生成する
                    AnimaterManager aniMngr = _creater(bs, id);
                    if (aniMngr == null)
                    {
                        rv = false;
                    }
                    else
                    {
                        bool ok = true;
                        // A manager whose params entry is present but cannot be read or parsed is
                        // discarded, so its id stays unregistered.
                        if (acc.IsExistsObjectForKey("params"))
                        {
                            string def = acc.StringForKey("params", null);
                            if (def == null)
                            {
                                rv = false;
                                ok = false;
                                Debug.LogError("paramsが取得できない");
                            }
                            else if (aniMngr.CreateAnimationParamsAsDefault(def) == null)
                            {
                                rv = false;
                                ok = false;
                            }
                        }

                        // 生成に成功したので保存する
                        if (ok)
                            _animMngrDict[id] = aniMngr;
                    }
                }

                // 辞書をスタックから降ろす
                acc.Pop();
            }

            return rv;
        }

        public static AnimationManager Create(CreateAnimaterManager creater)
        {
            if (creater == null)
            {
                Debug.LogError("createrがnull");
                return null;
            }
            return new AnimationManager(creater);
        }
    }
}
