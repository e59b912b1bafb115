/*
 * Walks a parsed tree made of Dictionary<string,object> and List<object> nodes whose leaves are
 * bool, long, double, string, byte[] or Date, and reads typed values so the caller does not cast.
 * Init sets a root. The Push methods step into a child dictionary or array by key or by index, and
 * Pop steps back out. A list of StackItem records holds that path, and its last entry is the
 * position that every lookup and Create call reads from. Single reads go through ObjectForKey or
 * ObjectAtIndex, which remember the last object found, so a type check followed by a read of the
 * same slot costs one lookup. Missing items and failed conversions return the caller's default,
 * and most errors are logged only when verbose is on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

namespace VELVEREN.Data
{
    /// <summary>
    /// Subclasses must supply style and may override ObjectForKeyInEach and ObjectAtIndexInEach to
    /// change how a raw child is fetched; navigation, caching and conversion are all done here.
    /// </summary>
    public abstract class ObjectTreeAccessor
    {
        /// <summary>
        /// Defaults for the optional dflt parameters of the typed getters: the reference types
        /// default to null and the numbers to zero.
        /// </summary>
        const bool DEFAULT_BOOL = false;
        const byte[] DEFAULT_DATA = null;
        const Date DEFAULT_DATE = null;
        const long DEFAULT_INT = 0;
        const double DEFAULT_REAL = 0;
        const string DEFAULT_STRING = null;

        /// <summary>
        /// Format tag that a subclass reports through style; no code in this class branches on it.
        /// </summary>
        public enum Style : byte
        {
            JSON = 0,
            PropertyList,
        }

        /// <summary>
        /// Tags returned by DataTypeForKey and DataTypeAtIndex. GetDataTypeCommon maps each
        /// container or leaf type to one of these, and Nil covers both a null item and any type the
        /// table does not know.
        /// </summary>
        public enum DataType : byte
        {
            Nil = 0,
            Array,
            Bool,
            Date,
            Data,
            Dict,
            Int,
            Real,
            String,
        }

        /// <summary>
        /// Wraps a DateTime so that date leaves have their own reference type. GetDataTypeCommon
        /// and GetDateCommon recognise only this wrapper, so a bare DateTime stored in the tree is
        /// not treated as a date.
        /// </summary>
        public class Date
        {
            DateTime _dateTime;
            public DateTime dateTime { get { return _dateTime; } }
            public Date( DateTime dateTime )
            {
                _dateTime = dateTime;
            }
        }

        /// <summary>
        /// One level of the navigation path. Only one of dictionary or array is expected to be set,
        /// and key or index records how this level was reached from its parent, for use by
        /// GetPlacePath. Items are pooled and reused, so Init overwrites every field rather than
        /// relying on a constructor.
        /// </summary>
        protected class StackItem
        {
            Dictionary<string,object> _dict;
            List<object> _array;
            string _key;
            int _index;

            /// <summary>
            /// Returns this so that a pooled or newly made item can be filled and used in one
            /// expression, as in PrepareStackItem().Init(...).
            /// </summary>
            public StackItem Init( string key,
                                   int index,
                                   Dictionary<string,object> dict,
                                   List<object> array )
            {
                _dict = dict;
                _array = array;
                _key = key;
                _index = index;
                return this;
            }

            public bool isDictionary { get { return (_dict != null); } }
            public bool isArray { get { return (_array != null); } }
            public Dictionary<string,object> dictionary { get { return _dict; } }
            public List<object> array { get { return _array; } }
            public string key { get { return _key; } }
            public int index { get { return _index; } }
            /// <summary>
            /// The root item has a null key and index -1, and items reached by index have a null
            /// key, so this shows the key when there is one and the number otherwise.
            /// </summary>
            public string placeText { get { return (_key != null)? _key: _index.ToString(); } }
            /// <summary>
            /// Gives zero when neither container is set.
            /// </summary>
            public int count
            {
                get
                {
                    if ( _dict != null ) return _dict.Count;
                    if ( _array != null ) return _array.Count;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Both statics are shared by every instance and every subclass. _typeDict is built on
        /// first use. _stackItemBuf collects the StackItem objects released by Pop and Init so that
        /// later pushes can reuse them.
        /// </summary>
        private static Dictionary<Type,DataType> _typeDict;
        private static Stack<StackItem> _stackItemBuf;
        /// <summary>
        /// The path from the root (element 0) to the current position (last element). After Init
        /// and after each push or pop, _currentStackItem is that last element.
        /// </summary>
        List<StackItem> _stack = null;
        StackItem _currentStackItem = null;
        bool _verbose = false;
        /// <summary>
        /// One-slot cache of the last non-null object returned by ObjectForKey or ObjectAtIndex,
        /// together with the key or index it came from; a null key or an index of -1 marks the side
        /// not in use. It is cleared whenever the position changes, because a key or index only has
        /// meaning inside one container.
        /// </summary>
        object _currentObj = null;
        string _currentKey = null;
        int _currentIndex = 0;

        /// <summary>
        /// Plumbing for the generic Create helpers. The creaters allocate a result sized to a known
        /// count. A Getter converts one raw item, taking a default and a copy flag, and only the
        /// byte[] getter reads that flag.
        /// </summary>
        private delegate T Converter<T>( object obj );
        private delegate T[] ArrayCreater<T>( int count );
        private delegate Dictionary<string,T> DictCreater<T>( int count );
        private delegate T Getter<T>( object obj, T dflt, bool copyNeeded );

        /// <summary>
        /// The stack starts empty, so most accessors need Init(object) to set a root first.
        /// </summary>
        protected ObjectTreeAccessor()
        {
            _stack = new List<StackItem>(4);
        }

        public abstract Style style { get; }

        /// <summary>
        /// Reuses a pooled item when one is available and allocates otherwise. The pool can be null
        /// if nothing has been released yet or if ClearStatic has run.
        /// </summary>
        private StackItem PrepareStackItem()
        {
            if ( _stackItemBuf == null || _stackItemBuf.Count == 0 )
            {
                return new StackItem();
            }
            return _stackItemBuf.Pop();
        }

        /// <summary>
        /// Creates the shared pool on the first release.
        /// </summary>
        private void ReleaseStackItem( StackItem stackItem )
        {
            if ( _stackItemBuf == null ) _stackItemBuf = new Stack<StackItem>(4);
            _stackItemBuf.Push( stackItem );
        }

        /// <summary>
        /// Records the object just fetched by key. Setting the index to -1 keeps a later lookup by
        /// any valid index from matching this entry.
        /// </summary>
        private void RegisterCurrentObj( string key, object obj )
        {
            _currentObj = obj;
            _currentKey = key;
            _currentIndex = -1;
        }

        /// <summary>
        /// Records the object just fetched by index. Setting the key to null keeps a later lookup
        /// by any non-null key from matching this entry.
        /// </summary>
        private void RegisterCurrentObj( int index, object obj )
        {
            _currentObj = obj;
            _currentKey = null;
            _currentIndex = index;
        }

        private void ClearCurrentObj()
        {
            _currentObj = null;
            _currentKey = null;
            _currentIndex = -1;
        }

        /// <summary>
        /// Returns every item on the old stack to the pool before pushing a fresh root item, so
        /// re-initialising on a new tree reuses them. One of dict or array is expected to be
        /// non-null.
        /// </summary>
        protected void Init( Dictionary<string,object> dict, List<object> array )
        {
            while( _stack.Count > 0 )
            {
                ReleaseStackItem( _stack.RemoveLast() );
            }
            _currentStackItem = PrepareStackItem().Init( null, -1, dict, array );
            _stack.Add( _currentStackItem );
            ClearCurrentObj();
        }

/** Accessorを初期化する

@param root ヌル、辞書、配列の何れか

@return うまく初期化されたらtrue

ルートが辞書ならそのキーにアクセスできる初期状態、ルートが配列なら、その要素にアクセスできる初期状態になる
 */
        public virtual bool Init( object root )
        {
            // The root must be one of the two container types the accessor walks. A
            // Dictionary<string,object> is tried first, then a List<object>.
            if ( root != null )
            {
                Dictionary<string,object> dict = root as Dictionary<string,object>;
                if ( dict != null )
                {
                    Init( dict, null );
                    return true;
                }

                List<object> array = root as List<object>;
                if ( array != null )
                {
                    Init( null, array );
                    return true;
                }
            }

            // Reached for a null root or any other type. This error is logged whether or not
            // verbose is on, and any previous position is left in place because the stack is not
            // touched.
            Debug.LogError( "rootがオブジェクト辞書、またはオブジェクト配列ではない" );
            return false;
        }

        protected void LogErrorSimple( string msg )
        {
            // Shorthand for messages that carry no place path; nothing is logged unless verbose is
            // on.
            if ( ! _verbose ) return;
            Debug.LogError( msg );
        }

