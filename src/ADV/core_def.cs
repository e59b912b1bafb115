/*
 * Holds UI helpers and the base types for character animations. ThumbnailTaker renders a target
 * RectTransform through its own camera and copies the result into a Texture2D that the caller
 * takes with MoveTexture. TooltipController follows which key the pointer is over, creates one
 * TooltipView from a seed and places it above or below the target inside its own rect, and the
 * game preference can hide it at any time. VoiceController keeps a queue of registered voices,
 * loads up to maxVoiceCount from the front, drops earlier entries when a later key plays, and
 * polls its AudioSource to stop and notify when playback ends.
 */
namespace ADV
{
	namespace Controller
	{
		[System.Serializable]
		public class ThumbnailTaker : UnityEngine.MonoBehaviour
		{
			[UnityEngine.SerializeField] private UnityEngine.Camera _camera;
			[UnityEngine.SerializeField] private UnityEngine.Canvas _canvas;
			[UnityEngine.SerializeField] private UnityEngine.UI.Image _image;
			/// <summary>
			/// Last captured thumbnail, owned here until MoveTexture hands it out; a replaced one
			/// is destroyed.
			/// </summary>
			private UnityEngine.Texture2D _texture;

			private UnityEngine.Camera thumbnailCamera {
				get { return _camera; }
			}

			public UnityEngine.UI.Image image {
				get { return _image; }
			}

			/// <summary>
			/// Hides or shows the camera and the whole object together, so the camera is turned off
			/// whenever the object is hidden.
			/// </summary>
			private bool hidden {
				get { return !(base.gameObject.activeSelf); }
				set {
					bool active = !value;
					this.thumbnailCamera.enabled = active;
					base.gameObject.SetActive(active);
				}
			}

			public UnityEngine.Transform parentTransform {
				get { return _canvas.transform; }
			}

			/// <summary>
			/// Transfers ownership: the field is cleared, so a later TakeThumbnail will not destroy
			/// the returned texture and the caller is responsible for destroying it.
			/// </summary>
			public UnityEngine.Texture2D MoveTexture()
			{
				UnityEngine.Texture2D tex = _texture;
				_texture = null;
				return tex;
			}

			public bool TakeThumbnail(UnityEngine.RectTransform target, int imageWidth, int imageHeight)
			{
				// Rejects a null target or a non-positive size before touching any state.
				if (target == null || imageWidth <= 0 || imageHeight <= 0) {
					return false;
				}
				UnityEngine.Camera cam = this.thumbnailCamera;
				// The target is moved under this canvas and stays there after the capture.
				target.SetParent(_canvas.transform, false);
				UnityEngine.RenderTexture rt = cam.targetTexture;
				// An existing render texture is kept only when its size matches; a 320x180 request
				// after a 640x360 one destroys it and creates a new one.
				if (rt != null) {
					if (rt.width != imageWidth || rt.height != imageHeight) {
						cam.targetTexture = null;
						UnityEngine.Object.Destroy(rt);
						rt = null;
					}
				}
				if (rt == null) {
					rt = new UnityEngine.RenderTexture(imageWidth, imageHeight, 0, UnityEngine.RenderTextureFormat.ARGB32);
					cam.targetTexture = rt;
				}
				int halfW = imageWidth / 2;
				int halfH = imageHeight / 2;
				// For 320x180, halfH is 90, so the orthographic view spans 180 units in height,
				// matching the image in pixels.
				cam.orthographicSize = halfH;
				cam.rect = new UnityEngine.Rect(-halfW, -halfH, imageWidth, imageHeight);
				UnityEngine.Vector2 sz = target.sizeDelta;
				// Scales the rig so the target fills the image: a 1920x1080 target captured at
				// 320x180 gives about 0.167 on both axes.
				base.transform.localScale = new UnityEngine.Vector3(imageWidth / sz.x, imageHeight / sz.y);
				this.hidden = false;
				cam.Render();
				UnityEngine.Texture2D tex = new UnityEngine.Texture2D(imageWidth, imageHeight, UnityEngine.TextureFormat.RGB24, false);
				// RenderTexture.active is swapped only for ReadPixels, which reads from the active
				// render texture, and is restored right after so other rendering keeps its target.
				UnityEngine.RenderTexture prevActive = UnityEngine.RenderTexture.active;
				UnityEngine.RenderTexture.active = rt;
				tex.ReadPixels(new UnityEngine.Rect(0, 0, imageWidth, imageHeight), 0, 0);
				tex.Apply();
				UnityEngine.RenderTexture.active = prevActive;
				this.hidden = true;
				UnityEngine.Object.Destroy(rt);
				// Destroys a previous thumbnail that was never taken with MoveTexture before
				// keeping the new one.
				if (_texture != null) {
					UnityEngine.Object.Destroy(_texture);
				}
				_texture = tex;
				return true;
			}
		}

