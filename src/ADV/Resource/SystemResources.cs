/*
 * Caches asset bundle holders and resource holders by key, creating missing ones through an
 * IResourcePreparer and calling Retain once when each is stored. The constructor installs its
 * ResourceLoaded method as the static ResourceHolder callback, so every holder that receives a
 * resource gets the current texture filter mode applied; ReflectGamePreferences reapplies a
 * changed mode to textures already held. The release methods drop holders whose refCount is 1 or
 * less and keep the rest. Instances are built only through Create, which refuses a null preparer.
 */
using UnityEngine;
using System.Collections.Generic;
using VELVEREN.System.Collections.Generic;
using ADV.Data;

namespace ADV.Resource {
	// システムリソース
	public class SystemResources : ResourceSupply {
		// アセットバンドル保持コレクション
		private Dictionary<string, AssetBundleHolder> _bndlHldrDict;
		// リソース保持コレクション
		private Dictionary<string, ResourceHolder> _rsrcHldrDict;
		// リソース構築用デリゲーター
		private IResourcePreparer _preparer;
		// ロード中かどうか
		private bool _isLoading;
		// テクスチャのフィルターモード
		private FilterMode _filterMode = FilterMode.Bilinear;

		// プライベートの初期化
		private SystemResources(IResourcePreparer preparer)
		{
			_bndlHldrDict = new Dictionary<string, AssetBundleHolder>(16);
			_rsrcHldrDict = new Dictionary<string, ResourceHolder>(16);
			// The callback is a static field, so creating another instance replaces this one's
			// handler for all holders.
			ResourceHolder.resourceLoaded = new ResourceHolder.ResourceLoaded(ResourceLoaded);
			_preparer = preparer;
		}

		private void ResourceLoaded(ResourceHolder hldr)
		{
			var rsrc = hldr.resource;
			if(rsrc == null) return;
			var tex = rsrc as Texture2D;
			if(tex != null) tex.filterMode = _filterMode;
		}

		// リソースの構築デリゲーター
		public IResourcePreparer resourcePreparer { get { return _preparer; } }

		// ロード中かどうか
		public override bool isLoading {
			get {
				// The flag is set only when a newly created holder was loading. The getter then
				// scans the resource holders (not the bundles) and clears the flag once none is
				// loading, so later calls return false without scanning.
				if(!_isLoading) return false;
				foreach(var hldr in _rsrcHldrDict.Values) {
					if(hldr.isLoading) return true;
				}
				_isLoading = false;
				return false;
			}
		}

		// リソースの数
		public override int resourceCount { get { return _rsrcHldrDict.Count; } }

		// アセットバンドルの数
		public override int bundleCount { get { return _bndlHldrDict.Count; } }

		// テクスチャのフィルターモード
		public FilterMode filterMode { get { return _filterMode; } }

		// アセットバンドルハンドラーを取得
		public override AssetBundleHolder AssetBundleHolderWithKey(string bndlKey)
		{
			if(string.IsNullOrEmpty(bndlKey)) {
				Debug.LogError("bndlKeyが空");
				return null;
			}
			AssetBundleHolder hldr;
			_bndlHldrDict.TryGetValue(bndlKey, out hldr);
			return hldr;
		}

		// アセットバンドルハンドラーを構築
		public override AssetBundleHolder GetCreateAssetBundleHolderWithKey(string bndlKey)
		{
			if(string.IsNullOrEmpty(bndlKey)) {
				Debug.LogError("bndlKeyが空");
				return null;
			}
			AssetBundleHolder hldr;
			// Missing holders are created and stored; a null from the preparer is returned but not
			// cached, so the next call asks the preparer again.
			if(!_bndlHldrDict.TryGetValue(bndlKey, out hldr)) {
				hldr = _preparer.CreateAssetBundleHolder(bndlKey);
				if(hldr != null) {
					_bndlHldrDict[bndlKey] = hldr;
					hldr.Retain();
				}
			}
			return hldr;
		}

		// リソースハンドラーを取得
		public override ResourceHolder ResourceHolderWithKey(string rsrcKey)
		{
			if(string.IsNullOrEmpty(rsrcKey)) {
				Debug.Log("rsrcKeyが空");
				return null;
			}
			ResourceHolder hldr;
			_rsrcHldrDict.TryGetValue(rsrcKey, out hldr);
			return hldr;
		}

		// リソースハンドラーを構築
		public override ResourceHolder GetCreateResourceHolderWithKey(string rsrcKey, ResourceType rsrcType)
		{
			if(string.IsNullOrEmpty(rsrcKey)) {
				Debug.Log("rsrcKeyが空");
				return null;
			}
			ResourceHolder hldr;
			if(!_rsrcHldrDict.TryGetValue(rsrcKey, out hldr)) {
				hldr = _preparer.CreateResourceHolder(this, rsrcKey, rsrcType);
				if(hldr != null) {
					_rsrcHldrDict[rsrcKey] = hldr;
					hldr.Retain();
					// Character and voice holders below set this flag the same way, so isLoading
					// waits for them too.
					if(hldr.isLoading) _isLoading = true;
				}
			}
			return hldr;
		}

