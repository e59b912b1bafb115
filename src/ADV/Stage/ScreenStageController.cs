/*
 * Drives the visible screen of the adventure view with two texture-backed stage controllers that
 * take turns as current and next, a text window, and possibly a stage held directly by this
 * controller. A transition detaches the outgoing stage onto the current texture and puts the
 * incoming one on the other texture. It then orders the two images and the text window by the
 * stage types and the definition's style, and runs a StageTransition frame by frame until
 * FinishTransition swaps the roles. Scenario edits are forwarded to currentStage only when it is a
 * scene stage. Init has to run first, since it sets the layer parent and the current controller
 * that the other methods use.
 */
using UnityEngine;
using UnityEngine.UI;
using ADV.View;
using System.Collections;
using ADV.Anim;

namespace ADV.Stage
{
	[System.Serializable]
	public class ScreenStageController : StageController
	{
		/// <summary>
		/// The two texture controllers take turns: SetupStartTransition picks whichever is not
		/// current as next, and FinishTransition promotes it to current.
		/// </summary>
		[SerializeField] TextureStageController _stage0Controller;
		[SerializeField] TextureStageController _stage1Controller;
		[SerializeField] TextWindow _textWindow;

		/// <summary>
		/// _nextStgCtrl is assigned during transition setup and cleared by FinishTransition.
		/// </summary>
		TextureStageController _crntStgCtrl;
		TextureStageController _nextStgCtrl;

		/// <summary>
		/// Parent of the text window, found in Init; DidSetStage moves a directly held stage under
		/// it so it layers against the text window.
		/// </summary>
		RectTransform _layers;

		/// <summary>
		/// Raised at the end of FinishTransition with the type of the stage that was replaced, or
		/// Nil when there was none.
		/// </summary>
		public delegate void TransitionFinishedHander(ScreenStageController stageCtrl, Stage.StageType prevStageType);
		public TransitionFinishedHander transitionFinished;

		#region 退避用ステージ
		/// <summary>
		/// Scene stage set aside by FinishTransition when a scene gives way to an external stage;
		/// it lives on until RemoveEvacuateStage hands it out or DeleteEvacuateStage destroys it.
		/// </summary>
		Stage _evacuateStage;
		public Stage evacuateStage
		{
			get { return _evacuateStage; }
		}
		#endregion

		#region テキストウィンドウ
		public TextWindow textWindow
		{
			get { return _textWindow; }
		}
		#endregion

		#region ポップオーバー用トランスフォーム
		public Transform popoverTransform
		{
			get { return canvas.transform; }
		}
		#endregion

		#region ステージコントローラ
		public StageController currentStageController
		{
			get { return _crntStgCtrl; }
		}

		public StageController nextStageController
		{
			get { return _nextStgCtrl; }
		}
		#endregion

		#region ステージの表示順序
		enum StageDisplayOrder
		{
			PrevNextText,
			NextPrevText,
			PrevTextNext,
			NextTextPrev,
			TextPrevNext,
			TextNextPrev,
		}
		/// <summary>
		/// Arranges the outgoing image, the incoming image and the text window at sibling indexes 0
		/// to 2; in Unity UI later siblings draw over earlier ones, so the enum names read from
		/// bottom to top.
		/// </summary>
		void SetDisplayOrder(StageDisplayOrder order)
		{
			Transform prevTrs = _crntStgCtrl.image.transform;
			Transform nextTrs = _nextStgCtrl.image.transform;
			Transform textTrs = _textWindow.transform;

			Transform first;
			Transform second;
			Transform third;
			switch (order)
			{
			case StageDisplayOrder.PrevNextText:
				first = prevTrs;
				second = nextTrs;
				third = textTrs;
				break;

			case StageDisplayOrder.NextPrevText:
				first = nextTrs;
				second = prevTrs;
				third = textTrs;
				break;

			case StageDisplayOrder.PrevTextNext:
				first = prevTrs;
				second = textTrs;
				third = nextTrs;
				break;

			case StageDisplayOrder.NextTextPrev:
				first = nextTrs;
				second = textTrs;
				third = prevTrs;
				break;

			case StageDisplayOrder.TextPrevNext:
				first = textTrs;
				second = prevTrs;
				third = nextTrs;
				break;

			case StageDisplayOrder.TextNextPrev:
				first = textTrs;
				second = nextTrs;
				third = prevTrs;
				break;

			default:
				return;
			}

			#region テキストウィンドウを先頭とした三つ巴時パターンを回避
			// The text window is first moved one slot later, wrapping past index 2 back to 0; for
			// example, index 2 becomes 0 and index 0 becomes 1.
			var siblingIndex = textTrs.GetSiblingIndex() + 1;
			if(siblingIndex > 2)
			{
				siblingIndex = 0;
			}
			textTrs.SetSiblingIndex(siblingIndex);
			#endregion

			#region 表示順序変更
			first.SetSiblingIndex(1);
			second.SetSiblingIndex(2);
			third.SetSiblingIndex(0);

			// Whatever the earlier order, these three calls leave first at 0, second at 1 and
			// third at 2. Each later call moves its transform down from an index no lower than its
			// target, so the slots already placed stay put.
			first.SetSiblingIndex(0);
			second.SetSiblingIndex(1);
			third.SetSiblingIndex(2);
			#endregion
		}
		#endregion

