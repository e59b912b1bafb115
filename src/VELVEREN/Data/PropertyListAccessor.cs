/*
 * Reads a tree of parsed property-list objects and unwraps the {"k","v"} special dictionaries.
 * ObjectTreeAccessor does the navigation. Each value it returns for a key or index, and the root
 * given to Init, goes through ClassifyObject. That method turns Data into byte[], Date into a Date
 * built from ticks, and Dict into its inner dictionary, and passes non-dictionary values through
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VELVEREN.Data
{
	public sealed class PropertyListAccessor : ObjectTreeAccessor
	{
		public PropertyListAccessor()
		{
		}

		public override Style style
		{
			get
			{
				return Style.PropertyList;
			}
		}

		/// <summary>
		/// Failures under a key or index are reported only in verbose mode; a failing root, with no
		/// key and a negative index, is always reported.
		/// </summary>
		private bool IsErrorAppearable(string key, int index)
		{
			if (verbose)
			{
				return true;
			}
			return (key == null) && (index < 0);
		}

		/// <summary>
		/// A non-null key selects the dictionary-item message; otherwise a negative index selects
		/// the root message, and any other index selects the array-item message.
		/// </summary>
		private void ClassifyErrorBase(string details, string key, int index)
		{
			if (key != null)
			{
				Debug.LogErrorFormat(
					"キー\"{0}\"の辞書アイテムは存在しない\n({1})\n{2}",
					key,
					details,
					GetPlacePath()
				);
				return;
			}
			if (index < 0)
			{
				Debug.LogErrorFormat(
					"ルートオブジェクトが不当\n({0})",
					details
				);
				return;
			}
			Debug.LogErrorFormat(
				"インデックス\"{0}\"の配列アイテムは存在しない\n({1})\n{2}",
				index,
				details,
				GetPlacePath()
			);
		}

		private void ClassifyError(string details, string key, int index)
		{
			if (!IsErrorAppearable(key, index))
			{
				return;
			}
			ClassifyErrorBase(details, key, index);
		}

		private void SpecialDictClassifyError(string objKey, global::System.Type classType, string key, int index)
		{
			if (!IsErrorAppearable(key, index))
			{
				return;
			}
			ClassifyErrorBase(
				string.Format(
					"オブジェクト辞書({0})の内容が{1}ではない、または内容が不当",
					objKey,
					classType
				),
				key,
				index
			);
		}

		private object ClassifyObject(object obj, string key, int index)
		{
			if (obj == null)
			{
				return null;
			}
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			// Plain values and lists are returned as they are, but every dictionary must be a
			// wrapper.
			if (dict == null)
			{
				return obj;
			}
			// 原始的特別ディクショナリー
			// "k"/"v"の形式

			// キー(->k)
			if (!dict.TryGetValue("k", out obj))
			{
				ClassifyError("オブジェクト辞書にキー\"k\"が存在しない", key, index);
				return null;
			}
			string typeKey = obj as string;
			if (string.IsNullOrEmpty(typeKey))
			{
				ClassifyError("辞書アイテム(キー\"k\")の内容が空", key, index);
				return null;
			}

			// バリュー(->v)
			if (!dict.TryGetValue("v", out obj))
			{
				ClassifyError("オブジェクト辞書にキー\"v\"が存在しない", key, index);
				return null;
			}
			if (obj == null)
			{
				ClassifyError("オブジェクト辞書(キー\"v\")の内容が空", key, index);
				return null;
			}

			// キーによる内容チェック
			switch (typeKey)
			{
				// "v" is Base64 text, as JSON gives it, or the bytes themselves.
				case "Data":
					try
					{
						obj = (obj as byte[]) ?? global::System.Convert.FromBase64String((string)obj);
					}
					catch (global::System.Exception)
					{
						SpecialDictClassifyError(typeKey, typeof(byte[]), key, index);
						return null;
					}
					break;
				case "Date":
					try
					{
						// Convert.ToInt64 accepts long ticks and other convertible values;
						// anything else fails and is reported.
						obj = new Date(new global::System.DateTime(global::System.Convert.ToInt64(obj)));
					}
					catch (global::System.Exception)
					{
						SpecialDictClassifyError(typeKey, typeof(Date), key, index);
						return null;
					}
					break;
				case "Dict":
					obj = obj as Dictionary<string, object>;
					if (obj == null)
					{
						SpecialDictClassifyError(typeKey, typeof(Dictionary<string, object>), key, index);
						return null;
					}
					break;
				// Real and String wrappers are not handled here and reach this error along with
				// unknown kinds.
				default:
					ClassifyError(
						string.Format(
							"辞書アイテム(キー\"k\":{0})が不当",
							typeKey
						),
						key,
						index
					);
					return null;
			}
			return obj;
		}

		protected override object ObjectForKeyInEach(string key)
		{
			// Key lookups pass index -1 so that errors name the key.
			return ClassifyObject(base.ObjectForKeyInEach(key), key, -1);
		}

		protected override object ObjectAtIndexInEach(int index)
		{
			// Index lookups pass a null key so that errors name the index.
			return ClassifyObject(base.ObjectAtIndexInEach(index), null, index);
		}

		public override bool Init(object root)
		{
			if (root == null)
			{
				Debug.LogError("rootがnull");
				return false;
			}
			// A wrapper root is unwrapped before the base sees it; one that fails to unwrap makes
			// Init return false.
			root = ClassifyObject(root, null, -1);
			if (root == null)
			{
				return false;
			}
			return base.Init(root);
		}
	}
}
