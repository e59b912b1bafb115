/*
 * Loads one stage asynchronously, either from a scene loaded additively or from a prefab under
 * Resources, and reports it through a callback with the preparer's id. StartPrepareStage begins
 * the load and LoadCompleted extracts the Stage. For scenes, the stage is moved out and the scene
 * unloaded before UnloadSceneCompleted reports. isFinished turns true just before the callback
 * runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ADV.Stage
{
	public class StagePreparer
	{
		#region ステージ
		public enum StageStyle : byte
		{
			Scene,
			Resource,
		}
		#endregion

		#region パス
		string _id;
		StageStyle _style;
		string _path;
		#endregion

		#region 準備機構
		public delegate void PreparingFinished(StagePreparer preparer, string id, Stage stage);
		PreparingFinished _finished;
		Stage _stage;
		#endregion


		protected StagePreparer(string id, StageStyle style, string path)
		{
			_id = id;
			_style = style;
			_path = path;
		}

		#region 中身の制御
		#region ロード
		/// <summary>
		/// One load per instance: once a callback is stored, further calls return false.
		/// </summary>
		public virtual bool StartPrepareStage(PreparingFinished finished)
		{
			// 二重ロードの禁止
			if(_finished != null)
			{
				return false;
			}

			AsyncOperation op;
			switch(_style)
			{
			case StageStyle.Scene:
				op = SceneManager.LoadSceneAsync(_path, LoadSceneMode.Additive);
				break;

			case StageStyle.Resource:
				op = Resources.LoadAsync(_path);
				break;

			default:
				Debug.LogError("未実装");
				return false;
			}

			// Stored before subscribing, so a repeated call is rejected while the load is still
			// running.
			_finished = finished;
			op.completed += LoadCompleted;
			
			return true;
		}

		void LoadCompleted(AsyncOperation op)
		{
			op.completed -= LoadCompleted;

			Stage stage = null;

			switch(_style)
			{
			case StageStyle.Scene:
				{
					var scene = SceneManager.GetSceneByName(_path);

					var rootGameObjects = scene.GetRootGameObjects();
					// Every root object visited is deactivated; the search stops at the first root
					// with a Canvas that has a direct child carrying a Stage.
					foreach(var rootGameObj in rootGameObjects)
					{
						// 先に無効化して負荷を抑制
						rootGameObj.SetActive(false);

						// ルートキャンバスを持つゲームオブジェクトをひとつ取る
						if(rootGameObj.GetComponent<Canvas>() == null)
						{
							continue;
						}

						// 子トランスフォームの中からステージ構成要素をひとつ取る
						if(_stage == null)
						{
							var trs = rootGameObj.transform;
							var childCount = trs.childCount;
							for(var i=0; i<childCount; i++)
							{
								stage = trs.GetChild(i).GetComponent<Stage>();
								if(stage != null)
								{
									_stage = stage;
									break;
								}
							}
						}

						if(_stage != null)
						{
							break;
						}
					}

					// 取得したステージ構成要素を自機構の子にし、ロードしたシーンは解放
					if(_stage != null)
					{
						// Reparenting under the Adventure keeps the stage alive when its scene is
						// unloaded, since unloading destroys the scene's own objects.
						_stage.transform.SetParent(Adventure.adventure.transform, worldPositionStays: false);
						SceneManager.UnloadSceneAsync(_path).completed += UnloadSceneCompleted;
					}
					else
					{
						Debug.LogError("ロードしたシーンにステージが存在しない");
					}
				}
				// Scene loads return here; reporting waits for the unload to finish.
				return;

			case StageStyle.Resource:
				{
					var go = ((ResourceRequest)op).asset as GameObject;
					if(go != null)
					{
						// The returned stage is on an instance of the loaded asset.
						stage = Object.Instantiate(go).GetComponent<Stage>();
					}
				}
				break;

			default:
				Debug.LogError("未実装");
				break;
			}

			// The callback still runs when no Stage was found, and passes null.
			if(stage != null)
			{
				_stage = stage;
			}
			_isFinished = true;

			if(_finished != null)
			{
				_finished(this, _id, _stage);
			}
		}

		void UnloadSceneCompleted(AsyncOperation op)
		{
			op.completed -= UnloadSceneCompleted;

			_isFinished = true;

			if(_finished != null)
			{
				_finished(this, _id, _stage);
			}
		}
		#endregion

		#region 状態確認
		#region 準備完了
		bool _isFinished;
		public virtual bool isFinished
		{
			get { return _isFinished; }
		}
		#endregion

		#region ステージ
		public Stage stage
		{
			get { return _stage; }
		}
		#endregion
		#endregion
		#endregion

		#region 生成
		public static StagePreparer Create(string id, StageStyle style, string path)
		{
			// An empty id or path gives no preparer.
			if(string.IsNullOrEmpty(id) || string.IsNullOrEmpty(path))
			{
				return null;
			}

			return new StagePreparer(id, style, path);
		}
		#endregion
	}
}