		#region 次ステージ取得状況
		public bool isNextStagePreparing
		{
			// True while a next texture controller is assigned, which is during a transition; it
			// does not reflect whether _nextStage is being built.
			get { return _nextStgCtrl != null; }
		}

		/// <summary>
		/// Scene stage built by InitNextStage and not yet claimed through GetRemoveNextStage.
		/// </summary>
		SceneStage _nextStage;

		public Stage currentStage
		{
			get
			{
				// Prefers the stage under construction, then a stage held directly (an external
				// stage after a transition), then the stage on the current texture.
				if(_nextStage != null) { return _nextStage; }

				var stg = stage;
				if(stg != null) { return stg; }

				return _crntStgCtrl.stage;
			}
		}
		#endregion

		#region セッター強化
		/// <summary>
		/// Runs after the base SetStage stores the stage. It reparents the stage under the layer
		/// parent and applies position and scale. A scene stage is then put at the text window's
		/// current index, which pushes the text window one slot above it.
		/// </summary>
		protected override void DidSetStage()
		{
			var stageTrs = stage.transform;
			stageTrs.SetParent(_layers, worldPositionStays: false);
			SetStagePosition();

			if(stage.stageType == Stage.StageType.Scene)
			{
				stageTrs.SetSiblingIndex(textWindow.transform.GetSiblingIndex());
			}
		}
		#endregion

		#region ステージの位置
		public void SetStagePosition()
		{
			var stg = stage;
			if(stg == null)
			{
				return;
			}

			var stageTrs = stg.transform;

			// Every directly held stage is placed at (0, -360) in the layer parent; scene stages
			// receive this through their own SetStagePosition.
			var position = new Vector2(0, -360f);
			var sceneStg = stg as SceneStage;
			if(sceneStg != null)
			{
				sceneStg.SetStagePosition(position);
			}
			else
			{
				stageTrs.localPosition = position;
			}

			// X and Y both take stageScale and Z is kept; for example, stageScale 0.5 on a (1,1,1)
			// scale gives (0.5, 0.5, 1).
			var scale = stageTrs.localScale;
			scale.y = scale.x = stg.stageScale;
			stageTrs.localScale = scale;
		}
		#endregion

		#region シーンステージの作成
		public bool InitNextStage(ADV.Resource.SceneResources currentSceneResources)
		{
			// Only one pending next stage is allowed at a time; a second call logs and returns
			// false without building anything.
			if(_nextStage != null)
			{
				Debug.LogError("次ステージを多重に作成しようとした");
				return false;
			}

			_nextStage = SceneStage.Create(currentSceneResources);

			return true;
		}
		#endregion

		#region 次ステージの引き取り
		/// <summary>
		/// Hands the pending scene stage to the caller and clears it, so currentStage falls back to
		/// the shown stages; returns null if nothing was pending.
		/// </summary>
		public SceneStage GetRemoveNextStage()
		{
			var stg = _nextStage;
			_nextStage = null;
			return stg;
		}
		#endregion

		#region トランジション
		StageTransition _transition;
		StageTransitionDef _transitionDef;

		/// <summary>
		/// Also covers the wait before setup when a definition is given, since StartTransition
		/// stores it before the next stage may be ready.
		/// </summary>
		public bool isTransitioning
		{
			get { return _transition != null || _transitionDef != null; }
		}

		public void StartTransition(Stage nextStage, StageTransitionDef transitionDef, float time)
		{
			// Calls made during a transition, or made with no stage, are ignored without a
			// message.
			if(isTransitioning) { return; }
			if(nextStage == null) { return; }

			_transitionDef = transitionDef;

			if(nextStage.isReadyToPlay)
			{
				SetupStartTransition(nextStage, time);
			}
			else
			{
				// Polls once per frame until the stage reports ready, then continues exactly as in
				// the ready case.
				StartCoroutine(WaitTransition(nextStage, time));
			}
		}