		public class TooltipController : UnityEngine.MonoBehaviour
		{
			[UnityEngine.SerializeField] private TooltipView _tooltipViewSeed;
			private VELVEREN.System.LocalizedStrings _locl;
			private TooltipView _view;
			/// <summary>
			/// This controller's own rect, captured in Setup and used to keep the tooltip inside
			/// it.
			/// </summary>
			private UnityEngine.Rect _rect = UnityEngine.Rect.zero;
			/// <summary>
			/// Key of the tooltip the pointer is currently over, or null; it is kept even while
			/// popups are disabled.
			/// </summary>
			private string _activeTooltipKey;
			private UnityEngine.GameObject _targetObj;

			// 画面のサイズが確定するタイミングを Start() だと把握できない（ 実機の解像度が取れない ）ので、確定しているタイミングにコントローラが呼び出す
			public bool Setup(VELVEREN.System.LocalizedStrings locl)
			{
				if (_tooltipViewSeed == null) {
					UnityEngine.Debug.LogError("_tooltipViewSeed がnull");
					return false;
				}
				// A null argument falls back to the system localized strings from Settings.
				if (locl == null) locl = Settings.settings.systemLocalizedStrings;
				_locl = locl;
				_rect = ((UnityEngine.RectTransform)this.transform).rect;

				// A tooltip active before Setup is hidden and forgotten, so the next enter event
				// places it against the new rect.
				if (_activeTooltipKey != null) {
					this.Disappear();
					_activeTooltipKey = null;
				}
				return true;
			}

			public void TellTooltipEvent(bool enter, string key, UnityEngine.GameObject targetObj)
			{
				// ツールチップ表示ゲーム内設定に依って処理を変える
				//（ すばやい思い付きによる実装なので効率ワルワル…… ）
				if (!Settings.settings.gamePreferences.isDisplayPopup) {
					// 出さないよ
					Disappear();
					// Records the key and target even when nothing is shown, so CheckVisible can
					// bring this tooltip up once the preference is turned back on.
					_activeTooltipKey = key;
					_targetObj = targetObj;
					return;
				}

				if (enter) {
					// Entering the same key again is ignored, so repeated enter events do not
					// place the view again.
					if (_activeTooltipKey != key) {
						_activeTooltipKey = key;
						_targetObj = targetObj;
						if (_tooltipViewSeed != null) {
							Appear();
						}
					}
				} else {
					// A leave event clears state only when it matches the current key; leaving an
					// element after the pointer has already entered another keeps the newer
					// tooltip.
					if (_activeTooltipKey == key) {
						if (_tooltipViewSeed != null) {
							Disappear();
						}
						_activeTooltipKey = null;
						_targetObj = null;
					}
				}
			}

			public void CheckVisible()
			{
				if (Settings.settings.gamePreferences.isDisplayPopup) {
					// 出すよ
					if (_activeTooltipKey != null && (_view == null || _view.hidden)) {
						Appear();
					}
				} else {
					// 出さないよ
					Disappear();
				}
			}