/** Accessorの状態を初期化する
 */
        public void Clear()
        {
            // Unlike Init, the removed items are dropped rather than returned to the pool.
            // Afterwards the accessor has no position until Init is called again.
            _stack.Clear();
            _currentStackItem = null;
            ClearCurrentObj();
        }

/** 内部で持っている静的データを削除する

 ほぼ必要ないが、複数ドメインで使うアプリケーションでガベージを残したくない時に使う
 */
        public void ClearStatic()
        {
            // Only resets the shared statics, and this affects every instance, not just this one.
            // Both are rebuilt on demand: the pool on the next release and the type table on the
            // next GetDataTypeCommon call.
            _stackItemBuf = null;
            _typeDict = null;
        }

/** エラーを検出したとき、ログ表示するか

@param v ログ表示するならtrue
 */
        public bool verbose
        {
            get { return _verbose; }
            set { _verbose = value; }
        }

/** アイテム取得位置を特定するのに使うテキストを作る

@return 取得位置を示すテキスト
 */
        protected string GetPlacePath()
        {
            // Element 0 is the root, which was not reached by any key or index, so it adds
            // nothing. The first child adds its key or index with no separator, and deeper levels
            // add ':' first. For a root dictionary, then key "items", then index 2, the result is
            // "items:2"; at the root it is empty.
            string text = "";
            foreach( var pair in _stack.GetIndexValueEnumerable() )
            {
                StackItem stackItem = pair.value;
                switch( pair.index )
                {
                case 0:
                    break;

                case 1:
                    text += stackItem.placeText;
                    break;

                default:
                    text += ":" + stackItem.placeText;
                    break;
                }
            }
            return text;
        }

/** 現在の取得位置が辞書か

@return 現在の取得位置が辞書ならtrue
 */
        public bool isCurrentDictionary
        {
            get
            {
                // False before Init and after Clear.
                if ( _currentStackItem == null ) return false;
                return (_currentStackItem.dictionary != null);
            }
        }

/** 現在の取得位置が配列か

@return 現在の取得位置が配列ならtrue
 */
        public bool isCurrentArray
        {
            get
            {
                // False before Init and after Clear, and false at a dictionary position.
                if ( _currentStackItem == null ) return false;
                return (_currentStackItem.array != null);
            }
        }

/** 現在の取得位置のアイテム数

@return 現在の取得位置の辞書または配列のアイテム数
 */
        public int count
        {
            get
            {
                // Zero before Init and after Clear.
                if ( _currentStackItem == null ) return 0;
                return _currentStackItem.count;
            }
        }

/** 現在の取得位置にキーのアイテムが存在するか

@param key 調べたいキー

@return 現在の取得位置に同キーのアイテムが存在すればtrue

 アイテムが存在する何てobjectではnullでもアイテムが存在するかもしれないので、こんなメソッドを作る羽目になった。
 */
        public bool IsExistsObjectForKey(string key)
        {
            // A null key would make ContainsKey throw, so it is answered false before that call.
            // Array positions also give false.
            if ( _currentStackItem == null || key == null ) return false;
            Dictionary<string,object> dict = _currentStackItem.dictionary;
            if ( dict == null ) return false;
            return dict.ContainsKey( key );
        }

