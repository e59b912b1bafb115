/*
 * Holds one resource object. Assigning a new non-null value through the setter raises the shared
 * resourceLoaded callback, while the constructor, an assignment of the same reference, or an
 * assignment of null do not.
 */
namespace ADV.Resource {
	// 単独リソースのホルダー
	public abstract class SingleResourceHolder : ResourceHolder {
		// リソース
		private object _rsrc;

		// 初期化
		protected SingleResourceHolder(string key, object rsrc) : base(key)
		{
			_rsrc = rsrc;
		}

		// リソースを取得
		public override object resource {
			get { return _rsrc; }
			protected set {
				if(value == _rsrc) return;
				_rsrc = value;
				if(_rsrc != null && ResourceHolder.resourceLoaded != null) ResourceHolder.resourceLoaded(this);
			}
		}
	}
}