		IEnumerator WaitTransition(Stage nextStage, float time)
		{
			while(!nextStage.isReadyToPlay)
			{
				yield return null;
			}

			SetupStartTransition(nextStage, time);
		}

		void SetupStartTransition(Stage nextStage, float time)
		{
			// A stage held directly by this controller is detached and moved onto the current
			// texture so it can be faded like a scene; otherwise the outgoing stage is whatever
			// the current texture already shows.
			var prevStage = RemoveStage();

			if(prevStage != null)
			{
				_crntStgCtrl.isHidden = false;
				_crntStgCtrl.SetStage(prevStage);
			}
			else
			{
				prevStage = _crntStgCtrl.stage;
			}

			var prevStageType = (prevStage != null) ? prevStage.stageType : Stage.StageType.Nil;

			var nextIsScene = nextStage.stageType == Stage.StageType.Scene;

			#region 遷移定義から切り替え方向と表表示順序を取得
			var changableStyle = (_transitionDef != null) ? _transitionDef.changableStyle : StageTransitionDef.ChangableStyle.Same;

			// If stage0 is current, stage1 becomes next, and the other way round.
			_nextStgCtrl = (_crntStgCtrl == _stage0Controller) ? _stage1Controller : _stage0Controller;
			StageDisplayOrder displayOrder;
			bool exchangeFadeMaterial = false;
			// Playable stages always hide the text window, whatever their extension says.
			bool textWindowHidden = nextStage.textWindowHidden || nextStage.isPlayable;
			// Picks the stacking order from the previous type, whether the next stage is a scene,
			// and the style. exchangeFadeMaterial is set in exactly the cases where the outgoing
			// image ends above the incoming one. A style not allowed for the pair is logged and
			// dropped, which makes the change an instant switch. A style not listed drops the
			// definition and returns before the next stage is placed.
			switch(prevStageType)
			{
			case Stage.StageType.Nil:
				{
					if(changableStyle == StageTransitionDef.ChangableStyle.DisappearOnly)
					{
						Debug.LogErrorFormat("トランジション {0} は ステージなしからの遷移では使えない", _transitionDef.name);
						_transitionDef = null;
					}

					displayOrder = nextIsScene ?
						StageDisplayOrder.PrevNextText :
						StageDisplayOrder.PrevTextNext;
				}
				break;

			case Stage.StageType.Scene:
				{
					if(nextIsScene)
					{
						switch(changableStyle)
						{
						case StageTransitionDef.ChangableStyle.AppearOnly:
						case StageTransitionDef.ChangableStyle.Same:
							displayOrder = textWindowHidden ? StageDisplayOrder.PrevTextNext : StageDisplayOrder.PrevNextText;
							break;

						case StageTransitionDef.ChangableStyle.DisappearOnly:
							displayOrder = StageDisplayOrder.NextPrevText;
							exchangeFadeMaterial = true;
							break;

						default:
							_transitionDef = null;
							return;
						}
					}
					else
					{
						if(changableStyle == StageTransitionDef.ChangableStyle.DisappearOnly)
						{
							Debug.LogErrorFormat("トランジション {0} は シーン → 外部 の遷移には使えない", _transitionDef.name);
							_transitionDef = null;
						}

						displayOrder = StageDisplayOrder.PrevTextNext;
					}
				}
				break;

			case Stage.StageType.External:
				{
					if(nextIsScene)
					{
						if(changableStyle == StageTransitionDef.ChangableStyle.AppearOnly)
						{
							Debug.LogErrorFormat("トランジション {0} は 外部 → シーン の遷移には使えない", _transitionDef.name);
							_transitionDef = null;
						}

						displayOrder = StageDisplayOrder.NextTextPrev;
						// Here the text window sits between the two images, so its final state is
						// applied before the fade rather than after it.
						textWindow.isHidden = textWindowHidden;
						exchangeFadeMaterial = true;
					}
					else
					{
						switch(changableStyle)
						{
						case StageTransitionDef.ChangableStyle.AppearOnly:
						case StageTransitionDef.ChangableStyle.Same:
							displayOrder = StageDisplayOrder.TextPrevNext;
							break;

						case StageTransitionDef.ChangableStyle.DisappearOnly:
							displayOrder = StageDisplayOrder.TextNextPrev;
							exchangeFadeMaterial = true;
							break;

						default:
							_transitionDef = null;
							return;
						}
					}
				}
				break;

			default:
				_transitionDef = null;
				return;
			}

			SetDisplayOrder(displayOrder);
			#endregion

			_nextStgCtrl.isHidden = false;
			_nextStgCtrl.SetStage(nextStage);
			// A scale_out leaves its image at scale 0; the next stage on that image starts whole.
			_nextStgCtrl.image.transform.localScale = new Vector3(1f, 1f, 1f);

			#region 遷移作成
			StageTransition transition = null;

			if(_transitionDef != null)
			{
				// A null result from Create also falls back to the instant switch below.
				transition = StageTransition.Create(_transitionDef, exchangeFadeMaterial);

				if(transition == null)
				{
					_transitionDef = null;
				}
			}

			// Instant path: there is no animation, the text window takes its final state, and
			// FinishTransition runs within this call.
			if(_transitionDef == null)
			{
				textWindow.isHidden = textWindowHidden;

				FinishTransition();
				return;
			}

			_transition = transition;

			// A negative time selects the definition's default duration.
			if(time < 0)
			{
				time = _transitionDef.defaultTime;
			}
			// From here on, isTransitioning rests on _transition alone.
			_transitionDef = null;

			var prevImage = _crntStgCtrl.image;
			var nextImage = _nextStgCtrl.image;
			// Both images start fully opaque with default materials before the transition's
			// StartTransition receives this controller.
			prevImage.color = nextImage.color = Color.white;
			{
				nextImage.material = prevImage.material = null;

				_transition.StartTransition(this);

				StartCoroutine(DoTransition(nextStage, time, textWindowHidden));
			}
			#endregion
		}