/** 現在の辞書位置のアイテムを得る

@param key 取り出すアイテムのキー

@return 取得したアイテム
 */
        private object ObjectForKey( string key )
        {
            // Returns the cached object when this key was the last one fetched at this level, so
            // DataTypeForKey followed by a typed read of the same key does one dictionary lookup.
            // A null result is never cached, so an item stored as null is looked up again on every
            // call.
            if ( _currentObj != null && String.Equals( key, _currentKey ) ) return _currentObj;

            object obj = ObjectForKeyInEach( key );
            if ( obj == null ) return null;
            RegisterCurrentObj( key, obj );

            return obj;
        }

/** 現在の辞書位置のアイテムを得る、各方式個別処理

@param key 取り出すアイテムのキー

@return 取得したアイテム
 */
        protected virtual object ObjectForKeyInEach( string key )
        {
            // Virtual so that a subclass can change how a child is read. This default indexes the
            // current dictionary directly.
            if ( _currentStackItem == null ) return null;
            Dictionary<string,object> dict = _currentStackItem.dictionary;
            if ( dict == null )
            {
                if ( _verbose )
                {
                    Debug.LogErrorFormat( "辞書にいないのにキーでアイテムを得ようとした\n{0}", GetPlacePath() );
                }
                return null;
            }

            object obj;
            // Both a missing key and a null key make the indexer throw, and both end as a null
            // result. Callers therefore cannot tell a missing key from a stored null here and need
            // IsExistsObjectForKey for that.
            try
            {
                obj = dict[key];
            }
            catch( Exception )
            {
                obj = null;
                if ( _verbose )
                {
                    Debug.LogErrorFormat( "キー\"{0}\"の辞書アイテムは存在しない\n{1}", key, GetPlacePath() );
                }
            }

            return obj;
        }

/** 現在の配列位置のアイテムを得る

@param index 取り出すアイテムのインデックス

@return 取得したアイテム
 */
        protected object ObjectAtIndex( int index )
        {
            // Uses the same one-slot cache as ObjectForKey, matched by index. GetArrayCommon reads
            // elements through this method, so after it builds an array the cache holds the last
            // non-null element.
            if ( _currentObj != null && index == _currentIndex ) return _currentObj;

            object obj = ObjectAtIndexInEach( index );
            if ( obj == null ) return null;
            RegisterCurrentObj( index, obj );

            return obj;
        }

/** 現在の配列位置のアイテムを得る、個別方式処理

@param index 取り出すアイテムのインデックス

@return 取得したアイテム
 */
        protected virtual object ObjectAtIndexInEach( int index )
        {
            // Default read from the current array; a subclass may override it.
            if ( _currentStackItem == null ) return null;
            List<object> array = _currentStackItem.array;
            if ( array == null )
            {
                if ( _verbose )
                {
                    Debug.LogErrorFormat( "配列ではないのにインデックスでアイテムを得ようとした\n{0}", GetPlacePath() );
                }
                return null;
            }

            // A negative index, or one at or past Count, throws ArgumentOutOfRangeException, which
            // is turned into a null result.
            try
            {
                return array[index];
            }
            catch( Exception )
            {
                if ( _verbose )
                {
                    Debug.LogErrorFormat( "インデックス\"{0}\"の配列アイテムは存在しない\n{1}", index, GetPlacePath() );
                }
                return null;
            }
        }

        private static DataType GetDataTypeCommon( object obj )
        {
            // Fills a local table and only then stores it in the shared static, so no partly built
            // table is ever assigned.
            if ( _typeDict == null )
            {
                var typeDict = new Dictionary<Type,DataType>();
                typeDict.Add( typeof(List<object>), DataType.Array );
                typeDict.Add( typeof(bool), DataType.Bool );
                typeDict.Add( typeof(byte[]), DataType.Data );
                typeDict.Add( typeof(Date), DataType.Date );
                typeDict.Add( typeof(Dictionary<string,object>), DataType.Dict );
                typeDict.Add( typeof(long), DataType.Int );
                typeDict.Add( typeof(double), DataType.Real );
                typeDict.Add( typeof(string), DataType.String );
                _typeDict = typeDict;
            }

            DataType dt;
            if ( obj == null )
            {
                dt = DataType.Nil;
            }
            else
            {
                // The lookup uses the exact runtime type, so a boxed int or float is neither Int
                // nor Real. Anything not in the table is logged whether or not verbose is on, and
                // is reported as Nil, the same as a null item.
                Type type = obj.GetType();
                if ( ! _typeDict.TryGetValue(type,out dt) )
                {
                    Debug.LogErrorFormat( "謎のタイプ{0}", type );
                    dt = DataType.Nil;
                }
            }
            return dt;
        }

/** 現在の辞書位置にあるアイテムの型を得る

@param key 取得するアイテムのキー

@return 現在の辞書位置アイテムのデータ型
 */
        public DataType DataTypeForKey( string key )
        {
            // Also fills the one-slot cache, so a typed read of the same key right after this
            // reuses the object without a second lookup.
            object obj = ObjectForKey( key );
            return GetDataTypeCommon( obj );
        }

/** 現在の配列位置にあるアイテムの型を得る

@param index 取得するアイテムのインデックス

@return 現在の配列位置アイテムのデータ型
 */
        public DataType DataTypeAtIndex( int index )
        {
            // Also fills the one-slot cache for this index.
            object obj = ObjectAtIndex( index );
            return GetDataTypeCommon( obj );
        }

/** 現在の辞書のキー一覧を得る

@return 現在の辞書にあるキー一覧
 */
        public Dictionary<string,object>.KeyCollection keys
        {
            get
            {
                // Needs Init to have run, because _currentStackItem is read without a null check.
                // At an array position the result is null. Otherwise it is the live key view of
                // the underlying dictionary, which changes if that dictionary changes.
                Dictionary<string,object> dict = _currentStackItem.dictionary;
                if ( dict == null ) return null;
                return dict.Keys;
            }
        }