		// キャラリソースハンドラーを構築
		public override ResourceHolder GetCreateChrResourceHolder(string chrKey, string patKey,
																  string rsrcKey)
		{
			if(string.IsNullOrEmpty(chrKey) || string.IsNullOrEmpty(patKey) || string.IsNullOrEmpty(rsrcKey)) {
				Debug.LogError("chrKey、patKey、またはrsrcKeyがnull");
				return null;
			}
			// An existing holder is found by rsrcKey alone; chrKey and patKey are used only when a
			// new holder is created.
			var hldr = ResourceHolderWithKey(rsrcKey);
			if(hldr != null) return hldr;
			hldr = _preparer.CreateChrResourceHolder(this, chrKey, patKey, rsrcKey);
			if(hldr != null) {
				_rsrcHldrDict[rsrcKey] = hldr;
				hldr.Retain();
				if(hldr.isLoading) _isLoading = true;
			}
			return hldr;
		}

		// ボイスリソースハンドラーを構築
		public override ResourceHolder GetCreateVoiceResourceHolder(string lowerSceneKey, string rsrcKey)
		{
			if(string.IsNullOrEmpty(lowerSceneKey) || string.IsNullOrEmpty(rsrcKey)) {
				Debug.LogError("lowerSceneKeyまたはrsrcKeyがnull");
				return null;
			}
			// As with characters, lowerSceneKey matters only when no holder exists yet for
			// rsrcKey.
			var hldr = ResourceHolderWithKey(rsrcKey);
			if(hldr != null) return hldr;
			hldr = _preparer.CreateVoiceResourceHolder(this, lowerSceneKey, rsrcKey);
			if(hldr != null) {
				_rsrcHldrDict[rsrcKey] = hldr;
				hldr.Retain();
				if(hldr.isLoading) _isLoading = true;
			}
			return hldr;
		}

		// リソースキー、およびリソースタイプからアセットバンドルハンドラーを取得
		public override AssetBundleHolder AssetBundleHolderWithResourceKey(string rsrcKey,
																		   ResourceType type)
		{
			// Only looks up the bundle key that the preparer maps to; returns null if that bundle
			// holder was never created here.
			string bndlKey = _preparer.AssetBundleKeyWithResourceKey(rsrcKey, type);
			AssetBundleHolder hldr;
			_bndlHldrDict.TryGetValue(bndlKey, out hldr);
			return hldr;
		}

		// 未使用のリソースを解放
		public void ReleaseResourceIfUnused(string rsrcKey)
		{
			if(rsrcKey == null) return;
			ResourceHolder hldr;
			if(!_rsrcHldrDict.TryGetValue(rsrcKey, out hldr)) return;
			// A refCount above 1 keeps the holder; at 1 or less, it is released and dropped from
			// the collection.
			if(hldr.refCount > 1) return;
			hldr.Release();
			_rsrcHldrDict.Remove(rsrcKey);
		}

		// 未使用のアセットバンドルを解放
		public void ReleaseBundleIfUnused(string bndlKey)
		{
			if(bndlKey == null) return;
			AssetBundleHolder hldr;
			if(!_bndlHldrDict.TryGetValue(bndlKey, out hldr)) return;
			if(hldr.refCount > 1) return;
			hldr.Release();
			_bndlHldrDict.Remove(bndlKey);
		}

		// 未使用のリソースをすべて解放
		public void ReleaseUnusedResources()
		{
			string[] keys;
			ResourceHolder rh;
			AssetBundleHolder bh;
			// The keys are copied to an array first because removing entries while enumerating a
			// Dictionary throws; resources are released before bundles.
			keys = DictionaryTool.CreateKeyArray(_rsrcHldrDict);
			foreach(string key in keys) {
				rh = _rsrcHldrDict[key];
				if(rh.refCount > 1) continue;
				rh.Release();
				_rsrcHldrDict.Remove(key);
			}
			keys = DictionaryTool.CreateKeyArray(_bndlHldrDict);
			foreach(string key in keys) {
				bh = _bndlHldrDict[key];
				if(bh.refCount > 1) continue;
				bh.Release();
				_bndlHldrDict.Remove(key);
			}
		}

		private static FilterMode ConvertFilterMode(GamePreferences.TextureFilterMode filterMode)
		{
			switch(filterMode) {
			case GamePreferences.TextureFilterMode.Point: return FilterMode.Point;
			case GamePreferences.TextureFilterMode.Bilinear: return FilterMode.Bilinear;
			case GamePreferences.TextureFilterMode.Trilinear: return FilterMode.Trilinear;
			}
			// Unlisted preference values fall back to Bilinear, the same as the initial mode.
			return FilterMode.Bilinear;
		}

		// 各リソース類にゲーム環境設定を反映
		public void ReflectGamePreferences()
		{
			var newFltrMode = ConvertFilterMode(Settings.settings.gamePreferences.textureFilterMode);
			// Textures that arrive later get the new mode through ResourceLoaded, so only the ones
			// held now need updating here.
			if(newFltrMode == _filterMode) return;
			_filterMode = newFltrMode;
			foreach(var r in _rsrcHldrDict.Values) {
				var tex = r.texture;
				if(tex == null) continue;
				tex.filterMode = _filterMode;
			}
		}

		// 初期化
		public static SystemResources Create(IResourcePreparer preparer)
		{
			if(preparer == null) {
				Debug.LogError("_preparerがnull");
				return null;
			}
			return new SystemResources(preparer);
		}
	}
}
