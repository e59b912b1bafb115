/*
 * Runs the Animaters of one target on a coroutine hosted by Adventure.adventure. StartAnimation
 * replaces any running animater with the same id and lets the subclass call the matching Setup
 * overload. It then either finishes the animater at once or adds it to the list, starting the
 * coroutine if none runs. Each unpaused frame the coroutine calls InitDoAnimation, ticks every
 * animater in order and removes the ones that end, reporting each through AnimationFinished, and
 * it stops when the list is empty. Stopping by category uses a bit mask for characters and
 * equality for stages.
 */
using System.Collections.Generic;
using VELVEREN.System.Collections.Generic;
using UnityEngine;


namespace ADV.Anim
{
	/// <summary>アニメ制御の基底クラス。</summary>
	/// ステージとキャラクタ両用の制御クラス。
	public abstract class AnimaterController : System.Object
	{
		/// <summary>
		/// Null both before the first start and after the loop drains the list, and isAnimating
		/// relies on that.
		/// </summary>
		private Coroutine		_animCoroutine;		/// アニメ用コルーチン。nullならコルーチン終了。
		/// <summary>
		/// Created lazily in StartAnimation. Entries are kept oldest first.
		/// </summary>
		private List<Animater>	_animaters;			/// アニメータ群。


		/// <summary>専用のアニメ初期設定を行う。</summary>
		protected abstract bool	Setup(Animater animater, AnimationParams prms);

		/// <summary>アニメーション終了時に呼ばれる処理。シナリオシーケンス側の処理が主。</summary>
		protected abstract void	AnimationFinished(Animater animater);


		/// <summary>アニメーション中か？</summary>
		public bool				isAnimating
		{
			get
			{
				if(_animCoroutine == null)
					return false;
				// Only animaters that ask to be waited on count, so a running coroutine that holds
				// only non-waiting ones reports false.
				foreach(var animater in _animaters)
				{
					if(animater.isForWaiting)
						return true;
				}

				return false;
			}
		}

		/// <summary>アニメ継続のコルーチンを終了する。</summary>
		public void StopCoroutine()
		{
			if(_animCoroutine != null)
			{
				Adventure.adventure.StopCoroutine(_animCoroutine);
				_animCoroutine = null;
			}
		}


		/// <summary>アニメータの数。</summary>
		protected int	animaterCount { get { return _animaters.GetCount(); }}

		/// <summary>指定位置の<see cref="Animater"/>を取得する。</summary>
		protected Animater AnimaterAt(int index)
		{
			return _animaters.GetAt(index);
		}

		/// <summary>指定の識別子のアニメータを取得する。見つからないと<c>null</c>。</summary>
		public Animater GetAnimaterWithId(string id)
		{
			if(id == null || _animaters.GetCount() == 0)
				return null;

			foreach(var anim in _animaters)
			{
				if(anim.id == id)
					return anim;
			}

			return null;
		}

		/// <summary>アニメを開始する。</summary>
		public void StartAnimation(Animater animater, AnimationParams prms, bool finished)
		{
			if(animater == null)
				return;
			var id = animater.id;

			// 同じ識別子のアニメを終了させておく
			if(GetAnimaterWithId(id) != null)
				StopAnimation(id);

			// パラメータ設定、必要な初期設定を行う
			if(!Setup(animater, prms))
				return;

			// 実行バッファがnullならnew
			if(_animaters == null)
				_animaters = new List<Animater>(4);

			// 設定が済んだのでアニメ開始
			animater.StartAnimation();

			// 即座に終了でなければバッファに登録
			if(finished)
			{
				// A finished start still runs Setup and StartAnimation, then applies the final
				// state with stopped set to true, and the animater never enters the list.
				animater.FinishAnimation(true);
				return;
			}
			_animaters.Add(animater);

			// コルーチンがnullならコルーチン起動
			if(_animCoroutine == null)
			{
				// StartCoroutine runs DoAnimation up to its first yield right away, so every
				// animater may already be done by the time it returns. The handle is kept only if
				// the list still holds work.
				var coroutine = Adventure.adventure.StartCoroutine(DoAnimation());
				// 起動中に終了済みなら保持しない
				if(_animCoroutine == null && _animaters.Count > 0)
					_animCoroutine = coroutine;
			}
		}


		/// <summary>アニメ継続のコルーチン処理。</summary>
		private System.Collections.IEnumerator DoAnimation()
		{
			for(;;)
			{
				// ポーズ中はコルーチンを停止する
				if(Adventure.adventure.isScenarioPaused)
				{
					// Paused frames skip ticking, so their deltaTime is never added to any
					// animater's elapsed time.
					yield return null;
					continue;
				}

				// アニメ継続のための前処理
				InitDoAnimation();

				// アニメを処理する
				for(int i = 0;i < _animaters.Count;i++)
				{
					var	prms = _animaters[i];
					if(!prms.TickAnimation())
					{
						// アニメ終了処理
						prms.FinishAnimation(false);
						_animaters.RemoveAt(i);
						// Steps back after RemoveAt, so the element that slid into index i is not
						// skipped.
						i--;

						// Reported after removal, so the callback already sees the reduced list.
						AnimationFinished(prms);
					}
				}

				// アニメが終了したら終端
				if(_animaters.Count == 0)
					break;

				// 次の実行へ
				yield return null;
			}

			// Cleared here so that the next StartAnimation launches a fresh coroutine.
			_animCoroutine = null;
		}