/** 現在の取得位置にある辞書が持っているキーの一覧を配列にして返す

@return キー配列
 */
        public string[] CreateKeyArray()
        {
            // Has the same precondition as keys and also returns null at an array position.
            Dictionary<string,object> dict = _currentStackItem.dictionary;
            if ( dict == null ) return null;
            return dict.CreateKeyArray<string,object>();
        }

        private bool PushDictCommon( object obj, string key, int index )
        {
            // A null child means the lookup already failed, and logged when verbose, so this
            // returns false without a second message.
            if ( obj == null ) return false;

            Dictionary<string,object> dict = obj as Dictionary<string,object>;
            if ( dict == null )
            {
                if ( _verbose )
                {
                    if ( key != null )
                    {
                        Debug.LogErrorFormat( "キー({0})は辞書ではない\n{1}", key, GetPlacePath() );
                    }
                    else
                    {
                        Debug.LogErrorFormat( "インデックス({0})は辞書ではない\n{1}", index, GetPlacePath() );
                    }
                }
                return false;
            }

            // The new level stores the key, or the index with a null key, so GetPlacePath can name
            // it. The cache is cleared because it belonged to the parent level.
            _currentStackItem = PrepareStackItem().Init( key, index, dict, null );
            _stack.Add( _currentStackItem );
            ClearCurrentObj();
            return true;
        }

        private bool PushArrayCommon( object obj, string key, int index )
        {
            // Follows the same flow as PushDictCommon. When the child is not a list, the log also
            // shows the type name of what was found.
            if ( obj == null ) return false;

            List<object> array = obj as List<object>;
            if ( array == null )
            {
                if ( _verbose )
                {
                    if ( key != null )
                    {
                        Debug.LogErrorFormat( "キー({0})は配列ではない\n{1}({2})", key, GetPlacePath(), obj.GetType().Name  );
                    }
                    else
                    {
                        Debug.LogErrorFormat( "インデックス({0})は配列ではない\n{1}({2})", index, GetPlacePath(), obj.GetType().Name );
                    }
                }
                return false;
            }

            _currentStackItem = PrepareStackItem().Init( key, index, null, array );
            _stack.Add( _currentStackItem );
            ClearCurrentObj();
            return true;
        }

/** キーで辞書の中に入る

@param key 入りたい辞書のキー

@return 入れたら真、存在しなかったり辞書でなかったりしたら偽
 */
        public bool PushDictionaryForKey( string key )
        {
            object obj = ObjectForKey( key );
            return PushDictCommon( obj, key, -1 );
        }

/** キーで辞書の中に入る、そのキーが存在すればだけ

@param key 入りたい辞書のキー

@return 入れたら真、存在しなかったり辞書でなかったりしたら偽
 */
        public bool PushDictionaryForKeyIfExists( string key )
        {
            // Checking first avoids the missing-key error that ObjectForKeyInEach would log when
            // verbose. An existing key whose value is null still returns false, in PushDictCommon.
            if ( ! IsExistsObjectForKey( key ) ) return false;
            return PushDictionaryForKey( key );
        }

/** キーで配列の中に入る

@param key 入りたい配列のキー

@return 入れたら真、存在しなかったり配列でなかったりしたら偽
 */
        public bool PushArrayForKey( string key )
        {
            object obj = ObjectForKey( key );
            return PushArrayCommon( obj, key, -1 );
        }

/** キーで配列の中に入る、そのキーが存在すればだけ

@param key 入りたい配列のキー

@return 入れたら真、存在しなかったり配列でなかったりしたら偽
 */
        public bool PushArrayForKeyIfExists( string key )
        {
            // Uses the same existence guard as PushDictionaryForKeyIfExists.
            if ( ! IsExistsObjectForKey( key ) ) return false;
            return PushArrayForKey( key );
        }

/** インデックスで辞書の中に入る

@param index 入りたい辞書のインデックス

@return 入れたら真、存在しなかったら偽
 */
        public bool PushDictionaryAtIndex( int index )
        {
            object obj = ObjectAtIndex( index );
            // Passing a null key marks this level as reached by index in the place path.
            return PushDictCommon( obj, null, index );
        }

/** インデックスで配列の中に入る

@param index 入りたい配列のインデックス

@return 入れたら真、存在しなかったら偽
 */
        public bool PushArrayAtIndex( int index )
        {
            object obj = ObjectAtIndex( index );
            return PushArrayCommon( obj, null, index );
        }

