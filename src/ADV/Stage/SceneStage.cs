/*
 * Shows one scene on the UI: a background image or movie, characters placed under _characterBase,
 * lazily created effect layers and stage animations. Stages come from Create, which needs a prefab
 * from the static Init and hands the scene resources to Setup. SetBackground looks textures up in
 * those resources. Characters are stored by identifier and created on demand. The movie follows
 * VideoPhase from Idle through Preparing and Ready to Play, and it renders into a RenderTexture
 * that OnDestroy frees. isAnimating is true while the movie plays, while a stage animation runs or
 * while any character is animating.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

using VELVEREN.Data;
using AW.Extension;

using ADV.Anim;
using ADV.Chr;
using ADV.Data;
using ADV.Resource;
namespace ADV.Stage
{
	[System.Serializable]
	public class SceneStage : Stage
	{
		[SerializeField]
		GameObject _background;

		[SerializeField]
		GameObject _characterBase;

		/// <summary>
		/// RawImage on _background, fetched in Setup; SetBackground and OnDestroy use it, so Setup
		/// must run first.
		/// </summary>
		RawImage _bgImage;

		// バックエフェクト親のID
		GameObject _backEffectBase;

		// フロントエフェクト親のID
		GameObject _frontEffectBase;

		/// <summary>
		/// Source of background textures looked up by label.
		/// </summary>
		SceneResources _scnRsrc;

		// シーン中に登場するキャラクタのディクショナリ id: キャラクタ Characterクラス
		Dictionary<string, Character> _chrDict;

		// 背景リソース:
		BGResourceInfo _bgRsrcInfo;

		// ステージアニメを管理するクラス。普通は要らない
		StageAnimaterController _animCtrl;

		// ムービーの再生用
		VideoPlayer _videoPlayer;

		VideoPhase _videoPhase;

		// prefab
		static UnityEngine.Object _stagePrefab;
		/// <summary>
		/// Counter that gives each created stage its own name, starting from 0.
		/// </summary>
		static int _stageCount;

		public override Stage.StageType stageType { get { return Stage.StageType.Scene; } }

		#region Effect用親取得関数
		// バックエフェクト用親
		public Transform GetBackEffectParentTransform ()
		{
			return PrepareEffectBase (ref _backEffectBase, _background).transform;
		}

		// エフェクトの親ベークオブジェクトを用意する
		private GameObject PrepareEffectBase (ref GameObject effectBase, GameObject prevObj)
		{
			if (effectBase == null) {
				effectBase = new GameObject ("EffectBase(" + prevObj.name + ")");
				var rctrns = effectBase.AddComponent<RectTransform> ();
					rctrns.anchorMax = Vector2.one;
					rctrns.offsetMin = rctrns.anchorMin = Vector2.zero;
					rctrns.offsetMax = Vector2.zero;
				rctrns.SetParent (transform, false);
				rctrns.SetSiblingIndex (prevObj.transform.GetSiblingIndex() + 1);
			}
			return effectBase;
		}

		// フロントエフェクト用親
		public Transform GetFrontEffectParentTransform ()
		{
			return PrepareEffectBase (ref _frontEffectBase, _characterBase).transform;
		}
		#endregion

		/// <summary>
		/// Must be called before Create, which returns null while no prefab is set.
		/// </summary>
		public static void Init (GameObject stagePrefab)
		{
			_stagePrefab = stagePrefab;
		}

		public void Setup (SceneResources scnRsrc)
		{
			_scnRsrc = scnRsrc;
			_bgImage = _background.GetComponent<RawImage> ();
		}


		#region MonoBehaviour
		/// <summary>
		/// Stops the stage animation coroutine and frees the movie's render texture; the RawImage
		/// is detached first so it does not point at a destroyed texture.
		/// </summary>
		void OnDestroy ()
		{
			// その他
			if (_animCtrl != null) {
				_animCtrl.StopCoroutine ();
			}
			// ムービー
			if (_videoPlayer != null) {
				RenderTexture rdrentr = _videoPlayer.targetTexture;
				if (rdrentr != null) {
					_bgImage.texture = null;
					_videoPlayer.targetTexture = null;
					Destroy (rdrentr);
				}
			}
		}
		#endregion

		#region 背景関係
		public override BGResourceInfo bgResourceInfo{
			get{ return _bgRsrcInfo;	}
		}
		public override Vector2 stagePosition{
			get{ return _stagePos;	}
		}

		public override float stageScale {
			get{
				return _stageScale;
			}
		}

		bool _backgroundSeen;
		public override bool isBackgroundSeen {
			get {
				return _backgroundSeen;
			}
		}

		/// <summary>
		/// A null info only logs and keeps the previous background. An image is looked up by its
		/// label; a movie is used only when movie display is on; any other case leaves no texture.
		/// The size follows the texture, for example 1920x1080 gives sizeDelta (1920, 1080);
		/// without a texture the background keeps its current size.
		/// </summary>
		public void SetBackground (BGResourceInfo rsrcInfo, bool seen)
		{
			if (rsrcInfo == null) {
				Debug.Log ("rsrcInfoがnull");
				return;
			}
			Texture bgTexture = null;
			Color color = rsrcInfo.color;
			_backgroundSeen = seen;
			Vector2 size;
			switch (rsrcInfo.bgType) {
			case BGResourceInfo.BGType.Image:
				{
					string imgLabel = rsrcInfo.resourceLabel;
					if (imgLabel != null) {
						bgTexture = _scnRsrc.TextureWithKey (imgLabel);
					}
				}
				break;
			case BGResourceInfo.BGType.Movie:		// 動画
				{
					Settings settings = Settings.settings;
					if (settings.gamePreferencesReflectData.isDisplayMovie) {
						bgTexture = SetupMovie (rsrcInfo.resourceLabel);
					} else {
						bgTexture = null;
					}
				}
				break;
			}

			_bgRsrcInfo = rsrcInfo;

			_bgImage.texture = bgTexture;

			// 背景のサイズをテクスチャサイズに
			if (bgTexture == null) {
				size = _background.transform.GetRectTransform().sizeDelta;	// なんもなかったら、背景オブジェクトのサイズ
			} else {
				size.x = bgTexture.width;
				size.y = bgTexture.height;
			}
			_bgImage.transform.GetRectTransform().sizeDelta = size;
			_bgImage.color = color;
		}
		#endregion

		#region 演出関係
		#region 内部のキャラやステージのアニメーション
		public override bool isAnimating {
			get {
				// Reading isPlaying can move a finished movie back to Ready.
				if (isPlaying) {
					return true;
				}
				if (_animCtrl != null && _animCtrl.isAnimating) {
					return true;
				}
				if (_chrDict != null) {
					foreach (var item in _chrDict) {
						if (item.Value.isAnimating) {
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Yields each character lazily and yields nothing before any character exists.
		/// </summary>
		public IEnumerable characterEnumerator{get{
			if (_chrDict != null) {
				foreach (var item in _chrDict) {
					yield return item.Value;
				}
			}
		}}
		#endregion

		#region キャラクタ操作関係
		// 入場、退場しているキャラを返す
		public Character GetCharacter (string identifier)
		{
			if (identifier == null || _chrDict == null) {
				return null;
			}
			Character chr;
			_chrDict.TryGetValue (identifier, out chr);
			return chr;
		}

		// 登場しているキャラを返す。まだ登場していないキャラなら生成して登場させる
		public Character PrepareCharacter (string identifier)
		{
			Character chr = GetCharacter (identifier);
			if (chr != null) {
				return chr;
			}
			if (identifier == null) {
				return null;
			}
			if (_chrDict == null) {
				_chrDict = new Dictionary<string, Character> (3);
			}
			chr = new GameObject ().AddComponent<Character> ();

			var chrTrnsfrm = chr.transform;
			chrTrnsfrm.SetParent (_characterBase.transform, false);
			chrTrnsfrm.localPosition = Vector3.zero;
			_chrDict [identifier] = chr;
			return chr;
		}

		// キャラを用意してラベルで設定する
		public Character SetCharacter (string identifier, string chrLabel)
		{
			Character chr = PrepareCharacter (identifier);
			if (chr == null) {
				return null;
			}
			chr.Setup (identifier, chrLabel);
			return chr;
		}

		// キャラを退場させる
		public void DeleteCharacter (string identifier)
		{
			Character chr = GetCharacter (identifier);
			if (chr == null) {
				return;
			}
			_chrDict.Remove (identifier);
			Destroy (chr.gameObject);
		}

		// キャラのパターンを更新するおまじない。eventCommand実行中以外は想定していない。
		public string SetCharacterPattern (string identifier, string patKey, string rsrcKey, AnimationParams prms)
		{
			Character chr = GetCharacter (identifier);
			if (chr == null) {
				return string.Format ("キャラクタ{0}が見つからない", identifier);
			}
			return  chr.SetPattern (patKey, rsrcKey, prms);
		}
		public void SetCharacterPosition (string identifier, string posLabel)
		{
			Character chr = GetCharacter (identifier);
			if (chr == null) {
				return;
			}
			chr.SetPosition (posLabel);
		}
		#endregion

		#region アニメーション
		/// <summary>
		/// An animation already running with the same id is stopped first, so passing parameters
		/// restarts it and null parameters only stop it. Null parameters with nothing running just
		/// log a warning. A new animation starts only if the effect is enabled and an animater is
		/// created.
		/// </summary>
		public void AddCharacterAnimation (string chrId, AnimaterManager animMngr, AnimationParams animParams, bool finished)
		{
			Character chr = GetCharacter (chrId);
			if (chr == null) {
				Debug.LogErrorFormat ("存在しないキャラクタ {0} に対してアニメーションを起動しようとした", chrId);
				return;
			}

			string dataKey = animMngr.id;

			Animater animater = chr.GetAnimaterWithId (dataKey);
			if (animater != null) {
				chr.StopAnimation (dataKey);
				if (animParams == null) {
					return;
				}
			} else if (animParams == null) {
				Debug.LogWarningFormat ("キャラクタ {0} のアニメーション {1} が動作していないのに止めようとした", chrId, dataKey);
				return;
			}
			if (!Settings.settings.IsEffectEnabled(animMngr, animParams)) {
				return;
			}
			animater = animMngr.CreateAnimater ();
			if (animater == null) {
				return;
			}
			chr.StartAnimation (animater, animParams, finished);
		}
		public void RemoveCharacterAnimation (string identifier, string dataKey) {
			Character chr = GetCharacter (identifier);
			if (chr == null) {
				return;
			}
			chr.StopAnimation (dataKey);
		}
		#endregion

		#region ステージのアニメーション シーンのみ
		public override Animater GetStageAnimaterWithId (string id)
		{
			if (_animCtrl == null) {
				return null;
			}
			return _animCtrl.GetAnimaterWithId (id);
		}

		/// <summary>
		/// With no manager or with screen effects off, nothing happens, not even a stop. Null
		/// parameters stop the animation with that id. The controller is made on the first start;
		/// after that, animations of the new one's category are stopped before it starts.
		/// </summary>
		public override void StartStageAnimation (AnimaterManager manager, AnimationParams prms, bool finished)
		{
			if (manager == null || !Settings.settings.gamePreferencesReflectData.isDisplayScreenEffect) {
				return;
			}
			if (prms == null) {
				if (_animCtrl != null) {
					_animCtrl.StopAnimation (manager.id);
				}
				return;
			}

			if (!Settings.settings.IsEffectEnabled(manager, prms)) {
				return;
			}

			Animater animater = manager.CreateAnimater ();
			if (animater == null) {
				return;
			}
			if (_animCtrl == null) {
				_animCtrl = StageAnimaterController.Create (this);
			} else {
				_animCtrl.StopAnimations (animater.stageAnimater.category);
			}
			_animCtrl.StartAnimation (animater, prms, finished);
		}

		public override void StopStageAnimation (string id)
		{
			if (_animCtrl != null) {
				_animCtrl.StopAnimation (id);
			}
		}
		#endregion

		/// <summary>
		/// Moves the whole stage in x and y and keeps its z.
		/// </summary>
		public void SetStagePosition (Vector2 pos)
		{
			_stagePos = pos;
			Transform trnsfrm = transform;
			Vector3 tmpVct3 = trnsfrm.localPosition;
			tmpVct3.x = pos.x;
			tmpVct3.y = pos.y;
			trnsfrm.localPosition = tmpVct3;
		}
		public void ResetStagePosition ()
		{
			SetStagePosition (Vector2.zero);
		}
		/// <summary>
		/// Scales only the background in x and y, not the characters.
		/// </summary>
		public void SetStageScale (float scale)
		{
			_stageScale = scale;
			Transform trnsfrm = _background.transform;
			Vector3 tmpVct3 = trnsfrm.localScale;
			tmpVct3.x = tmpVct3.y = scale;
			trnsfrm.localScale = tmpVct3;
		}
		public void ResetStageScale ()
		{
			SetStageScale (1f);
		}
		#endregion

		#region 動画表示
		// VideoPlayerの状態管理するやつ
		public enum VideoPhase : byte
		{
			Idle = 0,	// ムービー無し
			Preparing,	// ロード中(数秒かかるはず)
			Ready,		// 再生要素の確認は出来ているので、PlayContentしたら再生できる
			Play,		// 再生中
		}

		Vector2 _stagePos = Vector2.zero;

		float _stageScale = 1f;

		/// <summary>
		/// Works only from Idle, so a second movie on the same stage gets null. A null path returns
		/// null, and a missing file raises a fatal error. The player is added to this object,
		/// renders into a window-sized ARGB32 texture without a depth buffer, and starts preparing.
		/// The texture is returned at once so the background can show it when frames arrive.
		/// </summary>
		Texture SetupMovie (string movieKey)
		{
			if (string.IsNullOrEmpty (movieKey) || _videoPhase != VideoPhase.Idle) {
				return null;
			}
			Settings settings = Settings.settings;

			string moviePath = settings.CreateMoviePath (movieKey);
			if (moviePath == null ) {
				return null;
			}
			if (!File.Exists (moviePath)) {
				Settings.FatalError ("Fatal Error", "File Missing");
				return null;
			}
			moviePath = "file://" + moviePath;

			// VideoPlayer init
			_videoPlayer = gameObject.AddComponent<VideoPlayer> ();

			_videoPlayer.playOnAwake = false;	// 再生を即開始することを禁止
			_videoPlayer.waitForFirstFrame = true;	// 再生開始時、はじめのフレームが描画されるまで、再生を開始しない
			_videoPlayer.isLooping = false;		// 再生時、リピートしない
			_videoPlayer.url = moviePath;

			RenderTexture videoTexture = new RenderTexture(settings.windowWidth, settings.windowHeight,
				0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default); //Open an RT with window dimensions
			_videoPlayer.renderMode = VideoRenderMode.RenderTexture; //Render directly to an RT
			_videoPlayer.targetTexture = videoTexture; //Plug the videoplayer into the RT

			_videoPlayer.aspectRatio = VideoAspectRatio.NoScaling; //Keep the video at its own size in the RT
			_videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;//Play the audio directly
			_videoPhase = VideoPhase.Preparing;
			StartCoroutine (PrepareVideo ());
			return videoTexture;
		}

		/// <summary>
		/// Checks isPrepared once per frame, then marks the movie Ready.
		/// </summary>
		IEnumerator PrepareVideo ()
		{
			_videoPlayer.Prepare ();
			while (!_videoPlayer.isPrepared) {
				yield return null;
			}
			_videoPhase = VideoPhase.Ready;
		}
		#endregion

		#region IPlaceable
		public override bool isPlayable { get { return _videoPlayer != null; } }
		/// <summary>
		/// True in Idle as well, so only a movie still preparing blocks.
		/// </summary>
		public override bool isReadyToPlay { get { return _videoPhase != VideoPhase.Preparing; } }

		// とりあえず BGMを停止してるけど、まぁいいや
		public override void PlayContent ()
		{
			// Plays only from Ready, and stops the BGM first.
			if (_videoPhase != VideoPhase.Ready) {
				return;
			}
			Adventure.adventure.StopBGM ();
			_videoPhase = VideoPhase.Play;
			_videoPlayer.Play ();
		}
		public override void StopContent ()
		{
			if (_videoPhase != VideoPhase.Play) {
				return;
			}
			_videoPhase = VideoPhase.Ready;
			_videoPlayer.Stop ();
		}
		bool _isBackground;
		/// <summary>
		/// While the app is paused the movie counts as playing. Otherwise, once the player has
		/// stopped, this getter moves the phase back to Ready so PlayContent can start it again.
		/// </summary>
		public override bool isPlaying {
			get {
				if (_videoPhase != VideoPhase.Play) {
					return false;
				}
				if (_isBackground || _videoPlayer.isPlaying) {
					return true;
				}
				_videoPhase = VideoPhase.Ready;
				return false;
			}
		}
		private void OnApplicationPause (bool pauseStatus)
		{
			_isBackground = pauseStatus;
		}
		#endregion

		/// <summary>
		/// Passes the click to Adventure when one exists.
		/// </summary>
		public override void OnClick (int pointerId)
		{
			Adventure adv = Adventure.adventure;
			if (adv != null) {
				adv.DoOnClick (pointerId);
			}
		}

		/// <summary>
		/// Instantiates the prefab, names it "SceneStage N" from the counter and runs Setup with
		/// the given resources.
		/// </summary>
		public static SceneStage Create(SceneResources scnRsrc)
		{
			if (_stagePrefab == null) {
				return null;
			}
			var stageObj = Instantiate (_stagePrefab) as GameObject;
			SceneStage scnStg = stageObj.GetComponent<SceneStage> ();
			scnStg.name = string.Format( "SceneStage {0}", _stageCount++);
			scnStg.Setup (scnRsrc);
			return scnStg;
		}
	}
}