		IEnumerator DoTransition(Stage nextStage, float totalTime, bool textWindowHidden)
		{
			#region トランジションを進行
			if(!Adventure.adventure.isSkipNeeded)
			{
				// Progress is elapsed time over total time, starting at one frame's delta. For
				// example, a 1 s total at 0.25 s frames reflects 0.25, 0.5 and 0.75, then the loop
				// ends and FinishTransition applies the end state. A skip request, or a total not
				// above the first delta, goes straight to the end.
				for(var time = Time.deltaTime; time < totalTime; time += Time.deltaTime)
				{
					_transition.ReflectTransition(time / totalTime);
					yield return null;
				}
			}
			#endregion

			_transition.FinishTransition();
			_textWindow.isHidden = textWindowHidden;

			FinishTransition();
		}

		void FinishTransition()
		{
			Resources.UnloadUnusedAssets();

			var prevStage = _crntStgCtrl.stage;
			var nextStage = _nextStgCtrl.stage;

			var prevStageType = (prevStage != null) ? prevStage.stageType : Stage.StageType.Nil;
			// Leaving a scene for an external stage keeps the scene alive as the evacuated stage,
			// destroying any older evacuated one first; every other change destroys the outgoing
			// stage.
			if(prevStage != null && prevStage.stageType == Stage.StageType.Scene && nextStage.stageType == Stage.StageType.External)
			{
				DeleteEvacuateStage();

				_evacuateStage = _crntStgCtrl.RemoveStage();
			}
			else
			{
				_crntStgCtrl.DeleteStage();
			}

			var prevTextureStgCtrl = _crntStgCtrl;
			var nextTextureStgCtrl = _nextStgCtrl;

			var prevImage = prevTextureStgCtrl.image;
			var nextImage = nextTextureStgCtrl.image;

			#region 順序と（場合によっては）深度の移し替え
			prevTextureStgCtrl.isHidden = true;
			// A scene stays rendered through the incoming texture, now moved to the bottom slot.
			// An external stage is taken off its texture and held directly, so DidSetStage
			// reparents it under the layers.
			if(nextStage.stageType == Stage.StageType.Scene)
			{
				nextImage.material = prevImage.material = null;

				// 表用テクスチャから第一テクスチャに
				nextImage.color = Color.white;
				nextImage.transform.SetSiblingIndex(0);
			}
			else
			{
				nextImage.color = prevImage.color = Color.clear;
				nextImage.material = prevImage.material = null;

				// 深度を変えて背景をテクスチャから外部ステージに差し替え
				nextTextureStgCtrl.RemoveStage();
				nextTextureStgCtrl.isHidden = true;
				SetStage(nextStage);
			}
			#endregion

			#region 状態をクリア
			_transition = null;
			// Roles swap: the incoming texture controller becomes current and no next controller
			// remains, which also ends isTransitioning.
			_crntStgCtrl = _nextStgCtrl;
			_nextStgCtrl = null;
			#endregion

			#region シナリオ再生機構を再開
			Adventure.adventure.isScenarioPaused = false;
			#endregion

			#region コンテンツ再生
			nextStage.PlayContent();
			#endregion

			#region 処理完了を通達
			if(transitionFinished != null)
			{
				transitionFinished(this, prevStageType);
			}
			#endregion

			#region スキップ実行可能のため
			// Content still playing after PlayContent is watched by WaitMovie, so the adventure is
			// told when it ends.
			if(nextStage.isPlaying)
			{
				StartCoroutine(WaitMovie());
			}
			#endregion
		}

