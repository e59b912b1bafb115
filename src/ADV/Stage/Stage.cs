/*
 * Abstract base component for anything shown as a stage, either a scene stage or an external one.
 * The screen controller queries its type, text window visibility, readiness and playback through
 * these members. Most members are virtual with idle defaults: no animation, no content, ready at
 * once, not playable.
 */
using UnityEngine;
using System.Collections;
using ADV.Resource;
using ADV.Anim;

namespace ADV.Stage
{
	[DisallowMultipleComponent]
	public abstract class Stage : MonoBehaviour
	{
		/// <summary>
		/// Optional; when it is null, textWindowHidden falls back to the stage type.
		/// </summary>
		public StageExtension stageExtension;

		#region 状態
		#region タイプ
		public enum StageType : byte
		{
			Nil,
			Scene,
			External,
		}
		public abstract StageType stageType { get; }

		public virtual ExternalStage externalStage
		{
			get { return null; }
		}
		#endregion

		#region テキストウィンドウを出すか
		public bool textWindowHidden
		{
			get
			{
				// Without an extension, only scene stages show the text window.
				if(stageExtension == null)
				{
					return stageType != StageType.Scene;
				}
				return stageExtension.textWindowHidden;
			}
		}
		#endregion

		#region アニメーション実行状況
		public virtual bool isAnimating
		{
			get { return false; }
		}

		// 演出直接参照
		public virtual Animater GetStageAnimaterWithId(string id)
		{
			return null;
		}
		// 演出再生・停止
		public virtual void StartStageAnimation
		(
			AnimaterManager manager,
			AnimationParams prms,
			bool finished
		)
		{ }

		public virtual void StopStageAnimation(string id)
		{ }
		#endregion

		#region 設定
		// 名称
		public virtual string stageName
		{
			get { return null; }
		}

		// 配置
		public virtual Vector2 stagePosition
		{
			get { return transform.localPosition; }
		}

		// 大きさ
		public virtual float stageScale
		{
			// Scale is read from X only; the screen controller writes X and Y alike.
			get { return transform.localScale.x; }
		}
		#endregion
		#endregion

		#region ステージ
		/// <summary>
		/// Checks the given transform first, then each parent in turn, and returns the first Stage
		/// component found, or null when none is found or the input is null.
		/// </summary>
		public static Stage FindStageForUpstream(Transform trs)
		{
			if(trs == null) { return null; }

			do
			{
				var stage = trs.gameObject.GetComponent<Stage>();
				if(stage != null) { return stage; }

				trs = trs.parent;
			} while(trs != null);

			return null;
		}
		#endregion

		#region 初期化
		public virtual IEnumerator InitForGame() { yield break; }
		public virtual void FinishInitForGame() { }
		public virtual IEnumerator DeinitForGame() { yield break; }
		#endregion

		#region 演出
		public virtual bool isBackgroundSeen
		{
			get { return false; }
		}

		public virtual BGResourceInfo bgResourceInfo
		{
			get { return null; }
		}

		public virtual bool isPlayable
		{
			get { return false; }
		}

		/// <summary>
		/// The screen controller waits on this before starting a transition; by default the stage
		/// is ready at once.
		/// </summary>
		public virtual bool isReadyToPlay
		{
			get { return true; }
		}

		public virtual void PlayContent()
		{ }

		public virtual void StopContent()
		{ }

		public virtual bool isPlaying
		{
			get { return false; }
		}

		public virtual void OnClick(int pointerId)
		{ }
		#endregion
	}
}
