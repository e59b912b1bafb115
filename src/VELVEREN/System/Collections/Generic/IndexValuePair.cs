/*
 * A mutable pair of an element and its position in a sequence, yielded by the index/value
 * enumerators.
 */
namespace VELVEREN.System.Collections.Generic {
    /// <summary>
    /// インデックスと値のペア
    /// </summary>
    public struct IndexValuePair<T> {
        public int index;
        public T value;
        public IndexValuePair(int i, T v){
            index = i;
            value = v;
        }
    }
}
