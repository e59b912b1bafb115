/*
 * Walks the scene hierarchy alongside a nested dictionary keyed by GameObject names, to replace UI
 * text with localized strings. TreeLocalizer either parses JSON with MiniJSON or takes an already
 * parsed dictionary, then recurses from a start object, or from every root transform when none is
 * given. A string value is a key looked up in LocalizedStrings, and a nested dictionary descends
 * into the object's children. LocalizerHelper is an overridable hook for name matching and for
 * Text, Dropdown and InputField handling, while TransformTool supplies the child and root lists
 * the walk uses. A shared list of ancestor names is pushed and popped during recursion and used
 * only in error messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

namespace VELVEREN.UnityEngine {

	public static class TransformTool {
		public static Transform[] FindRootTransforms(){
			var transforms = global::UnityEngine.Object.FindObjectsOfType<Transform>();
			return global::System.Array.FindAll(transforms, IsRootTransform);
		}

		private static bool IsRootTransform(Transform trs){
			return trs.parent == null;
		}

		public static Transform[] GetChilds(this Transform trs){
			if(trs == null){
				return null;
			}
			int childCount = trs.childCount;
			Transform[] childs = new Transform[childCount];
			for(int i = 0; i < childCount; i++){
				childs[i] = trs.GetChild(i);
			}

			return childs;
		}

		/// <summary>
		/// childCount is read once, at the first MoveNext, so children added while enumerating are
		/// not visited.
		/// </summary>
		public static IEnumerable<Transform> GetChildEnumerable(this Transform trs){
			int count = trs.childCount;
			int index = 0;
			while(index < count){
				yield return trs.GetChild(index);
				++index;
			}
		}

		public static IEnumerable<GameObject> GetChildGameObjectEnumerable(this Transform trs){
			int count = trs.childCount;
			int index = 0;
			while(index < count){
				yield return trs.GetChild(index).gameObject;
				++index;
			}
		}

		public static IEnumerable<T> GetChildComponentEnumerable<T>(this Transform trs) where T : Component {
			int count = trs.childCount;
			int index = 0;
			while(index < count){
				T cpnt = trs.GetChild(index).gameObject.GetComponent<T>();
				if(cpnt != null){
					yield return cpnt;
				}
				++index;
			}
		}

		/// <summary>
		/// index is the child's sibling position, not the number of matches: children A (without T)
		/// and B (with T) yield one pair, with index 1.
		/// </summary>
		public static IEnumerable<IndexValuePair<T>> GetChildComponentIndexValueEnumerable<T>(this Transform trs) where T : Component {
			int count = trs.childCount;
			int index = 0;
			while(index < count){
				T cpnt = trs.GetChild(index).GetComponent<T>();
				if(cpnt != null){
					yield return new IndexValuePair<T>{ index = index, value = cpnt };
				}
				++index;
			}
		}

		public static List<T> GetChildComponents<T>(this Transform trs) where T : Component {
			int count = trs.childCount;
			// Capacity childCount is an upper bound, since children without T are skipped.
			var list = new List<T>(count);
			for(int i = 0; i < count; i++){
				Transform childTrs = trs.GetChild(i);
				var cpnt = childTrs.GetComponent(typeof(T)) as T;
				if(cpnt != null){
					list.Add(cpnt);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Overridable hooks for TreeLocalizer. The defaults try no alternate name, set Text only when
	/// the key resolves, and leave Dropdown and InputField untouched.
	/// </summary>
	public class LocalizerHelper {
		public virtual string ConvertGameObjectNameForMatch(string name){
			return null;
		}

		public virtual void LocalizeText(Text text, string key, LocalizedStrings loclStr){
			string value = loclStr.StringWithKey(key);
			if(value != null){
				text.text = value;
			}	
		}

		public virtual void LocalizeDropdown(Dropdown dropdown, string key, LocalizedStrings loclStr){
		}

		public virtual void LocalizeInputField(InputField inputField, string key, LocalizedStrings loclStr){
		}
	}

	public static class TreeLocalizer {
		

		/// <summary>
		/// オブジェクト辞書に従ってテキストを置換する
		/// </summary>
		/// <param name="dictObj">オブジェクト辞書</param>
		/// <param name="start">起点となるGameObject</param>
		/// <param name="loclStr">文字列のローカライズ機能クラス</param>
		/// <param name="helper">ローカライズ補助クラス、null可</param>
		public static void Localize(object dictObj, GameObject start, LocalizedStrings loclStr, LocalizerHelper helper){
			if(loclStr == null){
				Debug.LogWarning("loclStrがnull");
				return;
			}

			var dict = dictObj as Dictionary<string,object>;
			if(dict == null){
				Debug.LogError("dictObjがnullまたはDictionaryではない");
				return;
			}

			Transform trs = start != null ? start.transform : null;
			// Matching starts at start itself, so its name must be a top-level key. depth begins
			// with the names from the root down to start's parent, and is empty when start is
			// null.
			Localize(dict, trs, loclStr, helper, CreateDepth(trs != null ? trs.parent : null));
		}

		/// <summary>
		/// 現在のGameObjectから起点までの深さ表を生成する。
		/// </summary>
		/// <param name="trs">現在のTransform、null可</param>
		private static List<string> CreateDepth(Transform trs){
			// Recurses to the root before adding, so the list runs root first: for
			// Canvas/Panel/Label it returns Canvas, Panel, Label.
			List<string> depth;
			if(trs == null){
				depth = new List<string>(4);
			}else{
				Transform parentTrs = trs.parent;
				if(parentTrs != null){
					depth = CreateDepth(parentTrs);
				}else{
					depth = new List<string>(4);
				}

				depth.Add(trs.gameObject.name);
			}
			return depth;
		}

		/// <summary>
		/// Looks up trs's name in dict: a string value is a leaf key, and a dictionary value
		/// descends one level into trs's children. A null trs means the top level, where every
		/// scene root is matched against dict.
		/// </summary>
		private static void Localize(Dictionary<string,object> dict, Transform trs, LocalizedStrings loclStr, LocalizerHelper helper, List<string> depth){
			Transform[] childs;
			if(trs == null){
				childs = TransformTool.FindRootTransforms();
			}else{
				string objName = trs.gameObject.name;
				object o;
				// Unlisted objects are not descended into; with a helper they still get a null-key
				// pass so overrides can act on them.
				if(!dict.TryGetValue(objName, out o)){
					if(helper != null){
						LocalizeComponent(trs, null, loclStr, helper);
					}
					return;
				}
				// A string ends the branch, and children are not visited.
				if(o is string){
					LocalizeComponent(trs, (string)o, loclStr, helper);
					return;
				}

				// A dictionary entry can still localize the object itself when the converted name
				// maps to a string.
				if(helper != null){
					string fixedObjName = helper.ConvertGameObjectNameForMatch(objName);
					object o2;
					if(fixedObjName != null && dict.TryGetValue(fixedObjName, out o2) && o2 is string){
						LocalizeComponent(trs, (string)o2, loclStr, helper);
					}
				}

				// Other value kinds are logged with the ancestor path and skipped.
				if(!(o is Dictionary<string,object>)){
					Debug.LogErrorFormat("dictObj内に処理できない要素{0}がある\n対象オブジェクト{1}", o.GetType().Name, StringTool.Join(depth, "/"));
					return;
				}
				dict = (Dictionary<string,object>)o;
				childs = trs.GetChilds();
				// Pushed for the children's error paths and popped after them, so siblings see the
				// same path.
				depth.Add(objName);
			}
			foreach(var ctrs in childs){
				Localize(dict, ctrs, loclStr, helper, depth);
			}
			if(trs != null){
				depth.RemoveLast();
			}
		}

		private static void LocalizeComponent(Transform trs, string key, LocalizedStrings loclStr, LocalizerHelper helper){
			string value = loclStr.StringWithKey(key);

			// Only the first of Text, Dropdown or InputField found is handled, and without a
			// helper only Text changes.
			Text text = trs.GetComponent<Text>();
			if(text != null){
				if(helper != null){
					helper.LocalizeText(text, key, loclStr);
				}else if(value != null){
					text.text = value;
				}
			}else{
				Dropdown dropdown = trs.GetComponent<Dropdown>();
				if(dropdown != null){
					if(helper != null){
						helper.LocalizeDropdown(dropdown, key, loclStr);
					}
				}else{
					InputField inputField = trs.GetComponent<InputField>();
					if(inputField != null){
						if(helper != null){
							helper.LocalizeInputField(inputField, key, loclStr);
						}
					}
				}
			}
		}

		/// <summary>
		/// オブジェクト辞書に従ってテキストを置換する
		/// </summary>
		/// <param name="jsonStr">JSON形式の辞書</param>
		/// <param name="start">起点となるGameObject</param>
		/// <param name="loclStr">文字列のローカライズ機能クラス</param>
		/// <param name="helper">ローカライズ補助クラス、null可</param>
		public static void Localize(string jsonStr, GameObject start, LocalizedStrings loclStr, LocalizerHelper helper){
			// The object overload rejects any parse result that is not a dictionary.
			object dictObj = MiniJSON.Json.Deserialize(jsonStr);
			if(jsonStr == null){
				Debug.LogWarning("jsonがnullまたは不当");
				return;
			}

			Localize(dictObj, start, loclStr, helper);
		}
	}
}
