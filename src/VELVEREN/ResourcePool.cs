/*
 * Stores Unity objects under string keys in one dictionary, filled either one at a time or from an
 * array of key and path pairs. Those pairs are loaded from an AssetBundle, or from Resources when
 * no bundle is given. Lookups chain from the generic and GameObject forms through a type-checked
 * form down to the plain key lookup, with optional instantiation of a copy. defaultResourcePool
 * returns a shared instance that is created on first access.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using VELVEREN;
using VELVEREN.System;

using Object = UnityEngine.Object;

namespace VELVEREN {
/// <summary>
/// 文字列をキーにリソースを貯えるクラス。
/// 
/// なおResourcesを使う場合はインスタンスをつくるよりdefaultResourcePoolを使用するとよい(simple)。
/// </summary>
public class ResourcePool {
	
	//////////////////////////////////////////////////////////////////////////
	/// private members

	static ResourcePool _default;
	
	/// <summary>
	/// Each key holds one object; storing again under the same key replaces the earlier one.
	/// </summary>
	Dictionary<string, Object> _dict;
	
	//////////////////////////////////////////////////////////////////////////
	/// initializer

	public ResourcePool()
	{
		_dict = new Dictionary<string, Object>();
	}
	
	//////////////////////////////////////////////////////////////////////////
	/// getters
	
	/// <summary>
	/// キーからオブジェクトを返す。キーがnullやオブジェクトが存在しない場合はnullを返す。
	/// </summary>
	public Object ObjectWithKey(string key) 
	{
		if (key == null) {
			return null;
		}
		Object obj;
		// On a missing key TryGetValue leaves obj null, which is returned.
		_dict.TryGetValue (key, out obj);
		return obj;
	}

	/// <summary>
	/// キーからオブジェクトを返す。キーがnull、オブジェクトが存在しない、オブジェクトの型がtypeのサブクラスでない場合はnullを返す。
	/// </summary>
	public Object ObjectWithKey(string key, Type type, bool instantiate) 
	{
		var obj = ObjectWithKey (key);
		if (obj == null) {
			return null;
		}
		// IsAssignableFrom accepts the exact type or a subclass; for example, type Object accepts
		// any stored object, while type GameObject rejects a stored Texture2D.
		if (!type.IsAssignableFrom (obj.GetType())) {
			return null;
		}
		if (instantiate) {
			// The caller receives a copy and the stored object stays unchanged.
			obj = global::UnityEngine.Object.Instantiate (obj);
		}
		return obj;
	}

	/// <summary>
	/// キーからオブジェクトを返す。キーがnull、オブジェクトが存在しない、オブジェクトの型がTのサブクラスでない場合はnullを返す。
	/// </summary>
	public T ObjectWithKey<T>(string key, bool instantiate) where T : global::UnityEngine.Object
	{
		return ObjectWithKey(key, typeof(T), instantiate) as T;
	}

	/// <summary>
	/// キーとオブジェクトを紐付ける。キーがnullやobjがnullの場合はfalse。
	/// </summary>
	public bool SetObjectWithKey(string key, Object obj) 
	{
		if (key == null || obj == null) {
			Debug.LogError("keyまたはobjがnull");
			return false;
		}
		_dict [key] = obj;
		return true;
	}

	/// <summary>
	/// キーからゲームオブジェクトを取得する。
	/// </summary>
	public GameObject GameObjectWithKey(string key, bool instantiate) 
	{
		return ObjectWithKey<GameObject> (key, instantiate);
	}
	
	/// <summary>
	/// アセットバンドルからオブジェクトを読み込む。ビルド時に含めた場合のみ。
	/// 引数のパスに該当するアセットが読み込めない場合はログ出力し、キーは登録しない。
	/// AssetBundleがnullならResourcesからの読み込みになる。
	/// パスは[キー1、パス1、キー2、パス2 ... ]のフォーマットになる。キーやパスが途中で重複した場合は最後に指定したもののみ有効に。
	/// キーやパスがnullだったり空だったり、パスに該当するアセットがない場合はエラーログ出力し、このペアは無視する。先頭から処理。
	/// パスには拡張子は付加しない。
	/// キーまたはパスがnullの場合、エラーログを出力し、このペアは無視する。
	/// </summary>
	public void LoadResources(AssetBundle assetBundle, string[] keyPathPairs)
	{
		int n = keyPathPairs.GetCount();
		if (n <= 1) {
			Debug.LogError("keyPathPairsがnullまたは要素数が1以下");
			return;
		}
		// The condition i + 1 < n drops an unpaired last element; with 5 elements, pairs (0,1) and
		// (2,3) are processed and element 4 is ignored.
		for (int i = 0; i + 1 < n; i += 2) {
			var key = keyPathPairs[i];
			var path = keyPathPairs[i + 1];
			if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path)) {
				Debug.LogErrorFormat("keyPathPair[{0}]またはkeyPathPair[{1}]が空", i, i+1);
				continue;
			}
			Object obj;
			if (assetBundle == null) {
				obj = Resources.Load(path);
			} else {
				obj = assetBundle.LoadAsset(path);
			}
			if (obj == null) {
				Debug.LogErrorFormat("keyPathPair[{0}]のパス{1}に該当するリソースが存在しない", i + 1, path);
				continue;
			}
			// Only objects that loaded are stored; a failed load leaves any earlier object under
			// that key in place.
			_dict[key] = obj;
		}
	}

	///////////////////////////////////////////////////////////////////////////
	/// 既定値のアクセッサ

	public static ResourcePool defaultResourcePool {
		get {
			if (_default == null) {
				_default = new ResourcePool();
			}
			return _default;
		}
	}

}
}
