/*
 * Drives the AudioSource on its own GameObject as background music, fading the current clip out
 * before a new one starts. The key-only StartBGM resolves a clip from system resources and marks
 * the key as listened. Both StartBGM overloads then hand the clip to PlayBGM, which records the
 * key and runs a single ChangeBGM coroutine at a time. The volume is always the preferences BGM
 * volume times the fade ratio, reduced further while the decreased flag is set.
 */
using UnityEngine;
using System.Collections;


namespace ADV.Controller {

  //==============================
  // BGMController

  // BGM再生コントローラコンポーネント

  public class BGMController : MonoBehaviour {

    //============================================================
    // 定数

    // フェードイン・アウト時間

    public const float BGM_CHANGE_TIME_DEFAULT = 2.0f;
    /// <summary>
    /// ChangeBGM clamps any requested change time into this range, so 0.2 becomes 1 and 8 becomes
    /// 5.
    /// </summary>
    public const float BGM_CHANGE_TIME_MIN     = 1.0f;
    public const float BGM_CHANGE_TIME_MAX     = 5.0f;

    //============================================================
    // フィールド

    // コンポーネント

    private AudioSource _audioSource;

    // 現在のBGMのリソースキー (nullならナシ。デフォルトで)

    private string _rsrcKey;

    // 音量を抑えているか (デフォルトで)

    private bool _volumeDecreased;

    // 音量に掛ける比率 (デフォルトで)

    private float _volumeRatio = 1.0f;

    // 変更コルーチン (デフォルトで)

    private Coroutine _changeCoroutine;

    //============================================================
    // パブリックメソッド

    // アウェイク時
    
    void Awake() {
      // The AudioSource must sit on the same GameObject; without it both StartBGM overloads return
      // early.
      _audioSource = GetComponent<AudioSource>();
      if (_audioSource == null)
        Debug.LogError("制御するAudioSourceが見つからない");
    }

    // リソースキー

    public string resourceKey { get { return _rsrcKey; } }

    // 音量が抑えられているか

    public bool isVolumeDecreased {
      get { return _volumeDecreased; }
      set {
        if (value == _volumeDecreased)
          return;

        _volumeDecreased = value;
        // SetVolume multiplies the preference volume by the fade ratio and by 0.45 when decreased,
        // so a preference of 0.8 at full ratio becomes 0.36.
        SetVolume();
      }
    }

    // BGMを切り替える
    
    public void StartBGM(string rsrcKey, float changeTime = BGM_CHANGE_TIME_DEFAULT) {
      // string.Equals treats two nulls as equal, so asking for silence while nothing is set does
      // nothing.
      if (string.Equals(rsrcKey, _rsrcKey) || _audioSource == null)
        // BGMを切り替える必要がない、または既に無効化されている
        return;

      if (rsrcKey != null) {
        Settings.settings.anyInfos.bgmInfoList.SetListenedWithID(rsrcKey);
      }

      // リソース情報取得
      var sysRsrcs = Settings.settings.systemResources;
      AudioClip clip = null;
      if (rsrcKey != null) {
        clip = sysRsrcs.AudioClipWithKey(rsrcKey);
        if (clip == null) {
          Debug.LogErrorFormat("BGM {0} が見つからない", rsrcKey);
          // A key with no clip is turned into null, so the change fades out to silence and the
          // stored key also becomes null.
          rsrcKey = null;
        }
      }

      // 再生開始
      PlayBGM(rsrcKey, clip, changeTime);
    }

    // BGM 切替

    public void StartBGM(string rsrcKey, AudioClip audioClip, float changeTime) {
      // This overload needs both a key and a clip, and it skips the listened-list update done by
      // the key-only overload.
      if (rsrcKey == null || audioClip == null) {
        Debug.LogError("rsrcKeyがnullまたはaudioClipがnull");
        return;
      }

      if (string.Equals(rsrcKey, _rsrcKey) || _audioSource == null)
        // BGMを切り替える必要がない、または既に無効化されている
        return;

      PlayBGM(rsrcKey, audioClip, changeTime);
    }

    /// <summary>
    /// PlayBGM relies on the AudioSource check already done by both callers.
    /// </summary>
    void PlayBGM(string rsrcKey, AudioClip clip, float changeTime) {
      // 現在のBGMのリソースキーを更新
      _rsrcKey = rsrcKey;

      // 現在再生中のBGM変更コルーチンを強制終了
      if (_changeCoroutine != null) {
        // An interrupted fade stops playback outright, so the next ChangeBGM finds no clip and
        // skips its fade-out.
        StopCoroutine(_changeCoroutine);
        _changeCoroutine = null;
        _audioSource.Stop();
        _audioSource.clip = null;        
      }

      // BGM 変更(切替)コルーチン実行開始
      _changeCoroutine = StartCoroutine(ChangeBGM(clip, changeTime));
    }

    // BGM 変更(切替)コルーチン

    IEnumerator ChangeBGM(AudioClip clip, float changeTime) {
      if (changeTime < BGM_CHANGE_TIME_MIN)
        changeTime = BGM_CHANGE_TIME_MIN;
      else if (changeTime > BGM_CHANGE_TIME_MAX)
        changeTime = BGM_CHANGE_TIME_MAX;

      // 現在再生中のBGMを changeTime 秒以内にフェードアウトさせる
      if (_audioSource.clip != null)
        for (var time = changeTime - Time.deltaTime; time > 0.0f; time -= Time.deltaTime) {
          // With changeTime 2 and frames of 0.5 seconds, the ratio goes 0.75, 0.5, 0.25, and then
          // the loop ends and the old clip stops.
          _volumeRatio = time / changeTime;
          SetVolume();
          yield return null;
        }

      // サウンドソース停止
      _volumeRatio = 1.0f;
      _audioSource.Stop();
      _audioSource.clip = null;

      // 指定のBGM AudioClip があれば [安全弁: nullチェック]
      if (clip != null) {
        // AudioSrouce.cip に指定AudioClip設定 & クリップの音量調整 & 再生開始
        _audioSource.clip = clip;
        // The ratio is back at 1, so the new clip starts at full preference volume with no
        // fade-in.
        SetVolume();
        _audioSource.Play();
      }

      // BGM変更コルーチン終了フラグ設定
      _changeCoroutine = null;
    }

    // BGM停止

    public void StopBGM() {
      // 現在のBGMのリソースキーを更新
      _rsrcKey = null;

      // 現在再生中のBGM変更コルーチンを強制終了
      if (_changeCoroutine != null) {
        // Unlike PlayBGM, this stops the source whether or not a change was running, and it
        // applies no fade.
        StopCoroutine(_changeCoroutine);
        _changeCoroutine = null;
      }

      // サウンドソース停止
      _audioSource.Stop();
      _audioSource.clip = null;
    }

    // 音量を調整する

    public void SetVolume() {
      // ベースの音量
      var vol = Settings.settings.gamePreferencesReflectData.bgmVolume * _volumeRatio;

      // 低下させる
      if (_volumeDecreased)
        vol *= 0.45f;

      // 音源コンポーネントに設定する
      _audioSource.volume = vol;
    }

  }  // class BGMController

}  // namespace ADV.Controller