			private void Appear()
			{
				// The view is created once from the seed and reused for every later key.
				if (_view == null) {
					_view = UnityEngine.GameObject.Instantiate(((UnityEngine.Component)_tooltipViewSeed).gameObject).GetComponent<TooltipView>();
					_view.transform.SetParent(this.transform, false);
				}
				_view.hidden = false;
				_view.SetText(_locl.StringWithKey(_activeTooltipKey));
				
				UnityEngine.RectTransform targRt = _targetObj.transform as UnityEngine.RectTransform;
				UnityEngine.Rect targR = targRt.rect;
				UnityEngine.Rect viewR = ((UnityEngine.RectTransform)_view.transform).rect;
				// Offset of the target from the controller; it is adjusted below and becomes the
				// view's local position.
				UnityEngine.Vector3 p = targRt.position - this.transform.position;

				// First tries above the target with an 8 unit gap: p.y 100, target yMax 20 and
				// view yMin -15 give 143; if a view yMax of 15 makes 158 exceed a rect yMax of
				// 150, it goes below instead at 100 - 20 - 15 - 8 = 57.
				float v = p.y + targR.yMax - viewR.yMin + 8;
				if (v + viewR.yMax > _rect.yMax) { // 上側を考慮しない、対策できてない
					v = p.y + targR.yMin - viewR.yMax - 8;
				}
				p.y = v;
				// The right edge is clamped first; the left edge is checked only when the right
				// edge already fits.
				v = p.x + viewR.xMax;
				if (v > _rect.xMax) {
					p.x = _rect.xMax - viewR.xMax;
				} else {
					v = p.x + viewR.xMin;
					if (v < _rect.xMin) {
						p.x = _rect.xMin - viewR.xMin;
					}
				}

				_view.transform.localPosition = p;
			}

			public void Disappear()
			{
				if (_view != null) {
					_view.hidden = true;
				}
			}
		}

		[System.Serializable]
		public class TooltipView : UnityEngine.MonoBehaviour
		{
			[UnityEngine.SerializeField] private UnityEngine.UI.Text _text;

			public bool hidden {
				get { return !(base.gameObject.activeSelf); }
				set { base.gameObject.SetActive(!value); }
			}

			public void SetText(string text)
			{
				// The text is set before measuring because preferredWidth reflects the current
				// text; only the width is changed and the height stays as it is.
				_text.text = text;
				UnityEngine.RectTransform me = base.transform as UnityEngine.RectTransform;
				UnityEngine.Vector2 sz = me.sizeDelta;
				sz.x = _text.preferredWidth + 16; // マージン分
				me.sizeDelta = sz;
			}
		}

		[System.Serializable]
		public class VoiceController : UnityEngine.MonoBehaviour
		{
			#region 内部クラス

			/// <summary>
			/// One queued voice: its key, its resource label and, once loading has started, a
			/// retained resource holder.
			/// </summary>
			public class VoiceInfo
			{
				private string _key;
				private string _rsrcLabel;
				private ADV.Resource.ResourceHolder _rsrcHldr;

				public VoiceInfo(string key, string rsrcLabel)
				{
					_key = key;
					_rsrcLabel = rsrcLabel;
					_rsrcHldr = null;
				}
				/// <summary>
				/// Releases a holder that is still retained when the entry is collected.
				/// </summary>
				~VoiceInfo()
				{
					if (_rsrcHldr != null) {
						_rsrcHldr.Release();
						_rsrcHldr = null;
					}
				}

				public string key {
					get { return _key; }
				}

				public string resourceLabel {
					get { return _rsrcLabel; }
				}

				public ADV.Resource.ResourceHolder resourceHolder {
					get { return _rsrcHldr; }
					// Keeps retain and release balanced: assigning the same holder does nothing,
					// the old holder is released before the new one is retained, and assigning
					// null only releases.
					set {
						if (value == _rsrcHldr) return;
						if (_rsrcHldr != null) {
							_rsrcHldr.Release();
						}
						_rsrcHldr = value;
						if (_rsrcHldr != null) {
							_rsrcHldr.Retain();
						}
					}
				}
			}

			#endregion

			private UnityEngine.AudioSource _audioSource;
			private string _scnKey;
			private string _playRsrcKey;
			private string _chrId;
			/// <summary>
			/// Upper bound on how many queued entries hold a resource at once; 3 after Init,
			/// settable from 1 to 10.
			/// </summary>
			private int _maxVoiceCount;
			private System.Collections.Generic.List<VoiceInfo> _voiceInfoList;
			private ADV.Resource.ResourceHolder _playingRsrcHldr; // nullはどうでもいい、鳴っているかどうか分かればいい、それを知るためにある変数
			/// <summary>
			/// Number of entries currently holding a resource holder; StartLoading raises it,
			/// PlayWithKey lowers it, and Clear resets it.
			/// </summary>
			private int _loadedVoiceCount;
			/// <summary>
			/// Set by the first StartLoading; after that, a change to maxVoiceCount loads more
			/// entries right away.
			/// </summary>
			private bool _started;

