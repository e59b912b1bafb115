/*
 * Virtualizes a vertical list inside a ScrollRect, so only items that overlap the visible range
 * have GameObjects. Those objects come from the data source's PrepareListItemAt and go back
 * through ReleaseListItemAt. Changing the scroll rect, data source, cell height or height mode
 * sets a recalc flag. The next MoveLast or ScrollPositionChanged then releases every cell,
 * recomputes item positions and sizes the content to the total height. ScrollPositionChanged must
 * be called whenever the content moves; it keeps cells that stay visible and releases or adds only
 * those at the edges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VELVEREN.Controller {

public class ListViewController {

	/// <summary>
	/// Stores the top offset and height of one item in custom-height mode. Offsets are running
	/// sums, so heights 80, 120 and 80 give ypos 0, 80 and 200, and a total of 280.
	/// </summary>
	private struct CellHeight {
		private float	_ypos;
		private float	_height;

		public float ypos {
			get {
				return _ypos;
			}
		}

		public float height {
			get {
				return _height;
			}
		}

		public CellHeight(float ypos,float height) {
			_ypos = ypos;
			_height = height;
		}
	}

	private	ScrollRect			_scrollRect = null;
	private	ListViewControllerDelegate	_dlg = null;
	private	ListViewControllerDataSource	_ds = null;

	/// <summary>
	/// Live cells in ascending item order, where _cellList[k] shows item _cellStartIndex + k.
	/// _insCellList is scratch space for _AddCell.
	/// </summary>
	private	List<GameObject>	_cellList = null;
	private	List<GameObject>	_insCellList = null;
	private	List<CellHeight>	_cellHeightList = null;
	private float				_cellHeight = 80.0f;

	private	int					_cellStartIndex = 0;
	private	int					_cellCount = 0;
	private	float				_displayedHeight = 0.0f;
	private	float				_totalCellHeight = 0.0f;
	private	float				_prevStartPos = -1.0f;

	private	bool				_customCellHeightEnabled = false;

	private	bool				_recalcNeeded = false;

	public ScrollRect scrollRect {
		get {
			return _scrollRect;
		}
		set {
			if (value == _scrollRect) {
				return;
			}
			_scrollRect = value;
			_recalcNeeded = true;
		}
	}

	public ListViewControllerDelegate listViewControllerDelegate {
		get {
			return _dlg;
		}
		// Forces a recalc only when per-item heights have already been computed, because the
		// delegate supplies only those heights.
		set {
			if (value == _dlg) {
				return;
			}
			_dlg = value;
			if (_cellHeightList != null) {
				_recalcNeeded = true;
			}
		}
	}

	public ListViewControllerDataSource listViewControllerDataSource {
		get {
			return _ds;
		}
		set {
			if (_ds == value) {
				return;
			}
			_ds = value;
			_recalcNeeded = true;
		}
	}

	public float cellHeight {
		get {
			return _cellHeight;
		}
		set {
			// Heights of zero or less are ignored.
			if (value <= 0.0f || value == _cellHeight) {
				return;
			}
			_cellHeight = value;
			_recalcNeeded = true;
		}
	}

	public bool isCustomCellHeightEnabled {
		get {
			return _customCellHeightEnabled;
		}
		set {
			if (value == _customCellHeightEnabled) {
				return;
			}
			_customCellHeightEnabled = value;
			_recalcNeeded = true;
		}
	}

	/// <summary>
	/// Items are released with their absolute item index; if there is no data source, the cell
	/// objects are destroyed instead. This sets the recalc flag, so clearing items always leads to
	/// a full rebuild on the next update.
	/// </summary>
	public void ClearItems() {
		if (_cellList != null) {
			if (_ds != null) {
				for (int i = _cellList.Count,count = 0; count < i; ++count) {
					_ds.ReleaseListItemAt(count + _cellStartIndex,_cellList[count]);
				}
				_cellList.Clear();
			}
			else {
				foreach (var cell in _cellList) {
					Object.Destroy(cell);
				}
				_cellList.Clear();
			}
		}
		_cellStartIndex = 0;
		_cellCount = 0;
		_prevStartPos = -1.0f;
		_totalCellHeight = 0.0f;
		_recalcNeeded = true;
	}

	private bool RecalcIfNeeded() {
		if (_recalcNeeded == false) {
			return true;
		}
		if (_cellList == null) {
			_cellList = new List<GameObject>();
			_insCellList = new List<GameObject>();
		}
		// ClearItems sets _recalcNeeded again, so the flag must be cleared after this call and
		// after the readiness check. Returning false here leaves the flag set, so the next call
		// retries.
		ClearItems();	// return to be sure to clear
		// validate whether a component is ready for calculation or not
		if (_scrollRect == null || _ds == null) {
			return false;
		}
		_recalcNeeded = false;
		// The visible height comes from the ScrollRect's own sizeDelta, whereas MoveLast uses the
		// viewport's height.
		_displayedHeight = ((RectTransform)_scrollRect.transform).sizeDelta.y;
		if (_ds != null) {
			_cellCount = _ds.listItemCount;
			float height;
			if (_customCellHeightEnabled) {
				if (_cellHeightList == null) {
					_cellHeightList = new List<CellHeight>();
				}
				else {
					_cellHeightList.Clear();
				}
				height = 0.0f;
				for (int i = 0; i < _cellCount; ++i) {
					var cellHeight = _CellHeightAt(i);
					_cellHeightList.Add(new CellHeight(height,cellHeight));
					height += cellHeight;
				}
			} else {
				_cellHeightList = null;
				height = _cellCount * _cellHeight;
			}
			_totalCellHeight = height;
			var rt = _scrollRect.content;
			var size = rt.sizeDelta;
			size.y = _totalCellHeight;
			rt.sizeDelta = size;
		}
		return true;
	}

	/// <summary>
	/// A delegate height is used only in custom mode and only when it is positive. Otherwise the
	/// default cell height applies.
	/// </summary>
	private float _CellHeightAt(int index) {
		if (_customCellHeightEnabled && _dlg != null) {
			var height = _dlg.ListItemHeightAt(index);
			if (height > 0.0f) {
				return height;
			}
		}
		return _cellHeight;
	}

	private float _CellPositionAt(int index) {
		if (_customCellHeightEnabled) {
			return _cellHeightList[index].ypos;
		}
		return index * _cellHeight;
	}

	public void MoveLast() {
		if (RecalcIfNeeded() == false) {
			return;
		}
		var rt = _scrollRect.content;
		var pos = rt.localPosition;
		// The furthest scroll offset is the total height minus the viewport height, clamped to 0.
		// For example, 800 and 300 give 500.
		float maxPos = _totalCellHeight - _scrollRect.viewport.sizeDelta.y;
		if (maxPos < 0.0f) {
			maxPos = 0.0f;
		}
		if (maxPos != pos.y) {
			pos.y = maxPos;
			rt.localPosition = pos;
		}
		_prevStartPos = pos.y;

		ScrollPositionChanged();
	}

	public GameObject CellAt(int index) {
		if (_cellList == null) {
			return null;
		}
		index -= _cellStartIndex;
		if (index < 0 || index >= _cellList.Count) {
			return null;
		}
		return _cellList[index];
	}

	public void ScrollPositionChanged() {
		if (RecalcIfNeeded() == false) {
			return;
		}
		if (_scrollRect == null || _ds == null) {
			return;
		}
		float startPos = _scrollRect.content.localPosition.y;
		int rmCount = _cellList.Count;
		int dispStartIndex;
		// Returns the last visible item and sets dispStartIndex to the first. A result of -1 means
		// nothing is visible, so every cell is released.
		int shownIndex = _CalclateScrollPositionDataIndice(startPos,_displayedHeight,out dispStartIndex);
		if (shownIndex < 0) {
			_RemoveCell(0,rmCount);
			_cellStartIndex = 0;
			return;
		}

		int addCount = (shownIndex - dispStartIndex + 1);
		_prevStartPos = startPos;
		if (dispStartIndex < 0) {
			if (rmCount > 0) {
				_RemoveCell(0,rmCount);
			}
			_cellStartIndex = 0;
			return;
		}

		// show all cell
		if (rmCount <= 0) {
			_AddCell(dispStartIndex,addCount,true);
			_cellStartIndex = dispStartIndex;
			return;
		}

		// Example: the cells were items 3..7 and items 5..9 are now visible. rmCount becomes 2, so
		// items 3 and 4 are released and the start moves to 5. rmHeaderCount is -2, so items 8 and
		// 9 are appended. Scrolling up to 1..5 instead gives rmCount -2 and rmHeaderCount 2: items
		// 6 and 7 are released and items 1..2 are inserted at the front.
		int prevDataIndex = _cellStartIndex;
		int prevLastDataIndex = prevDataIndex + rmCount - 1;
		// cases that none of cell is kept
		if (shownIndex < prevDataIndex || dispStartIndex > prevLastDataIndex) {
			_RemoveCell(0,rmCount);
			_AddCell(dispStartIndex,addCount,true);
			_cellStartIndex = dispStartIndex;
			return;
		}

		// delete unshown cell
		rmCount = dispStartIndex - prevDataIndex;
		if (rmCount > 0) {
			_RemoveCell(0,rmCount);
			// _cellStartIndex must advance right after the front removal, because _RemoveCell for
			// the tail computes item indices from it.
			_cellStartIndex += rmCount;
		}

		int rmHeaderCount = prevLastDataIndex - shownIndex;
		if (rmHeaderCount > 0) {
			_RemoveCell(_cellList.Count - rmHeaderCount,rmHeaderCount);
		}
		// add newly shown cell
		if (rmCount < 0) {
			_AddCell(dispStartIndex,-rmCount,true);
		}
		if (rmHeaderCount < 0) {
			_AddCell(prevLastDataIndex + 1,-rmHeaderCount,false);
		}
		_cellStartIndex = dispStartIndex;
	}

	private int _CalclateScrollPositionDataIndice(float startPos,float height,out int dispStartIndex) {
		if (_cellCount == 0) {
			dispStartIndex = -1;
			return -1;
		}

		// When the content is pulled past its top (a negative offset), the visible height shrinks
		// by the overshoot. If nothing remains, nothing is visible.
		if (startPos < 0.0f) {
			height += startPos;
			if (height <= 0.0f) {
				dispStartIndex = -1;
				return -1;
			}
			startPos = 0.0f;
		}

		float endPos = startPos + height;
		if (_customCellHeightEnabled == false) {
			// shown start index and end index
			dispStartIndex = Mathf.FloorToInt(startPos / _cellHeight);
			if (dispStartIndex < 0) {
				dispStartIndex = 0;
			}
			int shownIndex = Mathf.FloorToInt(endPos / _cellHeight);
			int listItemCount = _ds.listItemCount;
			if (shownIndex >= listItemCount) {
				shownIndex = listItemCount - 1;
			}
			return shownIndex;
		}

		// optimize by iterating from prev start position if scroll direction is
		// from top to bottom
		int	sindex,eindex,iterAdd;
		// Scans forward from the current first cell when scrolling down, or backward from the
		// current last cell when scrolling up. An item is visible if it starts before endPos and
		// ends at or after startPos. The first hit sets both indices, and the scan then extends
		// until the first invisible item.
		if (startPos >= _prevStartPos) {
			sindex = _cellStartIndex;
			eindex = _cellCount;
			iterAdd = 1;
		} else {
			sindex = _cellStartIndex + _cellList.Count - 1;
			if (sindex < 0) {
				sindex = 0;
			}
			eindex = -1;
			iterAdd = -1;
		}
		// find the first show item
		dispStartIndex = -1;
		int endIndex = -1;

		bool needBreak = false;
		int c = sindex;
		do {
			CellHeight ch = _cellHeightList[c];
			float ypos = ch.ypos;
			bool on = ypos < endPos;
			if (on) {
				ypos += ch.height;
				on = (ypos >= startPos);
			}
			if (needBreak) {
				if (on == false) {
					break;
				}
				endIndex = c;
			} else {
				if (on) {
					endIndex = dispStartIndex = c;
					needBreak = true;
				}
			}
			c += iterAdd;
		} while (c != eindex);
		// A backward scan finds the last visible item first, so the pair is swapped.
		if (iterAdd < 0) {
			// swap
			int d = dispStartIndex;
			dispStartIndex = endIndex;
			endIndex = d;
		}
		return endIndex;
	}

	private void _RemoveCell(int startIndex,int count) {
		int endIndex = startIndex + count;
		for (int i = startIndex; i < endIndex; ++i) {
			_ds.ReleaseListItemAt(i + _cellStartIndex,_cellList[i]);
		}
		_cellList.RemoveRange(startIndex,count);
	}

	/// <summary>
	/// New cells are collected first and then inserted as one block at the front or the end, which
	/// keeps _cellList in item order. Each cell gets a y of minus its list offset, so later items
	/// sit lower in the content.
	/// </summary>
	private void _AddCell(int startIndex,int count,bool top) {
		int endIndex = startIndex + count;
		for (int i = startIndex; i < endIndex; ++i) {
			GameObject cell = _ds.PrepareListItemAt(i);
			Transform ct = cell.transform;
			ct.SetParent(_scrollRect.content,false);
			ct.localPosition = new Vector3(0.0f,-_CellPositionAt(i),0.0f);
			_insCellList.Add(cell);
		}
		_cellList.InsertRange((top) ? 0 : _cellList.Count,_insCellList);
		_insCellList.Clear();
	}
}

}
