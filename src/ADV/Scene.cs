using System.Collections;
using UnityEngine;
using ADV.Resource;
using ADV.Script;

namespace ADV
{
    /// <summary>
    /// One scene: its CSV script (resource key = scene key) and the resources the script names,
    /// all held through the scene's SceneResources.
    /// </summary>
    public class Scene
    {
        private string _key;
        private SceneResources _resources;
        private Script.Script _script;
        private bool _isInitSucceed;

        private Scene(string key, SceneResources resources)
        {
            _key = key;
            _resources = resources;
        }

        public SceneResources resources { get { return _resources; } }
        public Script.Script script { get { return _script; } }
        public bool isInitSucceed { get { return _isInitSucceed; } }

        /// <summary>
        /// Loads and parses the script, then requests every resource it names and waits until all
        /// are loaded. The previous scene is still alive meanwhile, so whatever it holds is found
        /// in the system resources and taken over instead of being loaded again.
        /// </summary>
        public IEnumerator Load(SceneResources previous)
        {
            _resources.GetCreateResourceHolderWithKey(_key, ResourceType.Script);
            while (_resources.isLoading) { yield return null; }
            TextAsset scriptAsset = _resources.TextAssetWithKey(_key);
            if (scriptAsset == null)
            {
                Debug.LogErrorFormat("Script {0} could not be loaded", _key);
                yield break;
            }

            Adventure adv = Adventure.adventure;
            CSVScript csvScript = CSVScript.CreateWithCSVContent(scriptAsset.text, adv.resourceGetter, adv.characterAnimationManager, adv.stageAnimationManager);
            if (csvScript == null)
            {
                Debug.LogErrorFormat("Script {0} could not be parsed", _key);
                yield break;
            }
            CSVScriptResourceRequester.RequestResource(_resources, csvScript, true);
            adv.voiceController.SetupForScene(_key);
            while (_resources.isLoading) { yield return null; }

            _script = csvScript;
            _isInitSucceed = true;
        }

        /// <summary>
        /// Releases the scene's holders; the caller then releases what the system resources no
        /// longer need.
        /// </summary>
        public void Dispose()
        {
            _resources.ReleaseAllResourceHolders(false);
        }

        public static Scene Create(string scriptLabel, SceneResources resources)
        {
            if (string.IsNullOrEmpty(scriptLabel) || resources == null)
            {
                Debug.LogError("scriptLabel is empty or resources is null");
                return null;
            }
            return new Scene(scriptLabel, resources);
        }
    }
}