/** 入れ子になった辞書や配列から直近の入り口に戻る

@return 戻れたら真、辞書や配列の階層一番上から、さらに戻ろうとしたら偽
 */
        public bool Pop()
        {
            // A count of 1 means only the root is left, and the root is never popped. A count of 0
            // means Init has not run or Clear was called.
            switch( _stack.Count )
            {
            case 0:
                LogErrorSimple( "初期化されていない" );
                return false;

            case 1:
                LogErrorSimple( "Popしすぎている" );
                return false;
            }

            // The removed item goes back to the shared pool and the parent becomes current again.
            // The cache is cleared because it belonged to the child.
            ReleaseStackItem( _stack.RemoveLast() );
            _currentStackItem = _stack.GetLast();
            ClearCurrentObj();
            return true;
        }

        private static bool GetValueCommon<T>( object obj,
                                               Converter<T> cvtr,
                                               out T value,
                                               T dflt )
        {
            bool success;
            // Returns false with the default both for a null item and when the converter throws,
            // for example Convert.ToInt64 on "abc" (FormatException) or on 1e30
            // (OverflowException). The out value is assigned on every path.
            if ( obj == null )
            {
                value = dflt;
                success = false;
            }
            else
            {
                try
                {
                    value = (T)cvtr( obj );
                    success = true;
                }
                catch( Exception )
                {
                    value = dflt;
                    success = false;
                }
            }

            return success;
        }

        private void GetValueError( string key, Type type )
        {
            Debug.LogErrorFormat( "キー{0}の値をタイプ{1}で取得することはできない\n{2}", key, type, GetPlacePath() );
        }
        
        private T GetValueCommon<T>( object obj,
                                     Converter<T> cvtr,
                                     string key, T dflt )
        {
            if ( obj == null ) return dflt;

            T value;
            if ( ! GetValueCommon<T>( obj, cvtr, out value, dflt ) )
            {
                if ( _verbose ) GetValueError( key, typeof(T) );
            }

            return value;
        }

        private void GetValueError( int index, Type type )
        {
            Debug.LogErrorFormat( "インデックス{0}の値をタイプ{1}で取得することはできない\n{2}", index, type, GetPlacePath() );
        }
        
        private T GetValueCommon<T>( object obj,
                                     Converter<T> cvtr,
                                     int index, T dflt )
        {
            if ( obj == null ) return dflt;

            T value;
            if ( ! GetValueCommon<T>( obj, cvtr, out value, dflt ) )
            {
                if ( _verbose ) GetValueError( index, typeof(T) );
            }

            return value;
        }

        private Dictionary<string,T> GetDictCommon<T>( Getter<T> gtr, DictCreater<T> ctr, T dflt, bool copyNeeded )
        {
            // Needs Init, because the current item is not null-checked. At an array position this
            // logs, when verbose, and returns null.
            if ( ! _currentStackItem.isDictionary )
            {
                LogErrorSimple( "取得位置が辞書ではない" );
                return null;
            }

            // Sizes the result to the source count so it does not grow while being filled.
            int count = _currentStackItem.count;
            Dictionary<string,T> dict = ctr( count );

            foreach( var pair in _currentStackItem.dictionary )
            {
                // Each key of the source is copied across. An item that is null or fails to
                // convert gets dflt rather than being left out. Values are read directly, not
                // through ObjectForKey, so the cache is left as it was.
                dict[pair.Key] = gtr( pair.Value, dflt, copyNeeded );
            }

            return dict;
        }

        private Dictionary<string,T> GetDictCommonForKey<T>( string key, Getter<T> gtr, DictCreater<T> ctr, T dflt, bool copyNeeded )
        {
            // If the push fails nothing was added to the stack, so this returns null without
            // popping. On success, the Pop restores the caller's position.
            if ( ! PushDictionaryForKey(key) ) return null;
            Dictionary<string,T> dict = GetDictCommon( gtr, ctr, dflt, copyNeeded );
            Pop();
            return dict;
        }

        private Dictionary<string,T> GetDictCommonAtIndex<T>( int index, Getter<T> gtr, DictCreater<T> ctr, T dflt, bool copyNeeded )
        {
            // Same push, read and pop pattern as GetDictCommonForKey, but the child is found by
            // index.
            if ( ! PushDictionaryAtIndex(index) ) return null;
            Dictionary<string,T> dict = GetDictCommon( gtr, ctr, dflt, copyNeeded );
            Pop();
            return dict;
        }

        private T[] GetArrayCommon<T>( Getter<T> gtr, ArrayCreater<T> ctr, T dflt, bool copyNeeded )
        {
            // Only works at an array position. The result has one slot per element, holding dflt
            // wherever an element is null or fails to convert.
            if ( ! _currentStackItem.isArray )
            {
                LogErrorSimple( "取得位置が配列ではない" );
                return null;
            }

            int count = _currentStackItem.count;
            T[] array = ctr( count );

            for( int i=0; i<count; i++ )
            {
                // Each element goes through ObjectAtIndex, which updates the one-slot cache as the
                // loop runs.
                array[i] = gtr( ObjectAtIndex(i), dflt, copyNeeded );
            }

            return array;
        }

        private T[] GetArrayCommonForKey<T>( string key, Getter<T> gtr, ArrayCreater<T> ctr, T dflt, bool copyNeeded )
        {
            // If the key is missing or is not a list, this returns null and the position is
            // unchanged; otherwise Pop restores the caller's position.
            if ( ! PushArrayForKey(key) ) return null;
            T[] array = GetArrayCommon( gtr, ctr, dflt, copyNeeded );
            Pop();
            return array;
        }

        private T[] GetArrayCommonAtIndex<T>( int index, Getter<T> gtr, ArrayCreater<T> ctr, T dflt, bool copyNeeded )
        {
            // Same pattern as GetArrayCommonForKey, but the child is found by index.
            if ( ! PushArrayAtIndex(index) ) return null;
            T[] array = GetArrayCommon( gtr, ctr, dflt, copyNeeded );
            Pop();
            return array;
        }

        /// <summary>
        /// Convert.ToBoolean accepts a bool, a number (nonzero is true) or the strings "True" and
        /// "False" in any case. Any other string throws and yields dflt. The third parameter only
        /// fills the Getter signature.
        /// </summary>
        private static bool GetBoolCommon( object obj, bool dflt, bool dummy )
        {
            bool val;
            GetValueCommon<bool>( obj, Convert.ToBoolean, out val, dflt );
            return val;
        }

        private static Dictionary<string,bool> CreateBoolDict( int count ) { return new Dictionary<string,bool>(count); }
        private static bool[] CreateBoolArray( int count ) { return new bool[count]; }

/** 現在の辞書位置に含まれるbool値を取得する

@param key 辞書に登録されているキー
@param dflt 見つからない場合の戻り値

@return 辞書アイテム値
 */
        public bool BoolForKey( string key, bool dflt = DEFAULT_BOOL )
        {
            // The default is also returned when the key is missing or its value is null.
            return GetBoolCommon(ObjectForKey(key), dflt, false );
        }

/** 現在の配列位置に含まれるbool値を取得する

@param index 配列のインデックス
@param dflt 見つからない場合の戻り値

@return 配列アイテム値
 */
        public bool BoolAtIndex( int index, bool dflt = DEFAULT_BOOL )
        {
            return GetBoolCommon(ObjectAtIndex(index), dflt, false );
        }

/** 現在の辞書位置に含まれるbool値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成したbool辞書
 */
        public Dictionary<string,bool> CreateBoolDictionary( bool dflt = DEFAULT_BOOL )
        {
            // At an array position this returns null. Every key of the current dictionary appears
            // in the result.
            return GetDictCommon<bool>( GetBoolCommon, CreateBoolDict, dflt, false );
        }

/** 現在の辞書位置に含まれる辞書をさらに掘って、bool値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成したbool辞書
 */
        public Dictionary<string,bool> CreateBoolDictionaryForKey( string key, bool dflt = DEFAULT_BOOL )
        {
            return GetDictCommonForKey<bool>(key, GetBoolCommon, CreateBoolDict, dflt, false );
        }

