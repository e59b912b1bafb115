/*
 * Game-wide hooks: raising named events with string values, registering event components, looking
 * up preferences by key, and reporting tooltip enter or exit for an object.
 */
using UnityEngine;
using VELVEREN.Data;
using VELVEREN.Data.Pref;
using ADV.Anim;
using ADV.Script;
using ADV.Data;
using ADV.Stage;
using ADV.Util;

namespace ADV
{
    public interface IGameSystem
    {
        bool SetGameSystemEvent(string name, params string[] values);
        void RegisterEventComponent(GameEventComponent cpnt);
        IPreferences GetPreferencesForKey(string key);
        void TellTooltipEvent(bool enter, string key, GameObject obj);
    }
}