			public delegate void VoiceRunningNotify(VoiceController ctrl, bool started);
			/// <summary>
			/// Invoked with true just before playback starts and with false when a playing clip is
			/// stopped.
			/// </summary>
			public VoiceRunningNotify voiceRunningNotify;

			#region Unity側から呼ばれるメソッド

			public void Awake()
			{
				// Stays disabled until Init has created the list, since Update reads _audioSource.
				if (_voiceInfoList == null) {
					base.enabled = false;
				}
			}

			/// <summary>
			/// Runs once; a second call returns at once because the list already exists. The
			/// component stays disabled until a voice plays.
			/// </summary>
			public void Init()
			{
				if (_voiceInfoList != null) {
					return;
				}
				_audioSource = base.GetComponent<UnityEngine.AudioSource>();
				if (_audioSource == null) {
					UnityEngine.Debug.LogError("VoiceControllerが属するGameObjectに、AudioSourceがない");
				}
				_maxVoiceCount = 3;
				_voiceInfoList = new System.Collections.Generic.List<VoiceInfo>(10);
				_playingRsrcHldr = null;
				_loadedVoiceCount = 0;
				_started = false;
				base.enabled = false;
			}

			~VoiceController()
			{
				this.Clear();
			}

			/// <summary>
			/// Unity calls Update only while the component is enabled, which _PlayVoice sets during
			/// playback; the end of a clip is detected by polling here.
			/// </summary>
			public void Update()
			{
				// 再生中か博
				if (_audioSource.clip == null) {
					// おそらく、再生停止時のこのスクリプトの不活性化より後にリソースが到着したんでしょうな
					base.enabled = false;
					return;
				}
				if (_audioSource.isPlaying == false) {
					this.StopVoice(); // 再生終了に伴い停止する
				}
			}

			#endregion

			public int maxVoiceCount {
				get { return _maxVoiceCount; }
				set {
					// Values outside 1 to 10, or equal to the current one, are ignored; 0 or 11
					// leaves the maximum unchanged.
					if (value == _maxVoiceCount || value <= 0 || value > 10) return; // 10はテキト
					_maxVoiceCount = value;
					if (_started) {
						// Started前に最大数を変えてしまってもいい
						this.StartLoading();
					}
				}
			}

			public string playingResourceKey {
				get { return _playRsrcKey; }
			}

			public void RegisterVoice(string key, string rsrcLabel)
			{
				// Keys must be unique; a duplicate is logged and not added, so the first
				// registration is kept.
				foreach (VoiceInfo info in _voiceInfoList) {
					if (info.key == key) {
						UnityEngine.Debug.LogErrorFormat("同一キー {0} が登録された", key);
						return;
					}
				}
				_voiceInfoList.Add(new VoiceInfo(key, rsrcLabel));
			}

			public void SetupForScene(string scnKey)
			{
				if (string.IsNullOrEmpty(scnKey)) {
					UnityEngine.Debug.LogError("scnKeyが空、またはscnRsrcsがnull");
					return;
				}
				// Earlier voices are cleared first; the key is stored lowercased and later passed
				// as-is to GetCreateVoiceResourceHolder.
				this.Clear();
				_scnKey = scnKey.ToLower();
				// リストには何も登録しない
			}