/** 現在の配列位置に含まれる辞書をさらに掘って、bool値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成したbool辞書
 */
        public Dictionary<string,bool> CreateBoolDictionaryAtIndex( int index, bool dflt = DEFAULT_BOOL )
        {
            return GetDictCommonAtIndex<bool>(index, GetBoolCommon, CreateBoolDict, dflt, false );
        }

/** 現在の配列位置に含まれるbool値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成したbool配列
 */
        public bool[] CreateBoolArray( bool dflt = DEFAULT_BOOL )
        {
            return GetArrayCommon<bool>( GetBoolCommon, CreateBoolArray, dflt, false );
        }

/** 現在の辞書位置から掘り始めて、bool値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成したbool配列
 */
        public bool[] CreateBoolArrayForKey( string key, bool dflt = DEFAULT_BOOL )
        {
            return GetArrayCommonForKey<bool>(key, GetBoolCommon, CreateBoolArray, dflt, false );
        }

/** 現在の配列位置から掘り始めて、bool値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成したbool配列
 */
        public bool[] CreateBoolArrayAtIndex( int index, bool dflt = DEFAULT_BOOL )
        {
            return GetArrayCommonAtIndex<bool>(index, GetBoolCommon, CreateBoolArray, dflt, false );
        }

        /// <summary>
        /// Only an actual byte[] is accepted, with no conversion from other types. dflt is returned
        /// exactly as given and is never copied. When copyNeeded is false, the caller gets the same
        /// array object that the tree holds.
        /// </summary>
        private static byte[] GetDataCommon( object obj, byte[] dflt, bool copyNeeded )
        {
            byte[] val = obj as byte[];
            if ( val != null )
            {
                if ( copyNeeded ) val = val.Copy<byte>();
            }
            else
            {
                val = dflt;
            }
            return val;
        }

        private static Dictionary<string,byte[]> CreateDataDict( int count ) { return new Dictionary<string,byte[]>(count); }
        /// <summary>
        /// Used as the ArrayCreater for CreateDataArray. The outer array has one byte[] slot per
        /// element, each starting as null.
        /// </summary>
        private byte[][] CreateDataArray( int count ) { return new byte[count][]; }

/** 現在の辞書位置のバイナリ値アイテムをとってくる

@param key 取り出すアイテムのキー
@param copyNeeded byte配列をコピーして返す必要があるか（必要なければ、内部で保持しているデータが返るので挙動と保存に注意）
@param dflt かわりに返すもの

@return 取得したバイナリ値
 */
        public byte[] DataForKey( string key, bool copyNeeded, byte[] dflt = DEFAULT_DATA )
        {
            return GetDataCommon(ObjectForKey(key), dflt, copyNeeded );
        }

/** 現在の配列位置のバイナリ値アイテムをとってくる

@param index 取り出すアイテムのインデックス
@param copyNeeded byte配列をコピーして返す必要があるか（必要なければ、内部で保持しているデータが返るので挙動と保存に注意）
@param dflt かわりに返すもの

@return 取得したバイナリ値
 */
        public byte[] DataAtIndex( int index, bool copyNeeded, byte[] dflt = DEFAULT_DATA )
        {
            return GetDataCommon( ObjectAtIndex(index), dflt, copyNeeded );
        }

/** 現在の辞書位置にあるバイナリ値アイテムをキーと値のセットにした辞書を得る

@param copyNeeded byte配列をコピーした辞書を返す必要があるか（必要なければ、内部で保持しているデータが返るので挙動と保存に注意）
@param dflt かわりに入れるもの

@return とりあえず生成したバイナリ辞書
 */
        public Dictionary<string,byte[]> CreateDataDict( bool copyNeeded, byte[] dflt = DEFAULT_DATA )
        {
            // Non-binary values in the current dictionary are kept under their keys with dflt as
            // the value.
            return GetDictCommon<byte[]>( GetDataCommon, CreateDataDict, dflt, copyNeeded );
        }

/** 現在の辞書位置に含まれる辞書をさらに掘って、バイナリ値アイテムをキーと値のセットにした辞書を得る

@param copyNeeded byte配列をコピーした辞書を返す必要があるか（必要なければ、内部で保持しているデータが返るので挙動と保存に注意）
@param dflt かわりに入れるもの

@return とりあえず生成したバイナリ辞書
 */
        public Dictionary<string,byte[]> CreateDataDictForKey( string key, bool copyNeeded, byte[] dflt = DEFAULT_DATA )
        {
            return GetDictCommonForKey<byte[]>( key, GetDataCommon, CreateDataDict, dflt, copyNeeded );
        }

/** 現在の配列位置に含まれる辞書をさらに掘って、バイナリ値アイテムをキーと値のセットにした辞書を得る

@param copyNeeded byte配列をコピーした辞書を返す必要があるか（必要なければ、内部で保持しているデータが返るので挙動と保存に注意）
@param dflt かわりに入れるもの

@return とりあえず生成したバイナリ辞書
 */
        public Dictionary<string,byte[]> CreateDataDictAtIndex( int index, bool copyNeeded, byte[] dflt = DEFAULT_DATA )
        {
            return GetDictCommonAtIndex<byte[]>( index, GetDataCommon, CreateDataDict, dflt, copyNeeded );
        }

/** 現在の配列位置にあるバイナリ値アイテムを含む、配列を得る

@param copyNeeded byte配列をコピーした配列を返す必要があるか（必要なければ、内部で保持しているデータが返るので挙動と保存に注意）
@param dflt かわりに入れるもの

@return とりあえず生成したバイナリ配列
 */
        public byte[][] CreateDataArray( bool copyNeeded, byte[] dflt = DEFAULT_DATA )
        {
            return GetArrayCommon<byte[]>( GetDataCommon, CreateDataArray, dflt, copyNeeded );
        }

        /// <summary>
        /// Accepts only a Date instance; a DateTime or a string in the tree yields dflt. The third
        /// parameter only fills the Getter signature.
        /// </summary>
        private static Date GetDateCommon( object obj, Date dflt, bool dummy )
        {
            Date val = obj as Date;
            if ( val == null ) return dflt;
            return val;
        }

        private static Dictionary<string,Date> CreateDateDict( int count ) { return new Dictionary<string,Date>(count); }
        private static Date[] CreateDateArray( int count ) { return new Date[count]; }

