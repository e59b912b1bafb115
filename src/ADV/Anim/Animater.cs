/*
 * Base for time-driven animations on a character or a stage. A controller calls Setup, which
 * refuses the wrong target kind by checking characterAnimater, stores the parameters and derives
 * the total time. It then calls StartAnimation, then TickAnimation once per frame until it returns
 * false, then FinishAnimation. Each tick turns accumulated frame time into a progress value,
 * either cycling over animationParams.time or running once over the total time, and hands it to
 * the subclass through ReflectAnimation. A negative value from the time helpers is the shared end
 * signal, and ZoomAnimaterTool parses the x, y and scale entries a zoom needs.
 */
using System.Globalization;
using VELVEREN.Anim;
using UnityEngine;


namespace ADV.Anim
{
	/// <summary>
	/// アニメーションを制御するクラス。
	/// 実際のアニメーション処理は継承クラスで行う。
	/// </summary>
	public abstract class Animater
	{
		private string			_id;			/// 識別子。
		private AnimationParams	_prms;			/// アニメーション・パラメータ。
		/// <summary>
		/// Grows by Time.deltaTime only inside the time helpers, and StartAnimation resets it to
		/// zero.
		/// </summary>
		private float			_time;			/// 経過時間[秒]。
		/// <summary>
		/// Set during Setup. Zero means endless in loop mode, but in flat mode it ends the
		/// animation at the first tick.
		/// </summary>
		private float			_totalTime;		/// 総時間[秒]。


		/// <summary>デフォルトコンストラクタ。</summary>
		public Animater(string id)
		{
			_id = id;
		}


		/// <summary>キャラクタ用アニメータを取得する。</summary>
		public abstract ADV.Chr.CharacterAnimater characterAnimater { get; }

		/// <summary>ステージ用アニメータを取得する。</summary>
		public abstract ADV.Stage.StageAnimater stageAnimater { get; }


		/// <summary>アニメータの識別子を取得する。</summary>
		public string id { get { return _id; }}

		/// <summary>アニメーション・パラメータを取得する。</summary>
		public ADV.Anim.AnimationParams	animationParams { get { return _prms; }}

		/// <summary>アニメーション総時間[秒]を取得する。</summary>
		public float totalTime { get { return _totalTime; }}

		/// <summary>経過時間[秒]を取得する。</summary>
		public float time { get { return _time; }}

		/// <summary>
		/// このアニメーションの終了を待つべきか？
		/// falseにしていると、アニメーションの終了を待たずにシナリオが進行する。
		/// デフォルトはAnimationParamsに従うが、継承先でオーバライドすると固定にもできる。
		/// </summary>
		public virtual bool isForWaiting
		{
			get
			{
				return _prms.isForWaiting;
			}
		}


		/// <summary>アニメーションを通常ループとするならtrue。</summary>
		protected virtual bool isLoopProgress { get { return true; }}


		/// <summary>アニメ開始を行う。</summary>
		public virtual void StartAnimation()
		{
			_time = 0;
		}

		/// <summary>
		/// アニメ継続を行う。
		/// 戻り値はアニメがまだ継続するならtrue。
		/// </summary>
		public virtual bool TickAnimation()
		{
			// 経過時間に応じた進行度を算出する
			float	progress;

			// Loop mode repeats a cycle of animationParams.time seconds, while flat mode maps the
			// whole total time onto 0 to 1 once.
			if(isLoopProgress)
				progress = CalclateLoopProgress();
			else
				progress = CalclateFlatProgress();

			// アニメ進行に伴うパラメータ設定またはアニメ完了を判定する。
			bool	r = progress >= 0;
			// A negative progress means the time ran out or a skip is needed, so ReflectAnimation
			// is skipped and the false result makes the controller finish this animater.
			if(r)
				ReflectAnimation(progress);	// アニメ継続
			return r;
		}

		/// <summary>
		/// 経過時間[秒]を算出する。
		/// 負値は終了を示す。
		/// </summary>
		protected float	CalclateTime()
		{
			if(!isLoopProgress)
				return CalclateFlatTime();

			return CalclateLoopTime();
		}

		/// <summary>経過時間を算出する。</summary>
		protected float	CalclateLoopTime()
		{
			// A pending skip ends the animation on the next tick, whatever time remains.
			if(Adventure.adventure.isSkipNeeded)
				return -1;

			_time += UnityEngine.Time.deltaTime;
			// Without the zero check, an endless loop would end at its first tick.
			if(_totalTime != 0 && _time >= _totalTime)
				return -1;

			return _time;
		}