			/// <summary>
			/// リソースの読み込みを開始するよん
			/// メモリ量を節約するため、台詞が出たタイミングでリソースを読み込む想定だったけど変更
			/// </summary>
			public void StartLoading()
			{
				// Requires SetupForScene to have set the scene key.
				if (_scnKey == null) {
					UnityEngine.Debug.LogError("シーンキーが設定されていない");
					return;
				}
				_started = true;
				ADV.Resource.SystemResources sysRsrc = Settings.settings.systemResources;
				// Loading stops once the count reaches the maximum: with a maximum of 3, up to 3
				// entries get a holder.
				for (int i = 0, cnt = _voiceInfoList.Count; i < cnt && _loadedVoiceCount < _maxVoiceCount; i++) {
					VoiceInfo info = _voiceInfoList[i];
					// Entries that already hold a resource are skipped, so repeated calls only top
					// up to the maximum; a null holder from the system resources leaves the entry
					// unloaded and uncounted.
					if (info.resourceHolder == null) {
						// 先頭から最大ボイス数までロードする
						ADV.Resource.ResourceHolder holder = sysRsrc.GetCreateVoiceResourceHolder(_scnKey, info.resourceLabel);
						if (holder != null) {
							info.resourceHolder = holder;
							_loadedVoiceCount++;
						}
					}
				}
			}

			/// <summary>
			/// True only when the front entry has a holder that is still loading; false for a
			/// missing or empty list or an unloaded front entry.
			/// </summary>
			public bool isFirstVoiceLoaing {
				get {
					// 先頭の要素のロード中か

					if (_voiceInfoList == null) return false;
					if (_voiceInfoList.Count == 0) return false;
					ADV.Resource.ResourceHolder holder = _voiceInfoList[0].resourceHolder;
					if (holder == null) return false;
					return (holder.isLoading);
				}
			}

			/// <summary>
			/// Setting each resourceHolder to null releases it through the VoiceInfo setter; the
			/// scene key and the started flag are kept.
			/// </summary>
			public void Clear()
			{
				// ガーベッジの回収はGCに、リソースの解放はシステムリソースに任せてもいいんだけど、私がスッキリしないからやるけど
				foreach (VoiceInfo info in _voiceInfoList) {
					info.resourceHolder = null;
				}
				_voiceInfoList.Clear();
				_playingRsrcHldr = null;
				_loadedVoiceCount = 0;

				// systemResources の使われていないリソースの解放は頻繁にやらないといかんだろう
				//（ 呆れる無駄遣い…… ）
				Settings.settings.systemResources.ReleaseUnusedResources();
			}

			private int VoiceInfoIndexForKey(string key)
			{
				if (key == null) {
					return -1;
				}
				// Linear search by key; a null or unknown key gives -1.
				return _voiceInfoList.FindIndex((VoiceInfo info) => {
					return info.key == key;
				});
			}

			/// <summary>
			/// キーに対応したリソースでボイスを再生する。
			/// </summary>
			/// <returns>trueならロード完了しているよ</returns>
			public bool PlayWithKey(string key, string chrId, float volume)
			{
				if (_audioSource == null || key == null) {
					return false;
				}
				int idx = this.VoiceInfoIndexForKey(key);
				if (idx < 0) {
					return false;
				}
				ADV.Resource.SystemResources sysRsrc = Settings.settings.systemResources;
				ADV.Resource.ResourceHolder holder;
				// Entries before the requested key are dropped from the front: with [a, b, c, d],
				// a to c loaded and maximum 3, playing c releases a and b (count 1) and leaves [c,
				// d]; StartLoading then loads d (count 2). The played entry stays at the front
				// until a later key is played.
				if (idx != 0) {
					// 必要なボイス以前のリソースを解放する
					for (int i = 0; i < idx; i++) {
						VoiceInfo info = _voiceInfoList[i];
						if (info.resourceHolder != null) {
							_loadedVoiceCount--;
							info.resourceHolder = null;
							sysRsrc.ReleaseResourceIfUnused(info.resourceLabel);
						}
					}
					_voiceInfoList.RemoveRange(0, idx);
				}

				// 最初のリソースから必要な数までロード開始
				this.StartLoading();

				// After the trim, index 0 is always the requested entry.
				holder = _voiceInfoList[0].resourceHolder;
				if (holder == null) {
					return false;
				}
				// Stored even when playback has to wait, so RestartVoice later reads this
				// character's volume.
				_chrId = chrId;
				// The only case returning true, meaning the caller must call again once loading
				// ends; an unknown key, a missing holder and an immediate start all return false.
				if (holder.isLoading) {
					return true; // ロード後に取り直すので、オートボイスとChrシステムを繋ぐ役のAuto書く時に楽
				}
				_playingRsrcHldr = holder;
				_playRsrcKey = key;
				this._PlayVoice(holder.audioClip, volume);
				return false;
			}

