/*
 * Walks the transform hierarchy depth first, calling a callback on each descendant before visiting
 * that descendant's own children. The starting objects are not passed to the callback, so for a
 * scene only the objects under its root objects are visited.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VELVEREN.Display {
    public static class GameObjectTool {
        public delegate void ExpolorerCallback(GameObject gameObj);

        public static void ExplorerSceneObjects(Scene scene, ExpolorerCallback callback) {
            // A null callback makes the walk do nothing.
            if (callback == null) {
                return;
            }

            var rootObjs = scene.GetRootGameObjects();
            foreach (var rootObj in rootObjs) {
                DoExplorerFromGameObject(rootObj, callback);
            }
        }

        public static void ExplorerFromGameObject(GameObject gameObj, ExpolorerCallback callback) {
            if (gameObj == null || callback == null) {
                return;
            }

            DoExplorerFromGameObject(gameObj, callback);
        }

        private static void DoExplorerFromGameObject(GameObject gameObj, ExpolorerCallback callback) {
            var tfm = gameObj.transform;
            var childCount = tfm.childCount;
            for (int idx = 0; idx < childCount; idx++) {
                // Reassigning the parameter does no harm, because tfm still holds the parent's
                // transform for the rest of the loop.
                gameObj = tfm.GetChild(idx).gameObject;
                callback(gameObj);
                DoExplorerFromGameObject(gameObj, callback);
            }
        }
    }
}