		/// <summary><see cref="DoAnimation"/>処理毎回で呼ばれ、継続前に初期化を行う。</summary>
		protected virtual void	InitDoAnimation()
		{ }

		/// <summary>指定位置のアニメを停止する。</summary>
		protected void	StopAnimationAt(int index)
		{
			var	m = _animaters[index];
			// Finished with stopped set to true, unlike the natural end in DoAnimation, which
			// passes false.
			m.FinishAnimation(true);
			_animaters.RemoveAt(index);

			AnimationFinished(m);
		}

		/// <summary>指定識別子のアニメを停止する。</summary>
		/// <param name="id">識別子。</param>
		public void StopAnimation(string id)
		{
			if(id == null)
				return;
			// Walks backward so that removals do not shift entries still to be visited, and every
			// match with the id is stopped.
			for(int i = _animaters.GetCount() - 1;i >= 0;i--)
			{
				if(_animaters[i].id != id)
					continue;
				StopAnimationAt(i);
			}
		}

		/// <summary>アニメ再生を全て終了させる。</summary>
		public void StopAllAnimations()
		{
			// The coroutine is stopped first, so it cannot tick animaters while they are being
			// finished newest first.
			StopCoroutine();
			for(var count = _animaters.GetCount() - 1;count >= 0;count--)	// forは新しいやつから。
				StopAnimationAt(count);
		}
	}


	/// <summary>キャラクタ用アニメータ制御クラス。</summary>
	public class CharacterAnimaterController : AnimaterController
	{
		private ADV.Chr.Character	_chr;	/// 制御対象のキャラクタ。


		/// <summary>デフォルトコンストラクタ。</summary>
		protected CharacterAnimaterController(ADV.Chr.Character chr)
		{
			_chr = chr;
		}


		/// <summary><see cref="AnimaterController.Setup"/>を実装する。</summary>
		protected override bool Setup(Animater animater, AnimationParams prms)
		{
			return animater.Setup(_chr, prms);
		}

		/// <summary><see cref="AnimaterController.InitDoAnimation"/>を実装する。</summary>
		protected override void InitDoAnimation()
		{
			// Each frame starts from a zero instant offset. Every offset animater then adds its
			// share afresh, so the shares do not compound across frames.
			_chr.instantOffset = Vector3.zero;
		}

		/// <summary><see cref="AnimaterController.AnimationFinished"/>を実装する。</summary>
		protected override void	AnimationFinished(Animater animater)
		{
			Adventure.adventure.AnimationFinished();
		}


		/// <summary>指定のカテゴリのアニメを停止する。</summary>
		public void StopAnimations(ADV.Chr.CharacterAnimater.Category categories)
		{
			for(var i = animaterCount - 1;i >= 0;i--)	// forは新しいやつから。
			{
				var	animater = AnimaterAt(i);
				// Category is a bit mask, so any shared bit selects the animater for stopping.
				if((animater.characterAnimater.category & categories) == 0)
					continue;
				StopAnimationAt(i);
			}
		}


		/// <summary>インスタンスを生成する。</summary>
		public static CharacterAnimaterController	Create(ADV.Chr.Character chr)
		{
			// Only logs; the controller is still created with the null character.
			if(chr == null)
				Debug.LogError("chrがnull");

			return new CharacterAnimaterController(chr);
		}
	}


	/// <summary>ステージ用アニメータ制御クラス。</summary>
	public class StageAnimaterController : AnimaterController
	{
		private ADV.Stage.SceneStage	_stage;	/// 制御対象のステージ。


		/// <summary>デフォルトコンストラクタ。</summary>
		protected StageAnimaterController(ADV.Stage.SceneStage stage)
		{
			_stage = stage;
		}


		/// <summary><see cref="AnimaterController.Setup"/>を実装する。</summary>
		protected override bool Setup(Animater animater, AnimationParams prms)
		{
			return animater.Setup(_stage, prms);
		}


		/// <summary>指定のカテゴリのアニメを停止する。</summary>
		public void StopAnimations(ADV.Stage.StageAnimater.Category category)
		{
			for(var i = animaterCount - 1;i >= 0;i--)	// forは新しいやつから。
			{
				var	animater = AnimaterAt(i);
				// Stage categories are matched by equality, not as combined flags.
				if(animater.stageAnimater.category != category)
					continue;
				StopAnimationAt(i);
			}
		}

		/// <summary><see cref="AnimaterController.AnimationFinished"/>を実装する。</summary>
		protected override void	AnimationFinished(Animater animater)
		{
			Adventure.adventure.AnimationFinished();
		}


		/// <summary>インスタンスを生成する。</summary>
		public static StageAnimaterController	Create(ADV.Stage.SceneStage stage)
		{
			if(stage == null)
				Debug.LogError("stageがnull");

			return new StageAnimaterController(stage);
		}
	}
}
