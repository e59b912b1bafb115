/*
 * Manages reference-counted Unity resources for a scene. Asset bundles are read asynchronously
 * from file streams wrapped by EncryptedStream, and individual assets come from those bundles,
 * from Resources, or from local files fetched with UnityWebRequest. ReferencedObject counts Retain
 * and Release calls and runs DisposeObjects when the count falls from one to zero, and every
 * holder, ResourceHandle and SceneResources retains what it keeps. A bundle asset loads in two
 * stages: AssetBundleHolder raises completed, and only then does BundleResourceHolder start
 * LoadAssetAsync. SceneResources caches holders from SystemResources by key and retains each one
 * once, and both finalizers post their releases to a captured SynchronizationContext.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VELVEREN.IO;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using VELVEREN.UnityEngine;

namespace ADV.Resource
{
	/// <summary>
	/// Assetbundleのロードを管理
	/// </summary>
	public class AssetBundleHolder : ReferencedObject
	{
		private string          _key;
		/// <summary>
		/// Holds the AssetBundleCreateRequest while loading and the AssetBundle afterwards. It is
		/// typed object so one field can serve both stages, and the assetBundle getter casts it
		/// only once _isLoading is false.
		/// </summary>
		private object          _bundle;
		private bool            _isLoading;
		/// <summary>
		/// Set when DisposeObjects runs during a load, so that LoadingCompleted can perform the
		/// unload it had to defer.
		/// </summary>
		private bool            _disposed;
		/// <summary>
		/// Raised at most once, after which it is cleared. A handler added after loading has
		/// finished is never called, which is why BundleResourceHolder checks isLoading before
		/// subscribing.
		/// </summary>
		public event Action<AssetBundleHolder>		completed;

		/// <summary>
		/// _isLoading starts true even when req is null. With a null request nothing subscribes to
		/// a completion, so the flag is never cleared and assetBundle keeps returning null.
		/// </summary>
		protected AssetBundleHolder(string key, string path, AssetBundleCreateRequest req)
		{
			_key = key;
			_isLoading = true;
			if(req != null)
			    req.completed += LoadingCompleted;
			_bundle = req;
		}

		/// <summary>
		/// Called by Release when the count reaches zero. A request in flight cannot be unloaded,
		/// so the call only records _disposed, and LoadingCompleted calls this method again once
		/// the bundle exists.
		/// </summary>
		protected override void DisposeObjects()
		{
			if(_isLoading)
			{	// ロード中にUnloadすることはできない
				Debug.Log("ロード中にUnloadすることはできない");
				_disposed = true;
				return;
			}
			if(_bundle != null)
			{
				((AssetBundle)_bundle).Unload(false);
				_bundle = null;
			}
		}

		/// <summary>
		/// 管理キー
		/// </summary>
		public string key { get { return _key; } }
		/// <summary>
		/// ロード中フラグ
		/// </summary>
		public bool isLoading { get { return _isLoading; } }

		/// <summary>
		/// 管理AssetBundle
		/// </summary>
		/// <remarks>ロード中の場合はnullを返す</remarks>
		public AssetBundle assetBundle
		{
			get
			{
				if(!_isLoading)
				{
					return (AssetBundle)(_bundle);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The order of steps matters here. _isLoading is cleared before completed is raised, so
		/// handlers that read assetBundle get the bundle rather than null. A deferred dispose runs
		/// only after every handler has been notified.
		/// </summary>
		private void LoadingCompleted(AsyncOperation op)
		{
			_bundle = ((AssetBundleCreateRequest)op).assetBundle;
			// When the bundle could not be read, the method returns early. _isLoading stays true
			// and the completed handlers are never called.
			if(_bundle == null)
			{	// ABファイルをロードできない
				Settings.FatalError("Error", string.Format("File loading failed {0}", _key));
				return;
			}

			_isLoading = false;
			if(completed != null)
			{
				completed(this);
				completed = null;
			}
			if(_disposed)
			{	// ロード中にUnloadが掛け合わさった場合
				DisposeObjects();
			}
		}

		/// <summary>
		/// Returns null when any argument is empty. When opening the file throws, the catch reports
		/// the error and leaves fs null, and a holder is still built with a null request.
		/// </summary>
		public static AssetBundleHolder Create(string key, string path, string password)
		{
			if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path) || string.IsNullOrEmpty(password))
			{
				Debug.Log("key、pathまたはpasswordが空");
				return null;
			}
			FileStream fs;
			try
			{
				// FileShare.Read lets other readers open the same bundle file at the same time.
				fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch(Exception )
			{
				fs = null;
				Settings.FatalError("FileStream open failed", path);
			}
			AssetBundleCreateRequest req;
			if(fs == null)
			{
				req = null;
			}
			else
			{
				// The file stream is wrapped by EncryptedStream.Create using the password and the
				// UTF-8 bytes of the key. Unity then reads the bundle asynchronously from the
				// wrapped stream.
				req = AssetBundle.LoadFromStreamAsync(EncryptedStream.Create(fs, password, Encoding.UTF8.GetBytes(key)));
			}
			return new AssetBundleHolder(key, path, req);
		}
	}

	/// <summary>
	/// Parses a background label into a resource label, a background type and a default colour.
	/// </summary>
	public class BGResourceInfo
	{
		public enum BGType
		{
			None,
			Image,
			Movie,
		}

		private string		_rsrcLabel;
		private BGType		_bgType;
		private Color		_color;

		private BGResourceInfo(string rsrcLabel, BGType bgType, Color color)
		{
			_rsrcLabel = rsrcLabel;
			_bgType = bgType;
			_color = color;
		}

		/// <summary>
		/// 背景リソースラベル
		/// </summary>
		public string resourceLabel { get { return _rsrcLabel; } }
		/// <summary>
		/// 背景リソースタイプ
		/// </summary>
		public BGType bgType { get { return _bgType; } }
		/// <summary>
		/// BGの標準Color
		/// </summary>
		public Color color { get { return _color; } }

		/// <summary>
		/// Worked examples: "*white" gives type None with white, "*black" gives None with black,
		/// and "*red" logs an error and returns null. "movie:op" gives label "op" with type Movie.
		/// "room" gives type Image with white. Built-in labels keep their stars in resourceLabel,
		/// because only bg is trimmed.
		/// </summary>
		public static BGResourceInfo Create(string rsrcLabel)
		{
			if(string.IsNullOrEmpty(rsrcLabel))
			{
				Debug.LogError("rsrcLabelが不当");
				return null;
			}

			BGType bgType;
			Color color;
			// TrimStart removes every leading '*', so "**white" also becomes "white". Any
			// difference from the original label marks it as built-in.
			var bg = rsrcLabel.TrimStart('*');
			if(bg != rsrcLabel)
			{	// 組み込み
				bgType = BGType.None;
				switch(bg)
				{
					case "white":
						color = Color.white;
						break;
					case "black":
						color = Color.black;
						break;
					default:
						Debug.LogErrorFormat("背景リソースの組み込みタイプ {0} は不当", rsrcLabel);
						return null;
				}
			}
			else if(rsrcLabel.StartsWith("movie:"))
			{	// 動画指定
				// Removes the six characters of "movie:", so "movie:op" becomes "op".
				rsrcLabel = rsrcLabel.Substring(6);
				bgType = BGType.Movie;
				color = Color.white;
			}
			else
			{	// 静止画像
				bgType = BGType.Image;
				color = Color.white;
			}
			return new BGResourceInfo(rsrcLabel, bgType, color);
		}
	}

	///<summary>
	/// AssetBundle内のアセットリソースを管理
	///</summary>
	///<remarks>
	///AssetBundleの生死はASsetBundleHolderが管理。このクラスは依存しているだけ
	///</remarks>
	public class BundleResourceHolder : SingleResourceHolder
	{
		/// <summary>
		/// The default value, Resource, means the asset is ready. The constructor always moves the
		/// phase to LoadingBundle or LoadingAsset before returning.
		/// </summary>
		private enum Phase : byte
		{
			Resource,
			LoadingBundle,	// AseetBundle読み込み中
			LoadingAsset,	// Asset読み込み中
		}

		private string                  _path;
		private Phase                   _phase;
		private AssetBundleHolder       _bndlHldr;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="key">リソースを管理するキー</param>
		/// <param name="path">bundle内でのリソースパス</param>
		/// <param name="bndlHldr">AssetBundleHolder</param>
		private BundleResourceHolder(string key, string path, AssetBundleHolder bndlHldr) : base(key, bndlHldr)
		{
			_path = path;
			_bndlHldr = bndlHldr;
			if(_bndlHldr.isLoading)
			{
				_phase = Phase.LoadingBundle;
				_bndlHldr.completed += AssetBundleLoadingCompleted;
			}
			else
			{
				AssetBundleLoadingCompleted(_bndlHldr);
			}
			_bndlHldr.Retain();
		}
		/// <summary>
		/// 破棄
		/// </summary>
		protected override void DisposeObjects()
		{
			// The resource getter returns null unless the phase is Resource. As a result,
			// disposing during a load unloads nothing and only releases the bundle reference.
			var rsrc = resource as UnityEngine.Object;
			if(rsrc != null)
			{
				resource = null;
				Resources.UnloadAsset(rsrc);
			}
			if(_bndlHldr != null)
			{
				_bndlHldr.Release();
				_bndlHldr = null;
			}
		}

		/// <summary>
		/// Returns null for an empty key, an empty path or a null bundle holder. Otherwise the load
		/// starts immediately.
		/// </summary>
		public static BundleResourceHolder CreateAsync(string key, string path, AssetBundleHolder bndlHldr)
		{
			if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path) || bndlHldr == null)
			{
				Debug.Log("keyまたはpathが空、またはbndlHldrがnull");
				return null;
			}
			return new BundleResourceHolder(key, path, bndlHldr);
		}

		/// <summary>
		/// ロード中フラグ
		/// </summary>
		public override bool isLoading { get { return _phase != Phase.Resource; } }
		/// <summary>
		/// AssetBundleのキー
		/// </summary>
		public override string bundleKey { get { return _bndlHldr == null ? null : _bndlHldr.key; } }
		/// <summary>
		/// リソース
		/// </summary>
		/// <remarks>ロード中の場合はnullを返す</remarks>
		public override object resource { get { return _phase == Phase.Resource ? base.resource : null; } }

		/// <summary>
		/// Runs either from the constructor or from the bundle's completed event. In both cases
		/// assetBundle is not null by then. The request is kept in base.resource until
		/// AssetLoadingCompleted replaces it with the asset.
		/// </summary>
		private void AssetBundleLoadingCompleted(AssetBundleHolder hldr)
		{
			_phase = Phase.LoadingAsset;
			var req = hldr.assetBundle.LoadAssetAsync<UnityEngine.Object>(_path);
			base.resource = req;
			req.completed += AssetLoadingCompleted;
		}
		/// <summary>
		/// When the asset is null, the error is reported and the method returns before the phase is
		/// set. isLoading therefore stays true and resource stays null.
		/// </summary>
		private void AssetLoadingCompleted(AsyncOperation op)
		{
			var bndl = _bndlHldr != null ? _bndlHldr.key : "";
			object rsrc = ((AssetBundleRequest)op).asset;
			base.resource = rsrc;
			if(rsrc == null)
			{
				Settings.FatalError("Load failed", string.Format("Asset {0} : {1}", bndl, _path));
				return;
			}
			_phase = Phase.Resource;
		}
	}

	/// <summary>
	/// ファイル単体のリソースの管理
	/// </summary>
	/// <remarks>
	/// リソースロード後可能な操作(com/mだけ)
	///   text/t		テキストを読み込む
	///   tex/t		テクスチャを読み込む
	///   aud/t		オーディオを読み込む
	/// </remarks>
	public class DirectFileResourceHolder : SingleResourceHolder
	{
		public enum ResourceType : byte
		{
			Text,
			Texture,
			AudioClip,
		}

		/// <summary>
		/// Non-null only while a request is in flight. It is cleared on success, on a request error
		/// and on disposal, and isLoading mirrors it.
		/// </summary>
		private UnityEngine.Networking.UnityWebRequest		_req;

		private DirectFileResourceHolder(string key) : base(key, null)
		{
		}

		/// <summary>
		/// ロード中フラグ
		/// </summary>
		public override bool isLoading { get { return _req != null; } }

		/// <summary>
		/// Polls without blocking: each pass posts itself to syncCtxt again until the request is
		/// done. On an HTTP or network error the message is logged and _req is cleared, which
		/// leaves isLoading false and resource empty.
		/// </summary>
		private void WaitLoadResource(string key, ResourceType rsrcType, System.Threading.SynchronizationContext syncCtxt)
		{
			syncCtxt.Post((__) =>
			{
				// DisposeObjects clears _req, so a pass that is still pending stops here and the
				// polling loop ends.
				if(_req == null)
				{	// 破棄されていたら無視
					return;
				}
				if(_req.isDone)
				{
					if(_req.isHttpError || _req.isNetworkError)
					{	// ロード失敗
						Debug.LogErrorFormat("{0}\n{1}", _req.url, _req.error);
						_req = null;
					}
					else
					{
						FinishLoad(key, rsrcType);
					}
				}
				else
				{
					WaitLoadResource(key, rsrcType, syncCtxt);
				}
			}, null);
		}

		private bool FinishLoad(string key, ResourceType rsrcType)
		{
			UnityEngine.Object rsrc;
			switch(rsrcType)
			{
				case ResourceType.Text:
					rsrc = new TextAsset(_req.downloadHandler.text);
					break;
				case ResourceType.Texture:
					rsrc = UnityEngine.Networking.DownloadHandlerTexture.GetContent(_req);
					break;
				case ResourceType.AudioClip:
					rsrc = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(_req);
					break;
				default:
					rsrc = null;
					break;
			}
			// The URL must be read here, before _req is cleared on the next line.
			rsrc.name = this.key + "(" + Path.GetFileName(_req.url) + ")";
			_req = null;
			resource = rsrc;
			return rsrc != null;
		}

		/// <summary>
		/// Returns false before sending anything when the type or the audio extension is not
		/// supported. _req is set before SendWebRequest, so isLoading is already true when this
		/// method returns.
		/// </summary>
		private bool StartLoad(string key, string path, ResourceType rsrcType, bool async)
		{
			UnityEngine.Networking.UnityWebRequest req;
			switch(rsrcType)
			{
				case ResourceType.Text:
					req = UnityEngine.Networking.UnityWebRequest.Get("file://" + path);
					break;
				case ResourceType.Texture:
					req = UnityEngine.Networking.UnityWebRequestTexture.GetTexture("file://" + path);
					break;
				case ResourceType.AudioClip:
					// Worked example: "v/a.ogg" gives ".ogg", and Remove(0, 1) turns it into "ogg"
					// for the audio type lookup. A result equal to default(AudioType) counts as no
					// match.
					var ext = Path.GetExtension(path);
					if(string.IsNullOrEmpty(ext))
					{
						Debug.LogErrorFormat("オーディオファイルパス {0} の拡張子は無効", path);
						return false;
					}
					ext = ext.Remove(0, 1);
					var aty = AudioTypeTool.GetAudioTypeWithExtension(ext);
					if(aty == default(AudioType))
					{
						Debug.LogErrorFormat("オーディオファイルパス {0} の拡張子 {1} は無効", path, ext);
						return false;
					}
					req = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip("file://" + path, aty);
					// With compressed set to true, Unity keeps the OGG clip compressed in memory.
					// With streamAudio set to false, the clip is used only after the whole file
					// has been downloaded.
					if(aty == AudioType.OGGVORBIS)
					{
						var handler = (UnityEngine.Networking.DownloadHandlerAudioClip)req.downloadHandler;
						handler.compressed = true;
						handler.streamAudio = false;
					}
					break;
				default:
					return false;
			}
			_req = req;
			req.SendWebRequest();
			bool res;
			if(async)
			{
				// The async path posts to SynchronizationContext.Current, so it must be called
				// from a thread where that context is not null.
				WaitLoadResource(key, rsrcType, System.Threading.SynchronizationContext.Current);
				res = true;
			}
			else
			{
				// The synchronous path waits for the request to finish before reading the result.
				while(!req.isDone)
				{
				}
				res = FinishLoad(key, rsrcType);
			}
			return res;
		}

		/// <summary>
		/// Aborting the request and clearing _req ends any pending WaitLoadResource pass. The
		/// object was created at runtime rather than loaded as an asset, so it is removed with
		/// Destroy.
		/// </summary>
		protected override void DisposeObjects()
		{
			if(_req != null)
			{
				_req.Abort();
				_req = null;
			}
			var rsrc = resource as UnityEngine.Object;
			if(rsrc != null)
			{
				resource = null;
				UnityEngine.Object.Destroy(rsrc);
			}
		}

		/// <summary>
		/// Returns null only for an empty key or path. When StartLoad fails, the holder is still
		/// returned, with isLoading false and resource empty.
		/// </summary>
		public static DirectFileResourceHolder Create(string key, string path, ResourceType rsrcType, bool async)
		{
			if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
			{
				Debug.LogError("keyまたはpathが空");
				return null;
			}
			var hldr = new DirectFileResourceHolder(key);
			hldr.StartLoad(key, path, rsrcType, async);
			return hldr;
		}

		/// <summary>
		/// パスの拡張子からリソースタイプを取得
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>リソースタイプ</returns>
		public static bool TryGetResourceTypeFromPath(string path, out ResourceType rsrcType)
		{
			rsrcType = ResourceType.Text;
			var ext = Path.GetExtension(path);
			if(string.IsNullOrEmpty(ext))
			{
				Debug.LogError("pathが拡張子を含まない");
				return false;
			}
			switch(ext)
			{
				case ".jpeg":
				case ".jpg":
				case ".png":
					rsrcType = ResourceType.Texture;
					break;
				case ".ogg":
				case ".wav":
					rsrcType = ResourceType.AudioClip;
					break;
				case ".text":
				case ".txt":
					rsrcType = ResourceType.Text;
					break;
				default:
					Debug.LogErrorFormat("拡張子 {0} には未対応", ext);
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Resourcesに格納されているリソースの管理
	/// </summary>
	public class InternalResourceHolder : SingleResourceHolder
	{
		private string				_path;
		private bool				_isLoading;

		private InternalResourceHolder(string key, string path, ResourceRequest req, object resource) : base(key, req)
		{
			if(req != null)
			{	// LoadAsyncで読み込み中
				req.completed += LoadingCompleted;
				_path = path;
				_isLoading = true;
			}
			else
			{
				_path = path;
				base.resource = resource;
			}
		}

		private void LoadingCompleted(AsyncOperation op)
		{
			// _isLoading is cleared even when the asset is null. In that case the failure is only
			// logged and the holder keeps a null resource.
			_isLoading = false;
			object rsrc = ((ResourceRequest)op).asset;
			base.resource = rsrc;
			if(rsrc == null)
			{
				Debug.LogError(string.Format("キー{0}に対応したリソース(パス:{1})が読み込めない", key, _path));
			}
		}

		///<summary>
		/// ロード中フラグ
		///</summary>
		public override bool isLoading { get { return _isLoading; } }

		///<summary>
		/// リソース
		///</summary>
		/// <remarks>ロード中の場合はnullを返す</remarks>
		public override object resource { get { return _isLoading ? null : base.resource; } }

		protected override void DisposeObjects()
		{
			// Releases the asset through Resources.UnloadAsset, which matches how Resources.Load
			// and Resources.LoadAsync obtained it.
			var rsrc = (UnityEngine.Object)resource;
			resource = null;
			Resources.UnloadAsset(rsrc);
		}

		/// <summary>
		/// async selects Resources.LoadAsync, and otherwise the synchronous Resources.Load is used.
		/// The synchronous path returns null when nothing exists at the path, and both null cases
		/// are logged here.
		/// </summary>
		public static InternalResourceHolder Create(string key, string path, bool async)
		{
			if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
			{
				Debug.LogError("keyまたはpathが空");
				return null;
			}

			var hldr = async ?
				LoadAsync(key, path) :
				Load(key, path);
			if(hldr == null)
				Debug.LogErrorFormat("リソース(key:{0} path:{1}が読み込めない", key, path);

			return hldr;
		}
		private static InternalResourceHolder LoadAsync(string key, string path)
		{
			var req = Resources.LoadAsync<UnityEngine.Object>(path);
			return req == null ? null : new InternalResourceHolder(key, path, req, null);
		}
		private static InternalResourceHolder Load(string key, string path)
		{
			var rsrc = Resources.Load<UnityEngine.Object>(path);
			return rsrc == null ? null : new InternalResourceHolder(key, path, null, rsrc);
		}
	}

	/// <summary>
	/// 参照カウント管理オブジェクト
	/// </summary>
	/// <remarks>
	/// 参照カウンタ管理だが、参照カウンタの増減はResourceHandleで行い、
	/// ReferencedObjectの中のretainCount増減はRetain/Release内で実施を想定し実装すること
	/// </remarks>
	public abstract class ReferencedObject
	{
		/// <summary>
		/// Starts at zero, so a new object belongs to nobody until its first Retain.
		/// </summary>
		private int             _refCount;

		/// <summary>
		/// 参照カウンタ
		/// </summary>
		public int refCount { get { return _refCount; } }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected ReferencedObject()
		{
		}

		/// <summary>
		/// オブジェクトの解体が必要な場合に実装する
		/// </summary>
		protected abstract void DisposeObjects();

		/// <summary>
		/// 所有権を主張
		/// </summary>
		public void Retain()
		{
			_refCount++;
		}
		/// <summary>
		/// 所有権を放棄
		/// </summary>
		/// <remarks>
		/// attachmentsのreleaseでretainCountを減らすだけだとリソースが開放されないまま残ってしまう
		/// </remarks>
		public void Release()
		{
			// Does nothing at zero, so extra releases neither make the count negative nor dispose
			// the object twice. DisposeObjects runs only on the transition from one to zero; for
			// example, after two Retain calls only the second Release disposes.
			if(_refCount == 0)
			{
				return;
			}
			var refCount = --_refCount;
			if(refCount > 0)
			{
				return;
			}
			DisposeObjects();
		}
	}

	/// <summary>
	/// リソースまとめ管理クラス
	/// </summary>
	public class ResourceGroupHolder : ResourceHolder
	{
		/// <summary>
		/// Member holders of the group, taken from hldrs.Copy() in Create.
		/// </summary>
		private ResourceHolder[]		_hldrs;

		/// <summary>
		/// The constructor retains no member, yet DisposeObjects releases each one. Each member's
		/// count therefore drops by one when the group is disposed.
		/// </summary>
		private ResourceGroupHolder(string key, ResourceHolder[] hldrs) : base(key)
		{
			_hldrs = hldrs;
		}

		/// <summary>
		/// ResourceHolderの数
		/// </summary>
		public override int resourceHolderCount { get { return _hldrs.GetCount(); } }

		/// <summary>
		/// 指定番目のResourceHolder
		/// </summary>
		public override ResourceHolder ResourceHolderAt(int index) { return _hldrs.GetAt(index); }

		/// <summary>
		/// ResourceHolderをElementとして返すEnumerator
		/// </summary>
		/// <remarks>
		/// 使用例
		///   foreach(var hldr in resourceHolderEnumerable)
		/// </remarks>
		public override IEnumerable<ResourceHolder> resourceHolderEnumerable { get { foreach(var hldr in _hldrs) { yield return hldr; } } }

		/// <summary>
		/// ロード中フラグ
		/// </summary>
		/// <remarks>リソースマップ内のアセットがいずれかロード中ならtrue</remarks>
		public override bool isLoading
		{
			get
			{
				// Returns true as soon as any member is loading. An empty group is never loading.
				foreach(var hldr in _hldrs)
				{
					if(hldr.isLoading)
					{
						return true;
					}
				}
				return false;
			}
		}

		protected override void DisposeObjects()
		{
			foreach(var hldr in _hldrs)
			{
				hldr.Release();
			}
		}

		/// <summary>
		/// Returns null for an empty key or a null array. The members themselves are not checked.
		/// </summary>
		public static ResourceGroupHolder Create(string key, ResourceHolder[] hldrs)
		{
			if(string.IsNullOrEmpty(key) || hldrs == null)
			{
				Debug.LogError("keyまたはhldrsがnull");
				return null;
			}
			return new ResourceGroupHolder(key, hldrs.Copy());
		}
	}


	/// <summary>
	/// リソース使用の要求と解放を行う
	/// </summary>
	public class ResourceHandle
	{
		/// <summary>
		/// リソースを参照しているResourceHolder
		/// </summary>
		private ResourceHolder _holder;
		/// <summary>
		/// The context of the thread that made the handle (the main thread), where the finalizer
		/// hands its release.
		/// </summary>
		private System.Threading.SynchronizationContext _syncCtxt = System.Threading.SynchronizationContext.Current;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ResourceHandle() { }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="holder">要求を送るResourceHolder</param>
		public ResourceHandle(ResourceHolder holder)
		{
			// Goes through the holder setter, so the holder passed in is retained once.
			this.holder = holder;
		}

		/// <summary>
		/// The finalizer posts the holder's release to the main thread, where it runs in a frame
		/// after the handle is dropped and collected.
		/// </summary>
		~ResourceHandle()
		{
			// The field is copied to a local and cleared first, so only that local is captured for
			// the release. The release itself is posted to _syncCtxt rather than run on the
			// finalizer's thread, because it can reach DisposeObjects and Unity calls.
			var holder = _holder;
			if(holder != null)
			{
				_holder = null;
				_syncCtxt.Post((__) => holder.Release(), null);
			}
		}

		/// <summary>
		/// 要求を送るResourceHolder
		/// </summary>
		/// <remarks>
		/// ResourceHolderで保持している参照カウントのretainCount、
		/// releaseCountの増減を行う
		/// </remarks>
		public ResourceHolder holder
		{
			get { return _holder; }
			set
			{
				// Assigning the same holder leaves its count unchanged. Otherwise the old holder
				// is released before the new one is retained, and assigning null only releases.
				if(value == _holder)
				{	// 変更がない場合は何もしない
					return;
				}
				if(_holder != null)
				{	// 変更前の保持しているResourceHolderのリリース
					_holder.Release();
				}
				_holder = value;
				if(_holder != null)
				{	// 変更後のResourceHolderの確保
					_holder.Retain();
				}
			}
		}
	}


	/// <summary>
	/// リソースを管理するクラスの抽象クラス
	/// </summary>
	public abstract class ResourceHolder : ReferencedObject
	{
		/// <summary>
		/// リソース読み込み終了デリゲート
		/// </summary>
		public delegate void ResourceLoaded(ResourceHolder hldr);

		/// <summary>
		/// 管理キー文字列
		/// </summary>
		private string                  _key;

		/// <summary>
		/// リソース読み込み終了イベントハンドラ
		/// </summary>
		/// <remarks>
		/// ロードで時間がかかるもののリソース読み込み終了イベントハンドラ
		/// </remarks>
		public static ResourceLoaded	resourceLoaded;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected ResourceHolder(string key)
		{
			_key = key;
		}

		/// <summary>
		/// 管理キー文字列
		/// </summary>
		public string key { get { return _key; } }

		/// <summary>
		/// 管理しているAssetBundleのキー
		/// </summary>
		/// <remarks>
		/// optional nullable
		/// </remarks>
		public virtual string bundleKey { get { return null; } }

		/// <summary>
		/// リソース
		/// </summary>
		public virtual object resource { get { return null; } protected set {} }

		/// <summary>
		/// ResourceHolderの数
		/// </summary>
		/// <remarks>
		/// optional nullable
		/// </remarks>
		public virtual int resourceHolderCount { get { return 0; } }

		/// <summary>
		/// 指定番目のResourceHolder
		/// </summary>
		/// <remarks>
		/// optional nullable
		/// </remarks>
		public virtual ResourceHolder ResourceHolderAt(int index) { return null; }

		/// <summary>
		/// ResourceHolderをElementとして返すEnumerator
		/// </summary>
		/// <remarks>
		/// optional nullable
		///
		/// 使用例
		///   foreach(var hldr in resourceHolderEnumerable)
		/// </remarks>
		public virtual IEnumerable<ResourceHolder> resourceHolderEnumerable { get { yield break; } }

		/// <summary>
		/// ロード中フラグ
		/// </summary>
		/// <remarks>リソースマップ内のアセットがいずれかロード中ならtrue</remarks>
		public virtual bool isLoading { get { return false; } }

		/// <summary>
		/// リソースをTextAssetでキャストして返す
		/// </summary>
		/// <remarks>null可</remarks>
		public TextAsset textAsset { get { return resource as TextAsset; } }
		/// <summary>
		/// リソースをTexture2Dでキャストして返す
		/// </summary>
		/// <remarks>null可</remarks>
		public Texture2D texture { get { return resource as Texture2D; } }
		/// <summary>
		/// リソースをAudioClipでキャストして返す
		/// </summary>
		/// <remarks>null可</remarks>
		public AudioClip audioClip { get { return resource as AudioClip; } }
		/// <summary>
		/// リソースをSpriteAtlasでキャストして返す
		/// </summary>
		/// <remarks>null可</remarks>
		public UnityEngine.U2D.SpriteAtlas spriteAtlas { get { return resource as UnityEngine.U2D.SpriteAtlas; } }
	}

	public class ResourcePathInfo
	{
		public struct CustomResourcePath
		{
			public string	key;
			public string	path;
			public CustomResourcePath(string key, string path)
			{
				this.key = key;
				this.path = path;
			}
		}

		private string			_bgDirPath;
		private string			_bgmDirPath;
		private string			_chrDirPath;
		private string			_chrAnimDirPath;
		private string			_eventDirPath;
		private string			_seDirPath;
		private string			_stageAnimDirPath;
		private string			_scriptDirPath;
		private string			_voiceDirPath;
		private CustomResourcePath[]	_customs;

		private ResourcePathInfo(string assetsDirPath, CustomResourcePath[] customs)
		{
			// Ensures exactly one separator before the subfolder names, so "Assets/ADV" gives
			// "Assets/ADV/BG/". An empty root gives "/BG/".
			if(!assetsDirPath.EndsWith("/"))
			{
				assetsDirPath = assetsDirPath + "/";
			}
			_bgDirPath = assetsDirPath + "BG/";
			_bgmDirPath = assetsDirPath + "BGM/";
			_chrDirPath = assetsDirPath + "Chr/";
			_chrAnimDirPath = assetsDirPath + "CA/";
			_eventDirPath = assetsDirPath + "EV/";
			_scriptDirPath = assetsDirPath + "Text/";
			_seDirPath = assetsDirPath + "SE/";
			_stageAnimDirPath = assetsDirPath + "SA/";
			_voiceDirPath = assetsDirPath + "Voice/";
			// A null customs array stays null.
			_customs = customs != null ? customs.Copy() : null;
		}

		public string bgDirPath { get { return _bgDirPath; } }
		public string bgmDirPath { get { return _bgmDirPath; } }
		public string chrDirPath { get { return _chrDirPath; } }
		public string chrAnimDirPath { get { return _chrAnimDirPath; } }
		public string eventDirPath { get { return _eventDirPath; } }
		public string scriptDirPath { get { return _scriptDirPath; } }
		public string seDirPath { get { return _seDirPath; } }
		public string stageAnimDirPath { get { return _stageAnimDirPath; } }
		public string voiceDirPath { get { return _voiceDirPath; } }
		public IEnumerable<CustomResourcePath> customResourcePaths { get { return _customs.GetEnumerable(); } }
		public IEnumerable<IndexValuePair<CustomResourcePath>> indexCustomResourcePaths { get { return _customs.GetIndexValueEnumerable(); } }
		public int customCount { get { return _customs.GetCount(); } }
		public CustomResourcePath CustomResourcePathAt(int index) { return _customs.GetAt(index); }
		/// <summary>
		/// Only a null root is rejected; an empty string is accepted.
		/// </summary>
		public static ResourcePathInfo Create(string assetsDirPath, CustomResourcePath[] customs)
		{
			if(assetsDirPath == null)
			{
				Debug.LogError("assetsDirPathがnull");
				return null;
			}
			return new ResourcePathInfo(assetsDirPath, customs);
		}
	}

	/// <summary>
	/// リソース供給クラス
	/// </summary>
	/// <remarks>
	/// チェック対象
	///   バンドル
	///     キー：検索文字中の(lowerSceneKeyを除いた) 最初の:までの文字列
	///           検索文字中の \ に対応するオブジェクトの検索ファイルパスを -> で連結した文字列
	///     パス：キー:の直後から/までの文字列と、assetsDirPathの連結
	///   キー：検索文字中の(lowerSceneKeyを除いた) 最初の:までの文字列
	///   パス：直前の/(なければ:)の次から末尾までの文字列
	/// </remarks>
	public abstract class ResourceSupply
	{
		/// <summary>
		/// ロード中フラグ
		/// </summary>
		/// <remarks>リソースマップ内のアセットがいずれかロード中ならtrue</remarks>
		public abstract bool isLoading { get; }

		/// <summary>
		/// リソースの数
		/// </summary>
		public abstract int resourceCount { get; }

		/// <summary>
		/// バンドルの数
		/// </summary>
		public abstract int bundleCount { get; }

		/// <summary>
		/// keyのAssetBundleHolderの取得
		/// </summary>
		/// <param name="key">リソースマップのキー</param>
		/// <returns>リソースマップ中の指定キーの最初のAssetBundleHolder。指定がなければnull</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                → 例
		/// key:     : キー文字列中の最初の : までの文字列       → Chr_Mio:... → Chr_Mio
		/// path     : key:から/までの文字列 + assetsDirPath   →  Chr_Mio:Pat01/EyeCutIn... → Chr_Mio/Pat01 + assetsDirPath
		/// </remarks>
		public abstract AssetBundleHolder AssetBundleHolderWithKey(string bndlKey);
		/// <summary>
		/// keyのAssetBundleHolderの取得、なければ作成
		/// </summary>
		/// <param name="key">リソースマップのキー</param>
		/// <returns>指定キーのAssetBundleHolder</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                → 例
		/// key:     : キー文字列中の最初の : までの文字列       → Chr_Mio:... → Chr_Mio
		/// path     : key:から/までの文字列 + assetsDirPath   →  Chr_Mio:Pat01/EyeCutIn... → Chr_Mio/Pat01 + assetsDirPath
		/// </remarks>
		public abstract AssetBundleHolder GetCreateAssetBundleHolderWithKey(string bndlKey);
		/// <summary>
		/// リソースキーからAssetBundleHolderの取得
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>リソースマップ中の指定キーのAssetBundleHolder。指定がなければnull</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                → 例
		/// key:     : キー文字列中の最初の : までの文字列       → Chr_Mio:... → Chr_Mio
		/// path     : key:から/までの文字列 + assetsDirPath   →  Chr_Mio:Pat01/EyeCutIn... → Chr_Mio/Pat01 + assetsDirPath
		/// </remarks>
		public abstract AssetBundleHolder AssetBundleHolderWithResourceKey(string rsrcKey, ResourceType type);

		/// <summary>
		/// リソースキーのResourceHolderの取得
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>リソースマップ中の指定キーのResourceHolder。指定がなければnull</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                → 例
		/// key:     : キー文字列中の最初の : までの文字列       → Chr_Mio:... → Chr_Mio
		/// path     : key:から/までの文字列 + assetsDirPath   →  Chr_Mio:Pat01/EyeCutIn... → Chr_Mio/Pat01 + assetsDirPath
		/// </remarks>
		public abstract ResourceHolder ResourceHolderWithKey(string rsrcKey);
		/// <summary>
		/// リソースキーのResourceHolderの取得、なければ作成
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>指定キーのResourceHolder</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                → 例
		/// key:     : キー文字列中の最初の : までの文字列       → Chr_Mio:... → Chr_Mio
		/// path     : key:から/までの文字列 + assetsDirPath   →  Chr_Mio:Pat01/EyeCutIn... → Chr_Mio/Pat01 + assetsDirPath
		/// </remarks>
		public abstract ResourceHolder GetCreateResourceHolderWithKey(string rsrcKey, ResourceType rsrcType);
		/// <summary>
		/// リソースキーのResourceHolderの取得、なければ作成
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>指定キーのResourceHolder</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                        → 例
		/// keyDircーpath: : keyDirPath直下のキーファイルのパスを「/」で連結し、その後に「-」で   → Chr_Mio/Pat01/Clothes/SchoolUniform/CosPlay/Indoor:FA/EyeCutIn... → Chr_Mio/Pat01/Factory/NaturalDark
		///                        分けて分岐に使用した部分 ＋ 「:」＋「最後の/から末尾までのパス」 → 
		/// patPath     : key:から/までの文字列 + assetsDirPath   → Chr_Mio:Pat01/EyeCUtIn... → Chr_Mio/Pat01 + assetsDirPath
		/// </remarks>
		public abstract ResourceHolder GetCreateChrResourceHolder(string chrKey, string patKey, string rsrcKey);
		/// <summary>
		/// リソースキーのResourceHolderの取得、なければ作成
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>指定キーのResourceHolder</returns>
		/// <remarks>
		/// public メソッド
		///
		/// key の仕様                                → 例
		/// key:     : キー文字列中の最初の : までの文字列       → Shin:So00_000:... → So00_000
		/// path     :  key:から/までの文字列 + assetsDirPath   →  Shin:So00_000:Se/A_Se/Se0000... → So00_000/Se + assetsDirPath
		/// </remarks>
		public abstract ResourceHolder GetCreateVoiceResourceHolder(string lowerSceneKey, string rsrcKey);

		/// <summary>
		/// リソースキーのTextAssetの取得
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>リソースマップ中の指定キーのTextAsset(なければnull)</returns>
		public TextAsset TextAssetWithKey(string rsrcKey)
		{
			// Returns null when no holder exists for the key or when its resource is not a
			// TextAsset.
			var hldr = ResourceHolderWithKey(rsrcKey);
			return hldr == null ? null : hldr.textAsset;
		}
		/// <summary>
		/// リソースキーのTexture2Dの取得
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>リソースマップ中の指定キーのTextAsset(なければnull)</returns>
		public Texture2D TextureWithKey(string rsrcKey)
		{
			// Returns null when no holder exists for the key or when its resource is not a
			// Texture2D.
			var hldr = ResourceHolderWithKey(rsrcKey);
			return hldr == null ? null : hldr.texture;
		}
		/// <summary>
		/// リソースキーのAudioClipの取得
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <returns>リソースマップ中の指定キーのTextAsset(なければnull)</returns>
		public AudioClip AudioClipWithKey(string rsrcKey)
		{
			// Returns null when no holder exists for the key or when its resource is not an
			// AudioClip.
			var hldr = ResourceHolderWithKey(rsrcKey);
			return hldr == null ? null : hldr.audioClip;
		}
	}

	public class SceneResourcePreparer
	{
	}

	/// <summary>
	/// SceneResouresは重複してResourceHolderを作成しない
	/// </summary>
	public class SceneResources : ResourceSupply
	{
		/// <summary>
		/// Source of every holder. SceneResources only caches what SystemResources returns.
		/// </summary>
		private SystemResources		_sysRsrc;
		/// <summary>
		/// Each bundle is retained once when it is added, whatever the number of later lookups.
		/// ReleaseResource, ReleaseBundle and ReleaseAllResourceHolders release it.
		/// </summary>
		private Dictionary<string, AssetBundleHolder> _bndlHldrDict;
		/// <summary>
		/// Each resource holder is retained once when RegisterResourceHolder adds it.
		/// </summary>
		private Dictionary<string, ResourceHolder> _rsrcHldrDict;
		/// <summary>
		/// Set whenever a loading holder is registered and cleared lazily by the isLoading getter.
		/// </summary>
		private bool				_isLoading;
		/// <summary>
		/// Captured when the object is created, so the finalizer can post its work to it.
		/// </summary>
		private System.Threading.SynchronizationContext _syncCtxt;

		private SceneResources(SystemResources sysRsrc)
		{
			_sysRsrc = sysRsrc;
			_syncCtxt = System.Threading.SynchronizationContext.Current;
			_bndlHldrDict = new Dictionary<string, AssetBundleHolder>(16);
			_rsrcHldrDict = new Dictionary<string, ResourceHolder>(16);
		}
		/// <summary>
		/// The finalizer posts the release of the holders to the main thread, where it runs in a
		/// frame after the scene is dropped and collected.
		/// </summary>
		~SceneResources()
		{
			// With the default withSystem set to true, this also asks SystemResources to release
			// resources that are no longer used.
			_syncCtxt.Post((__) => ReleaseAllResourceHolders(), null);
		}

		public SystemResources systemResources { get { return _sysRsrc; } }

		/// <summary>
		/// ロード中フラグ
		/// </summary>
		public override bool isLoading
		{
			get
			{
				// While the flag is clear, the getter returns false without scanning. The flag is
				// cleared only after a scan finds no holder still loading.
				if(_isLoading)
				{
					foreach(var hldr in _rsrcHldrDict.Values)
					{
						if(hldr.isLoading) { return true; }
					}
				}
				_isLoading = false;
				return false;
			}
		}

		/// <summary>
		/// リソースの数
		/// </summary>
		public override int resourceCount { get { return _rsrcHldrDict.Count; } }

		/// <summary>
		/// バンドルの数
		/// </summary>
		public override int bundleCount { get { return _bndlHldrDict.Count; } }

		private delegate AssetBundleHolder BundleHolderGetter(string bndlKey);
		/// <summary>
		/// A cache hit returns the holder without retaining it. On a miss, the getter is asked and
		/// the result is stored and retained once. A null result is not cached, so the next call
		/// asks again.
		/// </summary>
		private AssetBundleHolder GetBundleHolderWithKey(string bndlKey, BundleHolderGetter getter)
		{
			if(string.IsNullOrEmpty(bndlKey))
			{
				Debug.LogError("bndlKeyがnull");
				return null;
			}
			AssetBundleHolder bndlHldr;
			if(_bndlHldrDict.TryGetValue(bndlKey, out bndlHldr))
			{
				return bndlHldr;
			}
			bndlHldr = getter(bndlKey);
			if(bndlHldr == null)
			{
				return null;
			}
			_bndlHldrDict[bndlKey] = bndlHldr;
			bndlHldr.Retain();
			return bndlHldr;
		}
		public override AssetBundleHolder AssetBundleHolderWithKey(string bndlKey) { return GetBundleHolderWithKey(bndlKey, _sysRsrc.AssetBundleHolderWithKey); }
		public override AssetBundleHolder GetCreateAssetBundleHolderWithKey(string bndlKey) { return GetBundleHolderWithKey(bndlKey, _sysRsrc.GetCreateAssetBundleHolderWithKey); }
		public override AssetBundleHolder AssetBundleHolderWithResourceKey(string rsrcKey, ResourceType type)
		{
			// Always asks SystemResources first, even for cached bundles. The bundle is retained
			// only when its key is new to this scene.
			var bndlHldr = _sysRsrc.AssetBundleHolderWithResourceKey(rsrcKey, type);
			if(bndlHldr == null)
			{
				return null;
			}
			var bndlKey = bndlHldr.key;
			if(!_bndlHldrDict.ContainsKey(bndlKey))
			{
				_bndlHldrDict[bndlKey] = bndlHldr;
				bndlHldr.Retain();
			}
			return bndlHldr;
		}
		public override ResourceHolder ResourceHolderWithKey(string rsrcKey)
		{
			if(string.IsNullOrEmpty(rsrcKey))
			{
				Debug.LogError("rsrcKeyがnull");
				return null;
			}
			ResourceHolder rsrcHldr;
			if(_rsrcHldrDict.TryGetValue(rsrcKey, out rsrcHldr))
			{
				return rsrcHldr;
			}
			rsrcHldr = _sysRsrc.ResourceHolderWithKey(rsrcKey);
			if(rsrcHldr == null)
			{
				return null;
			}
			RegisterResourceHolder(rsrcHldr);
			return rsrcHldr;
		}

		/// <summary>
		/// Stores and retains the holder, then registers the bundle of the holder and of each
		/// member of a group. RegisterBundle uses AssetBundleHolderWithKey, which retains each
		/// bundle once per scene.
		/// </summary>
		private void RegisterResourceHolder(ResourceHolder rsrcHldr)
		{
			_rsrcHldrDict[rsrcHldr.key] = rsrcHldr;
			rsrcHldr.Retain();

			if(rsrcHldr.isLoading)
			{
				_isLoading = true;
			}

			RegisterBundle(rsrcHldr);
			foreach(var hldr in rsrcHldr.resourceHolderEnumerable)
			{
				RegisterBundle(hldr);
			}
		}

		private void RegisterBundle(ResourceHolder rsrcHldr)
		{
			var bndlKey = rsrcHldr.bundleKey;
			if(bndlKey != null)
			{
				AssetBundleHolderWithKey(bndlKey);
			}
		}

		public override ResourceHolder GetCreateResourceHolderWithKey(string rsrcKey, ResourceType rsrcType)
		{
			if(string.IsNullOrEmpty(rsrcKey))
			{
				Debug.LogError("rsrcKeyがnull");
				return null;
			}
			ResourceHolder rsrcHldr;
			if(_rsrcHldrDict.TryGetValue(rsrcKey, out rsrcHldr))
			{
				return rsrcHldr;
			}
			rsrcHldr = _sysRsrc.GetCreateResourceHolderWithKey(rsrcKey, rsrcType);
			if(rsrcHldr == null)
			{
				return null;
			}
			RegisterResourceHolder(rsrcHldr);
			return rsrcHldr;
		}
		public override ResourceHolder GetCreateChrResourceHolder(string chrKey, string patKey, string rsrcKey)
		{
			if(string.IsNullOrEmpty(chrKey) || string.IsNullOrEmpty(patKey) || string.IsNullOrEmpty(rsrcKey))
			{
				Debug.LogError("chrKey、patKey、またはrsrcKeyがnull");
				return null;
			}
			ResourceHolder rsrcHldr;
			// The cache is keyed by rsrcKey alone. chrKey and patKey are used only on a miss.
			if(_rsrcHldrDict.TryGetValue(rsrcKey, out rsrcHldr))
			{
				return rsrcHldr;
			}
			rsrcHldr = _sysRsrc.GetCreateChrResourceHolder(chrKey, patKey, rsrcKey);
			if(rsrcHldr == null)
			{
				return null;
			}
			RegisterResourceHolder(rsrcHldr);
			return rsrcHldr;
		}

		public override ResourceHolder GetCreateVoiceResourceHolder(string lowerSceneKey, string rsrcKey)
		{
			// Unlike the other lookups, empty input returns null without logging.
			if(string.IsNullOrEmpty(lowerSceneKey) || string.IsNullOrEmpty(rsrcKey))
			{
				return null;
			}
			ResourceHolder rsrcHldr;
			if(_rsrcHldrDict.TryGetValue(rsrcKey, out rsrcHldr))
			{
				return rsrcHldr;
			}
			rsrcHldr = _sysRsrc.GetCreateVoiceResourceHolder(lowerSceneKey, rsrcKey);
			if(rsrcHldr == null)
			{
				return null;
			}
			RegisterResourceHolder(rsrcHldr);
			return rsrcHldr;
		}

		public ResourceHolder ReleaseResource(string rsrcKey, bool bundleReleasable)
		{
			ResourceHolder rsrcHldr;
			if(!_rsrcHldrDict.TryGetValue(rsrcKey, out rsrcHldr))
			{
				return null;
			}
			// bundleKey is read before Release, because a disposed BundleResourceHolder reports a
			// null bundleKey.
			var bndlKey = rsrcHldr.bundleKey;
			rsrcHldr.Release();
			_rsrcHldrDict.Remove(rsrcKey);
			_sysRsrc.ReleaseResourceIfUnused(rsrcKey);
			AssetBundleHolder bndlHldr;
			// The bundle is released only when at most two references remain, one of them the
			// scene's own. For example, with a count of 3 another user still holds it and the
			// bundle stays cached.
			if(bundleReleasable && bndlKey != null && _bndlHldrDict.TryGetValue(bndlKey, out bndlHldr) && (bndlHldr.refCount <= 2))
			{
				bndlHldr.Release();
				_bndlHldrDict.Remove(bndlKey);
				_sysRsrc.ReleaseBundleIfUnused(bndlKey);
			}
			return rsrcHldr;
		}

		/// <summary>
		/// Drops only the scene's reference. Unlike ReleaseResource, it does not call _sysRsrc
		/// afterwards.
		/// </summary>
		public AssetBundleHolder ReleaseBundle(string bndlKey)
		{
			AssetBundleHolder bndlHldr;
			if(!_bndlHldrDict.TryGetValue(bndlKey, out bndlHldr))
			{
				return null;
			}
			bndlHldr.Release();
			_bndlHldrDict.Remove(bndlKey);
			return bndlHldr;
		}

		/// <summary>
		/// Releases every cached holder once and clears both dictionaries, so a later call,
		/// including the one from the finalizer, releases nothing further. withSystem set to false
		/// skips the SystemResources cleanup.
		/// </summary>
		public void ReleaseAllResourceHolders(bool withSystem = true)
		{
			foreach(var hldr in _rsrcHldrDict.Values)
			{
				hldr.Release();
			}
			_rsrcHldrDict.Clear();
			foreach(var hldr in _bndlHldrDict.Values)
			{
				hldr.Release();
			}
			_bndlHldrDict.Clear();
			if(withSystem)
			{
				_sysRsrc.ReleaseUnusedResources();
			}
		}

		/// <summary>
		/// Returns null when sysRsrc is null.
		/// </summary>
		public static SceneResources Create(SystemResources sysRsrc)
		{
			if(sysRsrc == null)
			{
				Debug.Log("keyが空またはsysRsrcがnull");
				return null;
			}
			return new SceneResources(sysRsrc);
		}
	}
}