			/// <summary>
			/// 今のボイスを始めからもう一回やり直すのだが、あまり意味なくね
			/// </summary>
			public void RestartVoice()
			{
				// Only PlayWithKey sets _playingRsrcHldr, so voices started by PlayOtherVoice are
				// not restarted here.
				if (_playingRsrcHldr != null) {
					this._PlayVoice(_playingRsrcHldr.audioClip,
							Adventure.adventure.VolumeTextColorGetterWithCharacterID(_chrId).voiceVolume);
				}
			}

			private void _PlayVoice(UnityEngine.AudioClip clip, float volume)
			{
				if (clip == null) {
					// 再生を求められたのに、リソースがnullだったら、音声停止を求められたとみなす
					if (_audioSource.clip == null) {
						// 音声停止しかけていた処理による停止後には、リソースはnull
						return;
					}
					// Stopping clears the clip, disables Update and sends one false notification;
					// the early return above prevents a second one.
					_audioSource.Stop();
					_audioSource.clip = null;
					base.enabled = false;
					this.CallRunningNotify(false);
				} else {
					_audioSource.clip = clip;
					// A negative volume, as StopVoice passes, keeps the current volume; other
					// values are clamped, so 1.4 becomes 1.
					if (volume >= 0) {
						_audioSource.volume = UnityEngine.Mathf.Clamp(volume, 0, 1f);
					}
					// Listeners hear true before Play starts; enabling afterwards lets Update
					// detect the end of the clip.
					this.CallRunningNotify(true);
					_audioSource.Play();
					base.enabled = true;
				}
			}

			private void CallRunningNotify(bool isStart)
			{
				if (this.voiceRunningNotify != null) {
					this.voiceRunningNotify.Invoke(this, isStart);
				}
			}

			public void PlayOtherVoice(ADV.Resource.ResourceHolder rsrc, float volume)
			{
				// ここで番号を取得することで、ロードし終わっているオーディオを再生する、それだけを保証する
				UnityEngine.AudioClip clip = rsrc.audioClip;
				if (clip == null) {
					return;
				}
				// _playingRsrcHldr is left unchanged, so TellPlayFinished and RestartVoice do not
				// act on this voice.
				_playRsrcKey = rsrc.key;
				this._PlayVoice(clip, volume);
			}

			public void StopVoice()
			{
				// キーをnullにすることで不要な押し戻し処理を防ぐ
				_playRsrcKey = null;
				this._PlayVoice(null, -1);
			}

			public bool isPlaying {
				get { return _audioSource.isPlaying; }
			}

			public void TellPlayFinished(string key)
			{
				// Stops only when the finished key's holder is the one PlayWithKey is playing;
				// other keys or an already cleared voice are ignored.
				if (_playingRsrcHldr == null) {
					return;
				}

				int idx = this.VoiceInfoIndexForKey(key);
				if (idx < 0) {
					return;
				}
				if (_playingRsrcHldr != _voiceInfoList[idx].resourceHolder) {
					return;
				}
				_playingRsrcHldr = null;
				this.StopVoice();
			}
		}
	}

	namespace Chr
	{
		/// <summary>
		/// CharacterAnimaterを管理し、新しいインスタンスを作っていく
		/// </summary>
		public abstract class CharacterAnimaterManager : ADV.Anim.AnimaterManager
		{
			#region Built-in identifiers
			
			public const string ID_CROSS_FADE	= "crossFade";
			public const string ID_FADE_IN		= "fadein";
			public const string ID_FADE_OUT		= "fadeout";
			public const string ID_HOVER		= "hover";
			public const string ID_MOVE			= "move";
			public const string ID_POP			= "pop";
			public const string ID_SHUDDER		= "shudder";
			public const string ID_SWING		= "swing";
			public const string ID_UP			= "up";
			public const string ID_VSWING		= "vswing";
			public const string ID_CHR_MARK		= "chrMark";
			public const string ID_ZOOM			= "zoom";

			#endregion

