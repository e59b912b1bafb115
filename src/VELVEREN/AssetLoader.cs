/*
 * Loads assets from an AssetBundle or from Resources and keeps the results in a list, in the order
 * their paths were added. The choice between synchronous and asynchronous loading is fixed when
 * the loader is created. AddPath and AddPaths reserve one slot per path and raise the pending
 * counter. _AddPath then either fills the slot at once or starts a request; RequestCompleted fills
 * that slot later by finding the request's position in _requests. Each filled slot lowers the
 * counter and raises the loaded delegate. isDone turns true when the counter is back to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

using Object = UnityEngine.Object;

namespace VELVEREN {

/// <summary>
/// AssetBundle、Resourcesモジュールからのリソースロードを代行するクラス。
/// ロード結果のアセットを順序を維持して保持する。
/// 同期、非同期を切り替えられる。
/// インスタンスを使いまわしたい場合は自力でClear()してください。
/// </summary>
public class AssetLoader : IEnumerable {

	///////////////////////////////////////////////////////////////////////////
	/// private メンバ variables

	List<Object> _assets;
	/// <summary>
	/// In async mode this list matches _assets index for index, with a null entry for a null path,
	/// so the position of a finished request is also the position of its asset.
	/// </summary>
	List<AsyncOperation> _requests;
	List<string> _paths;
	/// <summary>
	/// Counts loads not yet finished. It is raised before _AddPath runs and lowered when a slot is
	/// filled, so it returns to zero only when every added path is done.
	/// </summary>
	int _left;
	bool _async;
	
	private AssetLoader(bool async)
	{
		// PrepareAssets uses this flag to decide whether _requests is created.
		_async = async;
	}

	/// <summary>
	/// アセットを破棄する。二度使用する場合は、このクラスのインスタンスを生成するよりClear()で再利用する方が効率的。
	/// </summary>
	public void Clear() 
	{
		// Refusing to clear while requests are pending keeps the completion handler able to find
		// each request's slot in _requests.
		if (_left != 0) {
			Debug.LogError("ロード中にクリアすることはできない");
			return;
		}
		if (_assets != null) {
			_assets.Clear();
		}
		if (_requests != null) {
			_requests.Clear();
		}
	}

	/// <summary>
	/// ローダの処理が完了しているならtrue。
	/// </summary>
	public bool isDone 
	{
		get {
			return _left == 0;
		}
	}

	/// <summary>
	/// アセットの数
	/// </summary>
	public int assetCount {
		get {
			return _assets.GetCount();
		}
	}

	/// <summary>
	/// アセットがすべて戻っているならtrue。nullのアセットが存在するならfalse。
	/// </summary>
	public bool isAssetFilled 
	{
		get {
			// Also false before the first path is added, because the lists do not exist yet.
			if (!isDone || _assets == null) {
				return false;
			}
			foreach (var asset in _assets) {
				if (asset == null) {
					return false;
				}
			}
			return true;
		}
	}

	public Object AssetAt(int index)
	{
		return _assets.GetAt(index);
	}

	///////////////////////////////////////////////////////////////////////////
	/// foreachのサポート

	public IEnumerator GetEnumerator() 
	{
		return _assets.GetEnumerator();
	}

	/// <summary>
	/// アセットと添字のペアを返すイテレータを返す。
	/// </summary>
	public IEnumerable<IndexValuePair<Object>> GetIndexAssetEnumerable()
	{
		return _assets.GetIndexValueEnumerable();
	}

	///////////////////////////////////////////////////////////////////////////
	/// private methods

	// パスの追加処理
	void _AddPath(AssetBundle bundle, string path, int localIndex)
	{
		if (path == null) {
			if (localIndex < 0) {
				Debug.LogError("pathがnull");
			} else {
				// localIndex is -1 when called from AddPath, and the array position when called
				// from AddPaths.
				Debug.LogErrorFormat("paths[{0}]がnull", localIndex);
			}
			//AddPathやAddPathsの中ではgetterのカウントをincしてやることを忘れないこと
			var index = _assets.Count;
			_assets.Add(null);
			_paths.Add(path);
			if (_async) {
				// This placeholder keeps _requests aligned with _assets.
				_requests.Add(null);
			}
			--_left;
			
			CallLoaded(index, null);
			return;
		}

		if(_async) {
			AsyncOperation request;
			if(bundle != null) {
				request = bundle.LoadAssetAsync(path);
			} else {
				request = Resources.LoadAsync(path);
			}
			_requests.Add(request);
			_assets.Add(null);
			_paths.Add(path);

			// The request is stored in _requests before this subscription, so the handler can find
			// its slot even if it runs right away.
			request.completed += RequestCompleted;
		} else {
			Object asset;
			if(bundle != null) {
				asset = bundle.LoadAsset(path);
			} else {
				asset = Resources.Load(path);
			}
			// The count is read before Add, so the first path gets index 0.
			var index = _assets.Count;
			_assets.Add(asset);
			_paths.Add(path);
			--_left;
			
			// In sync mode the callback fires inside AddPath, before the index is returned to the
			// caller.
			CallLoaded(index, asset);
		}
	}

	// _assets、_requests、_pathsの作成処理
	void PrepareAssets()
	{
		// Later calls reuse the existing lists.
		if (_assets != null) { return; }
		_assets = new List<Object>();
		_paths = new List<string>();
		if(_async) {
			_requests = new List<AsyncOperation>();
		}
	}

	/// <summary>
	/// ロード対象に追加する。
	/// </summary>
	/// <returns>アセットの添字。</returns>
	public int AddPath(AssetBundle bundle, string path) 
	{
		PrepareAssets();
		int index = _assets.Count; // addでカウントが増えるからその前に格納しておく。
		// The counter is raised before _AddPath because the sync and null-path branches lower it
		// again right away.
		_left++;
		_AddPath (bundle, path, -1);
		return index;
	}

	/// <summary>
	/// 複数のロードを行う。pathsがnullならエラーログを出し以下の処理を中断する。
	/// </summary>
	/// <returns>最初のアセットの添字。追加が行われなかったら-1。</returns>
	public int AddPaths(AssetBundle bundle, params string[] paths) 
	{
		// For example, with 3 slots already present, adding two paths returns 3, and they fill
		// slots 3 and 4.
		int index = _assets.GetCount();
		if (paths == null) {
			Debug.LogError("pathsがnull");
			return -1;
		}
		PrepareAssets();
		// The whole batch is counted up front, so isDone stays false until its last item finishes;
		// in sync mode with 3 paths, _left is 2 during the first callback.
		_left += paths.Length;
		foreach (var item in paths.GetIndexValueEnumerable()) {
			_AddPath(bundle, item.value, item.index);
		}
		return index;
	}
	
	void RequestCompleted(AsyncOperation op)
	{
		// 使われたリクエストを調べる
		var index = _requests.IndexOf(op);
		// A request that is not in the list, for example after Clear, is ignored.
		if (index < 0) { 
			return; 
		}

		// 結果を格納
		Object asset;
		// The request type follows the branch in _AddPath: a bundle load gives AssetBundleRequest,
		// a Resources load gives ResourceRequest.
		var bundleRequest = op as AssetBundleRequest;
		if(bundleRequest != null) {
			asset = bundleRequest.asset;
		} else {
			var resourceRequest = op as ResourceRequest;
			if (resourceRequest != null) {
				asset = resourceRequest.asset;
			} else {
				asset = null;
				Debug.LogError("謎のリクエストを使用した(実装不足？)");
			}
		}
		_assets[index] = asset;

		// The handler is detached so this loader is not called again for this request.
		op.completed -= RequestCompleted;

		// イベント処理
		--_left;
		CallLoaded(index, asset);
	}

	void CallLoaded(int index, Object asset)
	{
		if (loaded != null) {
			loaded(this, index, asset);
		}
	}

	///////////////////////////////////////////////////////////////////////////
	/// インスタンス作成

	public static AssetLoader Create(bool async) 
	{
		return new AssetLoader (async);
	}
	
	///////////////////////////////////////////////////////////////////////////
	/// delegates

	public delegate void Loaded(AssetLoader loader, int index, Object asset);

	///////////////////////////////////////////////////////////////////////////
	/// public properties

	public Loaded loaded;
}
}
