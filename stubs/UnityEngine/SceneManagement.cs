// Stand-in for the engine's UnityEngine.SceneManagement: not the engine. There are no scene files: the host gives
// each scene the code that builds its root objects (SceneManager.Register, which only the stand-in has), and
// loading the scene runs that code on the next frame, as the engine loads a scene on a later frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly List<GameObject> m_Roots;

		internal Scene(List<GameObject> roots)
		{
			m_Roots = roots;
		}

		/// <summary>The scene's objects that are still roots: one moved under an object of another scene has left it.</summary>
		public GameObject[] GetRootGameObjects()
		{
			if (m_Roots == null) throw new ArgumentException("The scene is invalid.");
			return m_Roots.FindAll(go => go != null && go.transform.parent == null).ToArray();
		}
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Func<GameObject[]>> s_Builders = new Dictionary<string, Func<GameObject[]>>();
		static readonly Dictionary<string, List<GameObject>> s_Loaded = new Dictionary<string, List<GameObject>>();

		/// <summary>Only the stand-in has this: build makes the scene's root objects, as loading its file would.</summary>
		public static void Register(string name, Func<GameObject[]> build)
		{
			s_Builders[name] = build;
		}

		/// <summary>Single first destroys every object of the loaded scenes (the prefabs handed to Resources are
		/// assets, not scene objects). A scene never registered gives an error and no operation, as in the engine.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			Func<GameObject[]> build;
			if (!s_Builders.TryGetValue(sceneName, out build)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new AsyncOperation();
			Frames.Later(() => {
				if (mode == LoadSceneMode.Single) {
					foreach (var root in Engine.roots) {
						if (!Resources.IsRegistered(root)) Object.Destroy(root);
					}
					s_Loaded.Clear();
				}
				s_Loaded[sceneName] = new List<GameObject>(build());
				op.SetDone();
			});
			return op;
		}

		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		/// <summary>Destroys the scene's remaining roots on the next frame.</summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			List<GameObject> roots;
			if (!s_Loaded.TryGetValue(sceneName, out roots)) throw new ArgumentException("Scene to unload is invalid");
			s_Loaded.Remove(sceneName);
			var op = new AsyncOperation();
			Frames.Later(() => {
				foreach (var root in new Scene(roots).GetRootGameObjects()) Object.Destroy(root);
				op.SetDone();
			});
			return op;
		}

		/// <summary>A scene that is not loaded gives an invalid Scene.</summary>
		public static Scene GetSceneByName(string name)
		{
			List<GameObject> roots;
			s_Loaded.TryGetValue(name, out roots);
			return new Scene(roots);
		}
	}
}
