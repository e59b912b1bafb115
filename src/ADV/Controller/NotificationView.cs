/*
 * Animates one notification. It slides in from its controller's right edge, then either stays
 * until told to go, or waits and slides back out. After leaving, it removes itself from the
 * controller and is destroyed. Phase records where the view is in that sequence, and
 * StartDisappear can cut it short with a fade.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Controller {
  [System.Serializable()]
  public class NotificationView : UnityEngine.MonoBehaviour {
    public const float DEFAULT_WAIT_TIME = 0.5f;
    public const float DEFAULT_DISAPPEAR_TIME = 0.5f;

    [UnityEngine.SerializeField()]
    UnityEngine.UI.Text _textPart;

    private enum Phase : byte {
      Idle,
      Appear,
      Wait,
      Disappear,
      Stay
    };    

    CanvasGroup _canvasGroup;
    NotificationController _notfCtrl;
    Phase _phase;
    string _key;
    float _width;
    bool _stay;

    public string key {
      get {return _key;}
    }
    public bool isStay {
      get {return _stay;}
    }
    /// <summary>
    /// With a null controller or key, the view is left unparented and unpositioned.
    /// </summary>
    public void Setup(NotificationController controller, int index, string key, string text) {
      if (controller == null || key == null) {
        Debug.Log("controllerまたはkeyがnull");
        return;
      }/*if*/
      _notfCtrl = controller;
      _key = key;
      transform.SetParent(controller.transform, false);
      SetXPosition(0.0f);
      SetYPositionWithIndex(index);
      SetText(text);
    }
    /// <summary>
    /// Resizes only when the text actually changes. The view's width is the text's preferred width
    /// plus 64, and it also sets the slide distance and duration.
    /// </summary>
    public void SetText(string text) {
      if (text == _textPart.text)
        return;
      _textPart.text = text;
      RectTransform rt = GetComponent<RectTransform>();
      Vector2 sizeDelta = rt.sizeDelta;
      _width = _textPart.preferredWidth + 64.0f;
      sizeDelta.x = _width;
      rt.sizeDelta = sizeDelta;
    }
    public void SetYPositionWithIndex(int index) {
      if (_notfCtrl == null)
        return;
      RectTransform rt = transform as RectTransform;
      Vector3 corner = rt.localPosition;
      // Slots stack downward from the controller's top: top 300, height 40 and index 2 give 300 -
      // 8 - 80 = 212.
      corner.y = _notfCtrl.top - 8.0f - (float)index * rt.sizeDelta.y;
      rt.localPosition = corner;
    }
    private void SetXPosition(float xofs) {
      Transform trnsfrm = transform;
      Vector3 pos = trnsfrm.localPosition;
      pos.x = xofs;
      pos.x += _notfCtrl.right;
      trnsfrm.localPosition = pos;
    }
    public void StartAppear(bool stay) {
      if (_phase != Phase.Idle)
        return;
      _stay = stay;
      _phase = Phase.Appear;
      StartCoroutine(DoAnimation());
    }
    IEnumerator DoAnimation() {
      // Slide time scales with the view's width relative to the controller: a 300-wide view in a
      // 600-wide controller slides for 0.75 seconds.
      float totalTime = _width * 1.5f / _notfCtrl.width;
      float time = 0.0f;
      while ((time += Time.deltaTime) < totalTime) {
        SetPositionWithRatio(VELVEREN.Anim.BuiltinCurve.EaseOut(time / totalTime));
        yield return null;
      }/*while*/
      SetPositionWithRatio(1.0f);
      if (_stay) {
        _phase = Phase.Stay;
        yield break;
      }/*if*/
      // Non-staying views hold for two seconds, then slide back out along the same path and remove
      // themselves.
      _phase = Phase.Wait;
      time = 0.0f;
      do {
        yield return null;
      } while ((time += Time.deltaTime) < 2.0f);
      _phase = Phase.Disappear;
      time = 0.0f;
      while ((time += Time.deltaTime) < totalTime) {
        SetPositionWithRatio(1.0f - VELVEREN.Anim.BuiltinCurve.EaseIn(time / totalTime));
        yield return null;
      }/*while*/
      Disappear();
    }
    private void Disappear() {
      _notfCtrl.WillDisappear(this);
      UnityEngine.Object.Destroy(gameObject);
    }
    void SetPositionWithRatio(float ratio) {
      // Ratio 0 places the view at the controller's right edge; ratio 1 shifts it left by its
      // width minus 8.
      SetXPosition(-ratio * (_width - 8.0f));
    }
    public bool isDisappearing {
      get {
        return _phase == Phase.Disappear;
      }
    }
    /// <summary>
    /// A running appear or wait animation is stopped and replaced by a fade, and a staying view
    /// fades the same way. Once the phase is Disappear, further calls are ignored, including during
    /// the slide-out.
    /// </summary>
    public void StartDisappear(float waitTime = 0.0f) {
      switch (_phase) {
      case Phase.Idle:
        Disappear();
        goto case Phase.Stay;
      default:
        StopAllCoroutines();
        goto case Phase.Stay;
      case Phase.Stay:
        _phase = Phase.Disappear;
        StartCoroutine(DoDisappear(waitTime));
        break;
      case Phase.Disappear:
        break;
      }/*switch*/
    }
    IEnumerator DoDisappear(float waitTime) {
      if (waitTime > 0.0f)
        yield return new WaitForSeconds(waitTime);
      float time = 0.0f;
      while ((time += Time.deltaTime) < DEFAULT_DISAPPEAR_TIME) {
        _canvasGroup.alpha = 1.0f - VELVEREN.Anim.BuiltinCurve.Linear(time / DEFAULT_DISAPPEAR_TIME);
        yield return null;
      }/*while*/
      Disappear();
    }
    protected void Awake() {
      _canvasGroup = GetComponent<CanvasGroup>();
    }
  }/*class NotificationView*/
}/*namespace*/