		/// <summary>ループ進行度を算出する。</summary>
		protected float	CalclateLoopProgress()
		{
			float	time = CalclateLoopTime();
			if(time < 0)
				return time;

			float	cycle = animationParams.time;
			// Example: a cycle of 0.5 and a time of 1.3 give Repeat 0.3, so progress 0.6.
			return Mathf.Repeat(time, cycle) / cycle;
		}

		/// <summary>経過時間を算出する。</summary>
		protected float	CalclateFlatTime()
		{
			// Flat mode cannot run without a length, so a total time of zero ends at the first
			// tick and leaves the end state to the finish step.
			if(_totalTime <= 0 || Adventure.adventure.isSkipNeeded)
				return -1;

			_time += UnityEngine.Time.deltaTime;
			if(_totalTime > 0 && _time >= _totalTime)
				return -1;

			return _time;
		}

		/// <summary>フラット進行度を算出する。</summary>
		protected float	CalclateFlatProgress()
		{
			float	time = CalclateFlatTime();
			if(time < 0)
				return time;

			// Example: a total of 2 seconds and a time of 0.5 give 0.25. Progress stays below 1
			// here because reaching the total returns -1 first.
			return time / _totalTime;
		}

		/// <summary>アニメ進行に伴うパラメータ設定を行う。</summary>
		protected virtual void	ReflectAnimation(float progress)
		{
		}

		/// <summary>アニメ終了時に継ぎにプロパティ値を設定して終了を完了する。</summary>
		public virtual void FinishAnimation(bool stopped)
		{
			_prms = null;
		}


		/// <summary>共通の設定を行う。</summary>
		private bool SetupCommon(AnimationParams prms)
		{
			if(prms == null)
			{
				Debug.LogError("prmsがnull");
				return false;
			}

			_prms = prms;
			// _prms must be stored before CalclateTotalTime runs, since the base version and its
			// overrides read the parameters.
			_totalTime = CalclateTotalTime();

			return true;
		}

		/// <summary>総時間[秒]を算出する。</summary>
		protected virtual float	CalclateTotalTime()
		{
			// Example: a count of 24 and a time of 0.5 give 12 seconds. A count of zero or less
			// gives 0, which is treated as endless.
			float	time = _prms.count;
			if(time > 0)
				time *= _prms.time;
			else
				time = 0;	// 無限
	
			return time;
		}

		/// <summary>ステージ用の初期設定を行う。</summary>
		public virtual bool Setup(ADV.Stage.SceneStage stage, AnimationParams prms)
		{
			// A non-null characterAnimater marks a character animater, which this stage overload
			// refuses.
			if(characterAnimater != null)
			{
				Debug.LogError("キャラクタ用アニメータの設定をステージ用のSetup()で行おうとした");
				return false;
			}

			return SetupCommon(prms);
		}

		/// <summary>キャラ用の初期設定を行う。</summary>
		public virtual bool Setup(ADV.Chr.Character chr, AnimationParams prms)
		{
			// The reverse check: a null characterAnimater marks a stage animater, which this
			// character overload refuses.
			if(characterAnimater == null)
			{
				Debug.LogError("ステージ用アニメータの設定をキャラクタ用のSetup()で行おうとした");
				return false;
			}

			return SetupCommon(prms);
		}
	}


	/// <summary>
	/// ズーム・アニメータの道具。
	/// </summary>
	public class ZoomAnimaterTool
	{
		/// <summary>指定のアニメーション・パラメータから拡張パラメータを抽出設定する。</summary>
		public static bool GetExtendParams(AnimationParams prms, out ExtendParams extPrms)
		{
			// Assigned first, so the out value is all zeros on every failure path.
			extPrms = new ExtendParams();

			var	x = prms.ExtractParamFor("x");
			var	y = prms.ExtractParamFor("y");
			var	scale = prms.ExtractParamFor("scale");
			if(x == null || y == null || scale == null)
			{
				Debug.LogError("x、yまたはscaleが指定されていない");
				return false;
			}

			float	xVal = 0, yVal = 0, scaleVal = 1;
			// The invariant culture keeps the decimal point fixed regardless of the device locale.
			if(!float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out xVal) || !float.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out yVal)
				|| !float.TryParse(scale, NumberStyles.Float, CultureInfo.InvariantCulture, out scaleVal))
			{
				Debug.LogErrorFormat("x {0} 、y {1} またはscale {2} が不当", x, y, scale);
				return false;
			}

			extPrms.x = xVal;
			extPrms.y = yVal;
			extPrms.scale = scaleVal;
			return true;
		}


		/// <summary>拡張パラメータ。</summary>
		public struct ExtendParams
		{
			public float x;			/// X方向のズーム。
			public float y;			/// Y方向のズーム。
			public float scale;		/// 最終スケール値。
		}
	}


}
