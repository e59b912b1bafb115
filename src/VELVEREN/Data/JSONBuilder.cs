/*
 * Writes JSON text straight into one StringBuilder as the caller opens containers with
 * PushDictionary or PushArray, adds scalars with the Add*Value methods and closes containers with
 * Pop. Each open container is a StackItem kept in _stack, with _crnt as the innermost one. The
 * item writes the opening bracket, the commas between entries, the quoted key and the closing
 * bracket into the shared builder. Scalar values are staged in a _temp field and written by an
 * Action only after the item has accepted the position, so a call the item rejects leaves the text
 * unchanged. Failures come back as false and are logged only when verbose is set.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using VELVEREN.System.Collections.Generic;
using UnityEngine;

namespace VELVEREN.Data {
    // JSONを作るのに使う
    public class JSONBuilder {
        /// <summary>
        /// Public, and shared with every StackItem; ToString reads it without changing it.
        /// </summary>
        public StringBuilder _sb;

        /// <summary>
        /// Open containers from the root at index 0 to the innermost; its count is the nesting
        /// depth.
        /// </summary>
        List<StackItem> _stack;

        StackItem _crnt;

        /// <summary>
        /// Holds items released by Pop so that PushCommon can reuse them instead of allocating new
        /// ones; it is created on the first Pop.
        /// </summary>
        Stack<StackItem> _stackItemBuf;

        bool _verbose;

        /// <summary>
        /// Staging fields read by the private setter methods; each public Add call sets one just
        /// before it passes its setter to the current item.
        /// </summary>
        long   _tempInt;
        double _tempReal;
        string _tempString;

        /// <summary>
        /// A supplied builder is emptied first, so any text already in it is lost.
        /// </summary>
        public JSONBuilder(StringBuilder sb = null) {
            if (sb == null) {
                sb = new StringBuilder();
            } else {
                sb.Length = 0;
            }

            _sb    = sb;
            _stack = new List<StackItem>(8); // 適当に8
        }

        /// <summary>
        /// Builds a path to the current position for error logs, joining the levels with ':'; a
        /// level with a key shows the quoted key, otherwise its index. Example: a root dictionary,
        /// then array "items", then a dictionary pushed into that array as its first element gives
        /// [-1]:"items":[1], because the root records -1 and a pushed element records the parent's
        /// count after it has been counted.
        /// </summary>
        private string CreatePathString() {
            string pathString = "";
            var stackCount    = _stack.Count;
            for (int idx = 0; idx < stackCount; idx++) {
                var stackItem = _stack[idx];
                if (idx != 0) {
                    pathString += ":";
                }
                var key = stackItem.key;
                if (key != null) {
                    pathString += ("\"" + key + "\"");
                } else {
                    pathString += ("[" + stackItem.index + "]");
                }
            }

            return pathString;
        }

        private void LogError(string msg) {
            if (_verbose) {
                Debug.LogErrorFormat("{0}\n{1}", msg, CreatePathString());
            }
        }

        /// <summary>
        /// Resets to an empty document so a new root can be pushed; the pooled items are dropped as
        /// well.
        /// </summary>
        public void Clear() {
            _sb.Length = 0;
            _stack.Clear();

            if (_stackItemBuf != null) {
                _stackItemBuf.Clear();
            }

            _crnt = null;
        }

        /// <summary>
        /// Returns the text as if every open container were closed, appending the missing brackets
        /// innermost first without touching _sb. Example: after PushDictionary, AddIntValue("a",
        /// 1), PushArray("b") and AddBoolValue(true), the builder holds {"a":1,"b":[true and this
        /// returns {"a":1,"b":[true]}.
        /// </summary>
        public override string ToString() {
            var text = _sb.ToString();

            for (var idx = _stack.Count - 1; idx >= 0; idx--) {
                text += (_stack[idx].isDictionary ? "}" : "]");
            }
            
            return text;
        }

        public bool verbose {
            get {
                return _verbose;
            }
            set {
                _verbose = value;
            }
        }

        /// <summary>
        /// False at the root level before any push and again after the root has been popped.
        /// </summary>
        public bool isCurrentDictionary {
            get {
                return ((_crnt != null) && (_crnt.isDictionary));
            }
        }

        public bool PushDictionary() {
            return PushOnArrayCommon(true);
        }

        public bool PushArray() {
            return PushOnArrayCommon(false);
        }

        /// <summary>
        /// Opens a container as an unkeyed value: at the root with index -1, otherwise as the next
        /// array element, which StartValue rejects when the current container is a dictionary.
        /// </summary>
        private bool PushOnArrayCommon(bool isDictionary) {
            int curIdx;
            if (_crnt == null) { // Rootに作成中
                // This only logs: the push still goes ahead and appends to the existing text.
                if (_sb.Length != 0) {
                    Debug.LogError("Clear()後でなければ新しいツリーをPushすることはできない");
                }
                curIdx = -1;
            } else {
                var cantStartMsg = _crnt.StartValue();
                if (cantStartMsg != null) {
                    this.LogError(cantStartMsg);
                    return false;
                }
                // StartValue has already counted this element, so the first element records 1.
                curIdx = _crnt.count;
            }

            PushCommon(isDictionary, null, curIdx);

            return true;
        }

        public bool PushDictionary(string key) {
            return PushOnDictionaryCommon(true, key);
        }

        public bool PushArray(string key) {
            return PushOnDictionaryCommon(false, key);
        }

        /// <summary>
        /// Opens a container under a key of the current dictionary. It needs an open parent, and
        /// StartValue rejects arrays and null or empty keys before anything is written.
        /// </summary>
        private bool PushOnDictionaryCommon(bool isDictionary, string key) {
            if (_crnt == null) {
                if (_verbose) {
                    Debug.LogError("Pushが行われていない場合、キー付きで辞書にPushすることはできない");
                }
                return false;
            }

            var cantStartMsg = _crnt.StartValue(key);
            if (cantStartMsg != null) {
                this.LogError(cantStartMsg);
                return false;
            }

            PushCommon(isDictionary, key, (-1));     // 親が何かしらの型なので名称がこっちの場合は-1

            return true;
        }

        /// <summary>
        /// Takes a pooled item when one exists; Setup resets its state and writes the opening
        /// bracket, so a reused item carries nothing over from its earlier use.
        /// </summary>
        private void PushCommon(bool isDictionary, string key, int index) {
            if (StackTool.GetCount(_stackItemBuf) == 0) {
                _crnt = new StackItem(_sb);
            } else {
                _crnt = _stackItemBuf.Pop();
            }

            _stack.Add(_crnt);
            _crnt.Setup(isDictionary, key, index);
        }

        /// <summary>
        /// Closes the innermost container: writes its closing bracket, moves it to the pool and
        /// makes its parent current, or null once the root closes. With nothing open it returns
        /// false and writes nothing.
        /// </summary>
        public bool Pop() {
            var crntIdx = _stack.Count - 1;
            if (crntIdx < 0) {
                if (_verbose) {
                    Debug.LogError("Popしすぎている");
                }
                return false;
            }

            _stack.RemoveAt(crntIdx);
            _crnt.Finish();
            if (_stackItemBuf == null) {
                _stackItemBuf = new Stack<StackItem>();
            }
            _stackItemBuf.Push(_crnt);

            if (crntIdx == 0) {             // 最後の1つ
                _crnt = null;
            } else {
                _crnt = _stack[crntIdx - 1];
            }

            return true;
        }

        /// <summary>
        /// Stops at the first failing Pop and returns false; the containers already closed stay
        /// closed.
        /// </summary>
        public bool Pop(int count) {
            while (count-- > 0) {
                if (this.Pop() == false) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The current item writes the separator before calling the setter, and the keyed form
        /// writes the key too; when the item returns an error message the setter is never called.
        /// </summary>
        private bool AddValueCommon(Action valueSetter) { // emitterは使わない方針
            var cantStartMsg = _crnt.AddValue(valueSetter);
            if (cantStartMsg != null) {
                this.LogError(cantStartMsg);
                return false;
            }
            return true;
        }

        private bool AddValueCommon(string key, Action valueSetter) {
            var cantStartMsg = _crnt.AddValue(key, valueSetter);
            if (cantStartMsg != null) {
                this.LogError(cantStartMsg);
                return false;
            }
            return true;
        }

        private void AddTrueValue() {
            _sb.Append("true");
        }

        private void AddFalseValue() {
            _sb.Append("false");
        }

        /// <summary>
        /// The cast gives the conditional a delegate type, since two method groups alone have none.
        /// </summary>
        private Action GetBoolAdder(bool value) {
            return value ? (Action)this.AddTrueValue : this.AddFalseValue;
        }

        public bool AddBoolValue(bool value) {
            return this.AddValueCommon(this.GetBoolAdder(value));
        }

        public bool AddBoolValue(string key, bool value) {
            return this.AddValueCommon(key, this.GetBoolAdder(value));
        }

        /// <summary>
        /// Writes the value that the public overloads staged in _tempInt.
        /// </summary>
        private void AddIntValue() {
            _sb.Append(_tempInt);
        }

        public bool AddIntValue(long value) {
            _tempInt = value;
            return this.AddValueCommon(this.AddIntValue);
        }

        public bool AddIntValue(string key, long value) {
            _tempInt = value;
            return this.AddValueCommon(key, this.AddIntValue);
        }

        /// <summary>
        /// JSON has no literal for NaN or the infinities, so those values are refused before
        /// anything is written.
        /// </summary>
        private bool CheckRealValue(double value) {
            if (double.IsNaN(value)) {
                if (_verbose) {
                    Debug.LogErrorFormat("Real値として、NaNをセットすることはできない\n{0}", CreatePathString());
                }
                return false;
            }
            if (double.IsInfinity(value)) {
                if (_verbose) {
                    Debug.LogErrorFormat("Real値として、Infinityをセットすることはできない\n{0}", CreatePathString());
                }
                return false;
            }

            return true;
        }

        private void AddRealValue() {
            // Invariant culture keeps '.' as the decimal separator whatever the current locale is.
            _sb.Append(_tempReal.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddRealValue(double value) {
            if (!this.CheckRealValue(value)) {
                return false;
            }

            _tempReal = value;
            return this.AddValueCommon(this.AddRealValue);
        }

        public bool AddRealValue(string key, double value) {
            if (!this.CheckRealValue(value)) {
                return false;
            }

            _tempReal = value;
            return this.AddValueCommon(key, this.AddRealValue);
        }

        /// <summary>
        /// Escapes text for a JSON string literal and returns null for null input. Backslashes are
        /// replaced first; if that step ran later, it would double the backslashes that the other
        /// replacements add. Example: a"b/c becomes a\"b\/c.
        /// </summary>
        internal static string ConvertStringValue(string value) {
            if (value == null) {
                return null;
            }
            value = value.Replace("\\", "\\\\");
            value = value.Replace("\"", "\\\""); 
            value = value.Replace("/",  "\\/"); 
            // JSON.NETだと∀や€とかもエスケープするからHTMLとかに埋め込んでも問題ないみたいだから全部のエスケープに対応してなくてもいいかな
            value = value.Replace("\b", "\\b"); 
            value = value.Replace("\f", "\\f"); 
            value = value.Replace("\n", "\\n"); 
            value = value.Replace("\r", "\\r"); 
            value = value.Replace("\t", "\\t");

            return value;
        }

        /// <summary>
        /// Wraps the already escaped _tempString in quotes.
        /// </summary>
        private void AddStringValue() {
            _sb.Append('"');
            _sb.Append(_tempString);
            _sb.Append('"');
        }

        /// <summary>
        /// A null value returns false without logging and without writing anything.
        /// </summary>
        public bool AddStringValue(string value) {
            value = ConvertStringValue(value);
            if (value == null) {
                return false;
            }

            _tempString = value;
            return this.AddValueCommon(this.AddStringValue);
        }

        /// <summary>
        /// Adds each value as an element of the current array and stops at the first failure; the
        /// elements written before it stay in the text.
        /// </summary>
        public bool AddStringValues(string[] values) {
            if (values == null) {
                return false;
            }

            foreach (var value in values) {
                if (this.AddStringValue(value) == false) {
                    return false;
                }
            }

            return true;
        }

        public bool AddStringValue(string key, string value) {
            value = ConvertStringValue(value);
            if (value == null) {
                if (_verbose) {
                    Debug.LogError("valueがnull");
                }    
                return false;
            }

            _tempString = value;
            return this.AddValueCommon(key, this.AddStringValue);
        }

        /// <summary>
        /// Wraps the values in a new array under key. Pop runs even when adding failed, so the
        /// array is closed and the nesting stays balanced, and the add result is returned.
        /// </summary>
        public bool AddStringValues(string key, string[] values) {
            if (this.PushArray(key) == false) {
                return false;
            }

            var ret = this.AddStringValues(values);

            this.Pop();

            return ret;
        }

        /// <summary>
        /// One open container. It writes into the builder's StringBuilder and returns an error
        /// message instead of throwing; null means success, and the caller may then write the
        /// value.
        /// </summary>
        private class StackItem {
            private StringBuilder _sb;
            private bool          _isDictionary;
            private string        _key;
            /// <summary>
            /// Position in the parent array, or -1 for the root and for keyed entries.
            /// </summary>
            private int           _index; 
            /// <summary>
            /// Entries written so far; zero means no comma is needed before the next one.
            /// </summary>
            private int           _count;

            public StackItem(StringBuilder sb) {
                _sb = sb;
            }

            public bool isDictionary {
                get {
                    return _isDictionary;
                }
            }

            public string key {
                get {
                    return _key;
                }
            }

            public int index {
                get {
                    return _index;
                }
            }

            public int count {
                get {
                    return _count;
                }
            }

            public void Setup(bool isDictionary, string key, int index) {
                _isDictionary = isDictionary;
                _key          = key;
                _index        = index;
                _count        = 0;
                _sb.Append(_isDictionary ? '{' : '[');
            }

            public void Finish() {
                _sb.Append(_isDictionary ? '}' : ']');
            }

            /// <summary>
            /// Starts an unkeyed entry, which only arrays allow; it writes a comma before every
            /// entry but the first and counts the entry.
            /// </summary>
            public string StartValue() {
                if (_isDictionary) {
                    return "辞書にキーなしで値をセットしようとした";
                }
                if (_count != 0) {
                    _sb.Append(',');
                }
                _count++;
                return null;
            }

            /// <summary>
            /// Starts a keyed entry, which only dictionaries allow and only with a non-empty key;
            /// it writes a comma when needed and then the quoted key followed by a colon.
            /// </summary>
            public string StartValue(string key) {
                if (_isDictionary == false) {
                    return "配列にキーを使って値をセットしようとした";
                }
                if (String.IsNullOrEmpty(key)) {
                    return "キーが空";
                }
                if (_count != 0) {
                    _sb.Append(',');
                }
                _count++;

                _sb.Append('"');
                _sb.Append(key);
                _sb.Append("\":");
                return null;
            }

            public string AddValue(Action valueSetter) {
                var startError = this.StartValue();
                if (startError != null) {
                    return startError;
                }

                valueSetter();

                return null;
            }

            public string AddValue(string key, Action valueSetter) {
                var startError = this.StartValue(key);
                if (startError != null) {
                    return startError;
                }

                valueSetter();

                return null;
            }
        }
    }
}
