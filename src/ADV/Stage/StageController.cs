/*
 * Base for components that own one Stage at a time: SetStage swaps a stage in and calls the
 * subclass hook, RemoveStage hands it out, and DeleteStage destroys it. Hidden state is the game
 * object's own active flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
	[System.Serializable]
	public abstract class StageController : MonoBehaviour, VELVEREN.Display.IHidden
	{
		#region パーツ
		[SerializeField] Canvas _canvas;
		public Canvas canvas
		{
			get { return _canvas; }
		}

		Camera _camera;
		public Camera stageCamera
		{
			get
			{
				if(_camera == null)
				{
					// The camera on the same object is looked up until found, then cached.
					_camera = GetComponent<Camera>();
				}

				return _camera;
			}
		}
		#endregion

		#region テクスチャイメージ
		public virtual RawImage image
		{
			get { return null; }
		}
		#endregion

		#region 表示状態
		public virtual bool isHidden
		{
			get{ return !gameObject.activeSelf; }
			set{ gameObject.SetActive(!value); }
		}
		#endregion

		#region ステージ
		Stage _stage;
		public Stage stage
		{
			get { return _stage; }
		}

		public virtual void SetStage(Stage stage)
		{
			// Setting the held stage again does nothing; a different stage first destroys the old
			// one.
			if(_stage == stage) { return; }

			if(_stage != null)
			{
				DeleteStage();
			}

			_stage =stage;

			DidSetStage();
		}

		protected abstract void DidSetStage();
		#endregion

		#region 処理機構
		public Stage RemoveStage()
		{
			if(_stage == null) { return null; }

			// Detaches to no parent and clears the field without destroying; the caller takes
			// ownership.
			_stage.transform.SetParent(null, worldPositionStays: false);

			var stage = _stage;
			_stage = null;
			return stage;
		}

		public void DeleteStage()
		{
			if(_stage == null) { return; }

			// Detached before Destroy, because Unity destroys at the end of the frame and the
			// object would otherwise stay in the hierarchy until then.
			_stage.transform.SetParent(null, worldPositionStays: false);
			Object.Destroy(_stage.gameObject);
			_stage = null;
		}
		#endregion
	}
}