			/// <summary>
			/// Category handed to each animater that subclasses create.
			/// </summary>
			private CharacterAnimater.Category _category;

			protected CharacterAnimaterManager(string id, CharacterAnimater.Category category) : base(id)
			{
				_category = category;
			}

			/// <summary>
			/// Returns itself so code holding an AnimaterManager can reach the character type
			/// without a cast.
			/// </summary>
			public override CharacterAnimaterManager characterAnimaterManager {
				get { return this; }
			}

			public CharacterAnimater.Category category {
				get { return _category; }
			}

			/// <summary>
			/// 登録されたIDで作成する
			/// </summary>
			/// <param name="builtinId">Builtin identifier.</param>
			/// <param name="registingId">Regist identifier.</param>
			/// <param name="manager">Manager.</param>
			public static bool CreateBuiltinCharacterAnimaterManager(string builtinId, string registingId, out ADV.Anim.AnimaterManager manager)
			{
				// manager stays null on every failure path. Returns false only for a null
				// builtinId; an id outside the switch returns true with manager still null, so
				// callers need to check manager as well.
				manager = null;
				if (builtinId == null) {
					UnityEngine.Debug.LogError("builtinIdがnull");
					return false;
				}
				// Without a registration id, the manager is registered under its built-in name.
				if (registingId == null) {
					registingId = builtinId;
				}
				
				ADV.Anim.AnimaterManager t; // ネストを浅くしたいだけなので、それ以上の意味は無い
				switch (builtinId) {
					case ID_CROSS_FADE:	t = new CharacterCrossFadeAnimaterManager(registingId); break;
					case ID_FADE_IN:	t = new CharacterFadeinAnimaterManager(registingId); break;
					case ID_FADE_OUT:	t = new CharacterFadeoutAnimaterManager(registingId); break;
					case ID_HOVER:		t = new CharacterHoverAnimaterManager(registingId); break;
					case ID_MOVE:		t = new ChrMoveAnimaterManager(registingId); break;
					case ID_POP:		t = new CharacterPopAnimaterManager(registingId); break;
					case ID_SHUDDER:	t = new CharacterShudderAnimaterManager(registingId); break;
					case ID_UP:			t = new CharacterUpAnimaterManager(registingId); break;
					case ID_SWING:		t = new CharacterSwingAnimaterManager(registingId); break;
					case ID_VSWING:		t = new CharacterVSwingAnimaterManager(registingId); break;
					case ID_CHR_MARK:	t = new CharacterMarkAnimaterManager(registingId); break;
					case ID_ZOOM:		t = new CharacterZoomAnimaterManager(registingId); break;
				
					default:
						t = null;
						return true;
				}
				manager = t;
				return (t != null);
			}

		}

		public abstract class CharacterAnimater : ADV.Anim.Animater
		{
			/// <summary>
			/// Each value is a single bit, so several categories can be combined in one flag set.
			/// </summary>
			[System.Flags]
			public enum Category : byte
			{
				Pattern = 1,
				Position = 2,
				Offset = 4,
				Mark = 8,
			}

			/// <summary>
			/// Set in Setup and cleared in FinishAnimation; subclasses read it through character
			/// and must do so before calling base.FinishAnimation.
			/// </summary>
			private Character _chr;
			private CharacterAnimater.Category _category;

			public CharacterAnimater(string id, CharacterAnimater.Category category) : base(id)
			{
				_category = category;
			}

			public override CharacterAnimater characterAnimater {
				get { return this; }
			}

			/// <summary>
			/// Returning null here and this from characterAnimater lets callers tell character
			/// animaters from stage animaters without a cast.
			/// </summary>
			public override ADV.Stage.StageAnimater stageAnimater {
				get { return null; }
			}

			public CharacterAnimater.Category category {
				get { return _category; }
			}

			public Character character {
				get { return _chr; }
			}

			public override bool Setup(Character chr, ADV.Anim.AnimationParams prms)
			{
				// The character is stored only when the base Setup accepts the parameters, so a
				// failed Setup leaves the previous value in place.
				if (!base.Setup (chr, prms)) return false;
				_chr = chr;
				return true;
			}

			public override void FinishAnimation (bool stopped)
			{
				_chr = null;
			}
		}
	}
}
