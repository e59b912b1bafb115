/*
 * Manages a vertical stack of keyed notification views inside its own rectangle.
 * AppearNotification either updates the text of a live view with the same key, or clones the seed
 * into the next slot and starts its animation. Views report back through WillDisappear as they
 * leave, and the views below them move up one slot. Each view reads the rectangle edges and width
 * measured in Awake for positioning and timing.
 */
using System;
using System.Collections.Generic;

namespace ADV.Controller {
  [System.Serializable()]
  public class NotificationController : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField()]
    UnityEngine.GameObject _viewSeed;

    List<ADV.Controller.NotificationView> _viewList;
    float _right;
    float _top;
    float _width;

    public float right {
      get {return _right;}
    }
    public float top {
      get {return _top;}
    }
    public float width {
      get {return _width;}
    }
    protected void Awake() {
      _viewList = new List<NotificationView>();
      UnityEngine.Rect rect = (base.transform as UnityEngine.RectTransform).rect;
      _right = rect.xMax;
      _top = rect.yMax;
      _width = rect.width;
    }
    NotificationView ViewWithKey(string key) {
      if (key != null) {
        foreach (NotificationView view in _viewList) {
          if (view.key == key)
            return view;
        }/*foreach*/
      }/*if*/
      return null;
    }
    /// <summary>
    /// A view that is already leaving counts as absent, so AppearNotification then creates a new
    /// view for the same key.
    /// </summary>
    public bool IsExistsNotification(string key) {
      NotificationView view = ViewWithKey(key);
      if (view == null)
        return false;
      return !view.isDisappearing;
    }
    public void AppearNotification(VELVEREN.System.LocalizedStrings locl, string key, string text, bool stay) {
      // Nothing is shown when the key is null, the text is empty or the display-information
      // preference is off. When locl is set, text is looked up as a localization key.
      if (key == null || string.IsNullOrEmpty(text) || !Settings.settings.gamePreferences.isDisplayInformation)
        return;
      if (locl != null)
        text = locl.StringWithKey(text);
      NotificationView view = ViewWithKey(key);
      if (view != null && !view.isDisappearing) {
        view.SetText(text);
        return;
      }/*if*/
      view = UnityEngine.Object.Instantiate(_viewSeed).GetComponent<NotificationView>();
      view.Setup(this, _viewList.Count, key, text);
      _viewList.Add(view);
      view.StartAppear(stay);
    }
    public void DisappearNotification(string key) {
      if (key == null)
        return;
      int cnt = _viewList.Count;
      // Runs backward because an Idle view removes itself from _viewList at once through
      // WillDisappear.
      for (int i = cnt - 1;i >= 0;i --) {
        NotificationView view = _viewList[i];
        if (view.key == key) {
          view.StartDisappear();
        }/*if*/
      }/*for*/
    }
    public void DisappearAllStayNotification() {
      int cnt = _viewList.Count;
      for (int i = cnt - 1;i >= 0;i --) {
        NotificationView view = _viewList[i];
        if (view.isStay) {
          view.StartDisappear();
        }/*if*/
      }/*for*/
    }
    public void WillDisappear(NotificationView view) {
      if (view == null)
        return;
      int index = _viewList.IndexOf(view);
      if (index < 0)
        return;
      _viewList.RemoveAt(index);
      int cnt = _viewList.Count;
      while (index < cnt) {
        _viewList[index].SetYPositionWithIndex(index);
        index ++;
      }/*while*/
    }
  }/*class NotificationController*/
}/*namespace*/