/** 現在の辞書位置に含まれる日付値を取得する

@param key 辞書に登録されているキー
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した日付値
 */
        public Date DateForKey( string key, Date dflt = DEFAULT_DATE )
        {
            return GetDateCommon(ObjectForKey(key), dflt, false );
        }

/** 現在の配列位置に含まれる日付値を取得する

@param index 配列のインデックス
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した日付値
 */
        public Date DateAtIndex( int index, Date dflt = DEFAULT_DATE )
        {
            return GetDateCommon(ObjectAtIndex(index), dflt, false );
        }

/** 現在の辞書位置に含まれる日付値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した日付辞書
 */
        public Dictionary<string,Date> CreateDateDict( Date dflt = DEFAULT_DATE )
        {
            // Keys whose values are not Date instances map to dflt.
            return GetDictCommon<Date>( GetDateCommon, CreateDateDict, dflt, false );
        }

/** 現在の辞書位置に含まれる辞書をさらに掘って、日付アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した日付辞書
 */
        public Dictionary<string,Date> CreateDateDictForKey( string key, Date dflt = DEFAULT_DATE )
        {
            return GetDictCommonForKey<Date>(key, GetDateCommon, CreateDateDict, dflt, false );
        }

/** 現在の配列位置に含まれる辞書をさらに掘って、日付アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した日付辞書
 */
        public Dictionary<string,Date> CreateDateDictAtIndex( int index, Date dflt = DEFAULT_DATE )
        {
            return GetDictCommonAtIndex<Date>(index, GetDateCommon, CreateDateDict, dflt, false );
        }

/** 現在の配列位置にある日付アイテムを含む、配列を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した日付配列
 */
        public Date[] CreateDateArray( Date dflt = DEFAULT_DATE )
        {
            return GetArrayCommon<Date>( GetDateCommon, CreateDateArray, dflt, false );
        }

/** 現在の辞書位置から掘り始めて、日付アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した日付配列
 */
        public Date[] CreateDateArrayForKey( string key, Date dflt = DEFAULT_DATE )
        {
            return GetArrayCommonForKey<Date>(key, GetDateCommon, CreateDateArray, dflt, false );
        }

/** 現在の配列位置から掘り始めて、日付アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した日付配列
 */
        public Date[] CreateDateArrayAtIndex( int index, Date dflt = DEFAULT_DATE )
        {
            return GetArrayCommonAtIndex<Date>(index, GetDateCommon, CreateDateArray, dflt, false );
        }

        /// <summary>
        /// Convert.ToInt64 widens smaller integers, parses numeric strings such as "12", maps true
        /// to 1, and rounds doubles to the nearest whole number with ties to even, so 3.7 gives 4
        /// and 2.5 gives 2. Values outside the long range and strings that do not parse yield dflt.
        /// </summary>
        private static long GetIntCommon( object obj, long dflt, bool dummy )
        {
            long val;
            GetValueCommon<long>( obj, Convert.ToInt64, out val, dflt );
            return val;
        }

        private static Dictionary<string,long> CreateIntDict( int count ) { return new Dictionary<string,long>(count); }
        private static long[] CreateIntArray( int count ) { return new long[count]; }

/** 現在の辞書位置に含まれる整数値を取得する

@param key 辞書に登録されているキー
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した整数値
 */
        public long IntForKey( string key, long dflt = DEFAULT_INT )
        {
            // A stored double is rounded rather than rejected, as traced in GetIntCommon.
            return GetIntCommon(ObjectForKey(key), dflt, false );
        }

/** 現在の配列位置に含まれる整数値を取得する

@param index 配列のインデックス
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した整数値
 */
        public long IntAtIndex( int index, long dflt = DEFAULT_INT )
        {
            return GetIntCommon(ObjectAtIndex(index), dflt, false );
        }

/** 現在の辞書位置に含まれる整数値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した整数辞書
 */
        public Dictionary<string,long> CreateIntDict( long dflt = DEFAULT_INT )
        {
            return GetDictCommon<long>( GetIntCommon, CreateIntDict, dflt, false );
        }

/** 現在の辞書位置に含まれる辞書をさらに掘って、整数値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した整数辞書
 */
        public Dictionary<string,long> CreateIntDictForKey( string key, long dflt = DEFAULT_INT )
        {
            return GetDictCommonForKey<long>(key, GetIntCommon, CreateIntDict, dflt, false );
        }

/** 現在の配列位置に含まれる辞書をさらに掘って、整数値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した整数辞書
 */
        public Dictionary<string,long> CreateIntDictAtIndex( int index, long dflt = DEFAULT_INT )
        {
            return GetDictCommonAtIndex<long>(index, GetIntCommon, CreateIntDict, dflt, false );
        }

/** 現在の配列位置に含まれる整数値アイテムを値とした配列を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した整数配列
 */
        public long[] CreateIntArray( long dflt = DEFAULT_INT )
        {
            // At a dictionary position this logs, when verbose, and returns null.
            return GetArrayCommon<long>( GetIntCommon, CreateIntArray, dflt, false );
        }

/** 現在の辞書位置から掘り始めて、整数値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した整数配列
 */
        public long[] CreateIntArrayForKey( string key, long dflt = DEFAULT_INT )
        {
            return GetArrayCommonForKey<long>(key, GetIntCommon, CreateIntArray, dflt, false );
        }

/** 現在の配列位置から掘り始めて、整数値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した整数配列
 */
        public long[] CreateIntArrayAtIndex( int index, long dflt = DEFAULT_INT )
        {
            return GetArrayCommonAtIndex<long>(index, GetIntCommon, CreateIntArray, dflt, false );
        }

        private static double GetRealCommon( object obj, double dflt, bool dummy )
        {
            double val;
            GetValueCommon<double>( obj, Convert.ToDouble, out val, dflt );
            return val;
        }

        private static Dictionary<string,double> CreateRealDict( int count ) { return new Dictionary<string,double>(count); }
        private static double[] CreateRealArray( int count ) { return new double[count]; }

