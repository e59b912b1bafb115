/*
 * Extension helpers over the scene hierarchy: they find parentless GameObjects among those
 * FindObjectsOfType returns, copy a GameObject's direct children into an array, and destroy those
 * children. A null receiver yields null or does nothing.
 */
using UnityEngine;

namespace VELVEREN.UnityEngine {
	public static class GameObjectTool {
		public static GameObject[] FindRootGameObjects(){
			var gameObjects = GameObject.FindObjectsOfType<GameObject>();
			return global::System.Array.FindAll(gameObjects, IsRootGameObject);
		}

		private static bool IsRootGameObject(GameObject gameObj){
			return gameObj.transform.parent == null;
		}

		public static GameObject[] GetChilds(this GameObject gameObj){
			if(gameObj == null){
				return null;
			}
			Transform trs = gameObj.transform;
			int childCount = trs.childCount;
			GameObject[] childs = new GameObject[childCount];
			for(int i = 0; i < childCount; i++){
				childs[i] = trs.GetChild(i).gameObject;
			}

			return childs;
		}

		public static void DestroyAllChilds(this GameObject gameObj){
			if(gameObj == null){
				return;
			}
			Transform trs = gameObj.transform;
			int childCount = trs.childCount;
			// Object.Destroy takes effect at frame end, so childCount and child indices stay
			// stable while this loop runs.
			for(int i = 0; i < childCount; i++){
				Object.Destroy(trs.GetChild(i).gameObject);
			}
		}
	}
}