		IEnumerator WaitMovie()
		{
			// The stage is read once at the start. A click stops it only when its background
			// counts as seen, and AnimationFinished is reported whether the content ended or was
			// stopped.
			var stage = currentStage;

			var cancellable = stage.isBackgroundSeen;
			while(stage.isPlaying)
			{
				if(cancellable && Input.GetMouseButtonDown(0))
				{
					stage.StopContent();
					break;
				}

				yield return null;
			}

			Adventure.adventure.AnimationFinished();
		}
		#endregion

		#region 外部演出の開放
		/// <summary>
		/// Gives the evacuated stage to the caller, who then owns it; the field is cleared so
		/// DeleteEvacuateStage no longer touches it.
		/// </summary>
		public Stage RemoveEvacuateStage()
		{
			var evaStage = _evacuateStage;
			_evacuateStage = null;
			return evaStage;
		}

		public void DeleteEvacuateStage()
		{
			if(_evacuateStage != null)
			{
				Object.Destroy(_evacuateStage.gameObject);
			}
		}
		#endregion

		#region 参照
		/// <summary>
		/// These forwarders act only when currentStage is a scene stage; otherwise they do nothing,
		/// or return null in the case of SetCharacterPattern.
		/// </summary>
		public void SetBackground(ADV.Resource.BGResourceInfo rsrcInfo, bool seen)
		{
			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				((SceneStage)stg).SetBackground(rsrcInfo, seen);
			}
		}

		public void SetCharacter(string targetLabel, string chrLabel)
		{
			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				((SceneStage)stg).SetCharacter( targetLabel, chrLabel);
			}
		}

		public void DeleteCharacter(string targetLabel)
		{
			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				((SceneStage)stg).DeleteCharacter(targetLabel);
			}
		}

		public string SetCharacterPattern(string targetKey, string patKey, string rsrcKey, AnimationParams prms)
		{
			// While a next texture controller is assigned, the pattern is applied without its
			// animation parameters.
			if(isNextStagePreparing)
			{
				prms = null;
			}

			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				return ((SceneStage)stg).SetCharacterPattern(targetKey, patKey, rsrcKey, prms);
			}

			return null;
		}

		public void SetCharacterPosition(string targetKey, string posKey)
		{
			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				((SceneStage)stg).SetCharacterPosition(targetKey, posKey);
			}
		}
		#endregion

		#region アニメーション
		public void AddCharacterAnimation
		(
			string targetKey,
			AnimaterManager manager,
			AnimationParams prms,
			bool finished
		)
		{
			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				((SceneStage)stg).AddCharacterAnimation( targetKey, manager, prms, finished);
			}
		}
		public void RemoveCharacterAnimation(string targetKey, string dataKey)
		{
			var stg = currentStage;
			if(stg != null && stg.stageType == Stage.StageType.Scene)
			{
				((SceneStage)stg).RemoveCharacterAnimation(targetKey, dataKey);
			}
		}

		public bool isAnimating
		{
			get { return currentStage.isAnimating; }
		}

		public Animater GetStageAnimaterWithId(string id)
		{
			return currentStage.GetStageAnimaterWithId(id);
		}

		public void StartStageAnimation
		(
			AnimaterManager manager,
			AnimationParams prms,
			bool finished
		)
		{
			if(manager == null) { return; }

			currentStage.StartStageAnimation(manager, prms, finished);
		}

		public void StopStageAnimation
		(
			string id
		)
		{
			currentStage.StopStageAnimation(id);
		}
		#endregion


		#region 初期化
		/// <summary>
		/// Finds the layer parent, hides both textures and makes stage0 current; transitions and
		/// DidSetStage depend on these values.
		/// </summary>
		public void Init()
		{
			_layers = _textWindow.transform.parent as RectTransform;

			_stage0Controller.isHidden = true;
			_stage1Controller.isHidden = true;

			_crntStgCtrl = _stage0Controller;

			_textWindow.Init();
		}
		#endregion
	}
}
