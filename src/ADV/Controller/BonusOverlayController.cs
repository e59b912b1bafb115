/*
 * A VideoController subclass that overlays the bonus screen with a movie shown through a render
 * texture, a still image, or nothing. Setting mode activates or hides the GameObject and enables
 * the video player only for Video. For Video it points the RawImage at the render texture; for
 * Image it leaves the texture to imageTexture. Clicks abort a playing video. Otherwise they go to
 * the handler given to Init, along with whether the right mouse button was released.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using VELVEREN.System.Collections.Generic;
using VELVEREN.UnityEngine;
using VELVEREN.UnityEngine.UI;
using VELVEREN.Controller;


namespace ADV.Controller {
  //==============================
  // BonusOverlayController

  // ビデオ・画像を表示するオーバレイコントローラコンポーネント

  [Serializable]
  public class BonusOverlayController : VideoController {

    //============================================================
    // フィールド

    // 画像表示用UIコンポーネント

    [SerializeField]
    RawImage _image;

    /// <summary>
    /// Init sets this field and _myImage, and it must run before mode changes because the setter
    /// uses _myImage.
    /// </summary>
    OverlayClicked _clicked;  // 初期化で

    Image _myImage;  // 初期化で
    
    /// <summary>
    /// Created the first time Video mode is entered, sized to the window, and reused afterward.
    /// </summary>
    RenderTexture _videoTex;  // 現在

    // Nil以外の場合に表示される。
    // RendertTextureかTexture。

    public enum Mode {
      /// <summary>
      /// In Nil the GameObject is deactivated and both textures are cleared.
      /// </summary>
      Nil,   // パススルーしてクリックはできない
      Video,
      Image,
    };

    public delegate void OverlayClicked(BonusOverlayController ctrl, bool right);

    Mode _mode;

    //============================================================
    // パブリックメソッド

    public void Init(OverlayClicked clicked) {
      _clicked = clicked;
      _myImage = GetComponent<Image>();
    }

    // 状態

    public Mode mode {
      get { return _mode; }
      set {
        if (value == _mode)
          return;

        _mode = value;

        // 初期値設定
        var active = true;
        var visible = false;
        var chgImgTex = false;
        var transparent = false;
        UnityEngine.Color myClr = Color.white;  // 白
        UnityEngine.Color imgClr = Color.clear;

        // モードの選別
        switch (_mode) {
        case Mode.Nil:
          // Nilなら無効化、透明にする、テクスチャも解除
          active = false;
          transparent = true;
          break;
        case Mode.Video:
          // Videoなら、可視化
          visible = true;
          chgImgTex = true;
          imgClr = Color.white;  // 白

          // RenderTextureが無い場合は有効化して作る
          if (_videoTex == null) {
            var _ = videoPlayer;  // HACK: 無効なものは無効化中でも使えるように

            var settings = Settings.settings;
            _videoTex = new RenderTexture(settings.windowWidth, settings.windowHeight, 0,
                                         RenderTextureFormat.ARGB32);
            _videoTex.name = "Video RenderTexture";
            _videoTex.Create();
          }
          break;
        case Mode.Image:
          // Imageなら自前クリアでImageコンポーネントだけ出す
          myClr = Color.clear;
          break;
        }

        // 設定反映
        gameObject.SetActive(active);
        // In Image mode the overlay's own Image turns clear so only the RawImage shows; in the
        // other modes it is white.
        _myImage.color = myClr;

        // 可視化の有無によって動画再生コンポーネントの有効化処理を行う
        isVideoPlayerEnabled = visible;

        // ビデオを出すときは activeなビデオプレイヤーの targetTexture に Render Texture を、
        // 画像を出すときは Imageコンポーネントに Texture を設定
        // 表示上不要な方を nulll にしておく
        _image.texture = videoPlayer.targetTexture = (!transparent && chgImgTex) ? _videoTex : null;
        // Image mode leaves the RawImage clear with no texture, so callers set imageTexture and
        // imageColor after switching, as BonusCGController does.
        _image.color = imgClr;
      }
    }

    // modeがMode.Imageの場合にimageTextureを取得・設定できる

    public Texture imageTexture {
      get { return (_mode == Mode.Image) ? _image.texture : null; }
      set {
        // Ignored unless in Image mode, so the mode must be set first.
        if (_mode != Mode.Image)
          return;
        if (value == _image.texture)
          return;

        _image.texture = value;
      }
    }

    // modeがMode.Imageの場合にimageColorを取得・設定できる

    public Color imageColor {
      get { return (_mode == Mode.Image) ? _image.color : Color.white; }
      set {
        if (_mode != Mode.Image)
          return;
        _image.color = value;
      }
    }

    public void Clicked() {
      if (_mode == Mode.Video) {
        Abort();
        return;
      }

      // GetMouseButtonUp(1) is true only during the frame the right button is released.
      if (_clicked != null)
        _clicked(this, Input.GetMouseButtonUp(1));
    }
    
  }  // class BonusOverlayController

}  // namespace ADV.Controller
