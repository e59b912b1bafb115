using System;
using System.Collections.Generic;

using UnityEngine;

namespace VELVEREN {
/// <summary>
/// Tick実行中に、アイテムを全部実行し、かつスレッドで生成されたタスクを処理するクラスです。
/// 
/// 登録したアイテムは毎回全部呼ぶので、大量にタスクを登録するとメインスレッドの実行時間が長くなって
/// しまうので注意してください。
/// 
/// アイテムがfalseを返したら、完了とみなしてリストから削除します。
/// 
/// アイテムの中からTick()を呼んではいけないです。
/// </summary>
public class Ticker {

	//////////////////////////////////////////////////////////////////////////
	/// private members

	List<TickerItem> _itemList;

	//////////////////////////////////////////////////////////////////////////
	/// init

	public Ticker()
	{
		_itemList = new List<TickerItem>(10);
	}

	/// public methods

	/// <summary>
	/// タスクを追加する。
	/// </summary>
	/// <returns><c>false</c>, if item was null or already added., <c>true</c> otherwise.</returns>
	/// <param name="item">Item.</param>
	public bool Add(TickerItem item)
	{
		if (item == null) {
			return false;
		}
		// Add takes the lock so it can be called from other threads while Tick runs.
		lock (_itemList) {
			if (_itemList.IndexOf (item) >= 0) {
				return false;
			}
			_itemList.Add (item);
		}
		return true;
	}
	
	/// <summary>
	/// アイテムを実行する。
	/// </summary>
	/// <returns>未完了のアイテムが残っている場合は<c>true</c>、そうでない場合は<c>false</c>が返る。</returns>
	public bool Tick()
	{
		// Starting true skips removal on the first pass, when index is still -1.
		var flag = true; // 最初のループの回りこみを防ぐために意味をもたせています。
		var index = -1;
		for(TickerItem item; ; ) {
			lock (_itemList) {
				if (!flag) {
					// 実行完了したアイテムを削除してindexを補正する。
					// ひとつのループに一個しか実行しないので、複数処理は考慮不要です。
					_itemList.RemoveAt(index);
					--index;
				}
				var count = _itemList.Count;
				if ((++index) >= count) {
					// Returns whether unfinished items remain; an empty list gives false.
					return count != 0;
				}
				item = _itemList [index];
			}
			// Called outside the lock so a slow item does not block Add; an item added during the
			// call is picked up later in the same Tick if it lands beyond index.
			flag = item (); // ロックの外で実行する。
		}
	}

	///////////////////////////////////////////////////////////////////////////
	/// delegate

	public delegate bool TickerItem();
}
}