/** 現在の辞書位置に含まれる実数値を取得する

@param key 辞書に登録されているキー
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した実数値
 */
        public double RealForKey( string key, double dflt = DEFAULT_REAL )
        {
            return GetRealCommon(ObjectForKey(key), dflt, false );
        }

/** 現在の配列位置に含まれる実数値を取得する

@param index 配列のインデックス
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した実数値
 */
        public double RealAtIndex( int index, double dflt = DEFAULT_REAL )
        {
            return GetRealCommon(ObjectAtIndex(index), dflt, false );
        }

/** 現在の辞書位置に含まれる実数値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した実数辞書
 */
        public Dictionary<string,double> CreateRealDict( double dflt = DEFAULT_REAL )
        {
            return GetDictCommon<double>( GetRealCommon, CreateRealDict, dflt, false );
        }

/** 現在の辞書位置に含まれる辞書をさらに掘って、実数値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した実数辞書
 */
        public Dictionary<string,double> CreateRealDictForKey( string key, double dflt = DEFAULT_REAL )
        {
            return GetDictCommonForKey<double>(key, GetRealCommon, CreateRealDict, dflt, false );
        }

/** 現在の配列位置に含まれる辞書をさらに掘って、実数値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した実数辞書
 */
        public Dictionary<string,double> CreateRealDictAtIndex( int index, double dflt = DEFAULT_REAL )
        {
            return GetDictCommonAtIndex<double>(index, GetRealCommon, CreateRealDict, dflt, false );
        }

/** 現在の配列位置に含まれる実数値アイテムを値とした配列を得る

@param dflt 見つからなかった場合の戻り値

@return とりあえず生成した実数値配列
 */
        public double[] CreateRealArray( double dflt = DEFAULT_REAL )
        {
            return GetArrayCommon<double>( GetRealCommon, CreateRealArray, dflt, false );
        }

/** 現在の辞書位置から掘り始めて、実数値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した実数値配列
 */
        public double[] CreateRealArrayForKey( string key, double dflt = DEFAULT_REAL )
        {
            return GetArrayCommonForKey<double>(key, GetRealCommon, CreateRealArray, dflt, false );
        }

/** 現在の配列位置から掘り始めて、実数値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した実数値配列
 */
        public double[] CreateRealArrayAtIndex( int index, double dflt = DEFAULT_REAL )
        {
            return GetArrayCommonAtIndex<double>(index, GetRealCommon, CreateRealArray, dflt, false );
        }

        /// <summary>
        /// There is no conversion: only a stored string is returned, so a number such as long 5
        /// gives dflt rather than "5". Unlike the other getters this is an instance method, but it
        /// reads no instance state.
        /// </summary>
        private string GetStringCommon( object obj, string dflt, bool dummy )
        {
            string val = obj as string;
            if ( val == null ) return dflt;
            return val;
        }

        private static Dictionary<string,string> CreateStringDict( int count ) { return new Dictionary<string,string>(count); }
        private static string[] CreateStringArray( int count ) { return new string[count]; }

/** 現在の辞書位置に含まれる文字列値を取得する

@param key 辞書に登録されているキー
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した文字列値
 */
        public string StringForKey( string key, string dflt = DEFAULT_STRING )
        {
            return GetStringCommon(ObjectForKey(key), dflt, false );
        }

/** 現在の配列位置に含まれる文字列値を取得する

@param index 配列のインデックス
@param dflt 見つからなかった場合のかわりに入れるもの

@return 取得した文字列値
 */
        public string StringAtIndex( int index, string dflt = DEFAULT_STRING )
        {
            return GetStringCommon(ObjectAtIndex(index), dflt, false );
        }

/** 現在の辞書位置に含まれる文字列値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した文字列辞書
 */
        public Dictionary<string,string> CreateStringDict( string dflt = DEFAULT_STRING )
        {
            // A dictionary with mixed value types keeps every key, with dflt for each value that
            // is not a string.
            return GetDictCommon<string>( GetStringCommon, CreateStringDict, dflt, false );
        }

/** 現在の辞書位置に含まれる辞書をさらに掘って、文字列値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した文字列辞書
 */
        public Dictionary<string,string> CreateStringDictForKey( string key, string dflt = DEFAULT_STRING )
        {
            return GetDictCommonForKey<string>(key, GetStringCommon, CreateStringDict, dflt, false );
        }

/** 現在の配列位置に含まれる辞書をさらに掘って、文字列値アイテムをキーと値のセットにした辞書を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した文字列辞書
 */
        public Dictionary<string,string> CreateStringDictAtIndex( int index, string dflt = DEFAULT_STRING )
        {
            return GetDictCommonAtIndex<string>(index, GetStringCommon, CreateStringDict, dflt, false );
        }

/** 現在の配列位置に含まれる文字列値アイテムを値とした配列を得る

@param dflt 見つからなかった場合のかわりに入れるもの

@return とりあえず生成した文字列配列
 */
        public string[] CreateStringArray( string dflt = DEFAULT_STRING )
        {
            // At a dictionary position this logs, when verbose, and returns null.
            return GetArrayCommon<string>( GetStringCommon, CreateStringArray, dflt, false );
        }

/** 現在の辞書位置から掘り始めて、文字列値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した文字列値配列
 */
        public string[] CreateStringArrayForKey( string key, string dflt = DEFAULT_STRING )
        {
            return GetArrayCommonForKey<string>(key, GetStringCommon, CreateStringArray, dflt, false );
        }

/** 現在の配列位置から掘り始めて、文字列値アイテムを値とした配列を得る

@param dflt 見つからない場合の戻り値

@return とりあえず生成した文字列値配列
 */
        public string[] CreateStringArrayAtIndex( int index, string dflt = DEFAULT_STRING )
        {
            // Returns null when the index is out of range or the element there is not a list, and
            // leaves the position unchanged in that case.
            return GetArrayCommonAtIndex<string>(index, GetStringCommon, CreateStringArray, dflt, false );
        }
    }
}
