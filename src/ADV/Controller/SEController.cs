/*
 * Plays sound effects on two audio sources, one for single shots and one for loops. Each source's
 * output is its own stored volume times a shared base volume. Enumerating the controller yields
 * both sources, and Clear uses this to stop them.
 */
using System;
using System.Collections;

namespace ADV.Controller {
  [System.Serializable()]
  public class SEController : UnityEngine.MonoBehaviour, IEnumerable {
    [UnityEngine.SerializeField()]
    UnityEngine.AudioSource _onceSrc;
    [UnityEngine.SerializeField()]
    UnityEngine.AudioSource _loopSrc;

    float _onceVolume = 1.0f;
    float _loopVolume = 1.0f;
    float _baseVolume = 1.0f;
    
    #region IEnumerable
    public IEnumerator GetEnumerator() {
      yield return _onceSrc;
      yield return _loopSrc;
      yield break;
    }
    #endregion //IEnumerable
    public void Clear() {
      StopAllCoroutines();
      foreach (UnityEngine.AudioSource src in this) {
        StopSE(src);
      }/*foreach*/
    }
    private void StopSE(UnityEngine.AudioSource src) {
      src.Stop();
      src.clip = null;
    }
    /// <summary>
    /// A new request replaces whatever clip the chosen source was playing; an empty key or a null
    /// clip only logs an error.
    /// </summary>
    public void StartSE(string rsrcKey, UnityEngine.AudioClip clip, float volume, bool isLoop) {
      if (string.IsNullOrEmpty(rsrcKey) || (clip == null)) {
        UnityEngine.Debug.LogError("rsrcKeyが空、clipがnull");
        return;
      }/*if*/
      UnityEngine.AudioSource src;
      if (isLoop) {
        src = _loopSrc;
        _loopVolume = volume;
      } else {
        src = _onceSrc;
        _onceVolume = volume;
      }/*if*/
      src.clip = clip;
      src.volume = volume * _baseVolume;
      src.Play();
    }
    /// <summary>
    /// A time of zero or less stops the loop at once and also cancels any fade in progress. A
    /// positive time fades linearly from the current volume, so 0.8 over 2 seconds is 0.4 after one
    /// second.
    /// </summary>
    public void StopLoop(float time) {
      if (time < 0.0f)
        UnityEngine.Debug.LogError("timeが不当");
      if (time <= 0.0f) {
        StopAllCoroutines();
        StopSE(_loopSrc);
        return;
      }/*if*/
      StartCoroutine(StoppingLoop(time));
    }
    private IEnumerator StoppingLoop(float totalTime) {
      float startVolume = _loopSrc.volume;
      float time = 0.0f;
      do {
        _loopSrc.volume = startVolume * (totalTime - time) / totalTime;
        yield return null;
      } while ((time += UnityEngine.Time.deltaTime) < totalTime);
      StopSE(_loopSrc);
    }
    public void SetBaseVolume(float volume) {
      volume = UnityEngine.Mathf.Clamp(volume, 0.0f, 1.0f);
      if (volume == _baseVolume)
        return;
      _baseVolume = volume;
      _SetVolume(_onceSrc, _onceVolume);
      _SetVolume(_loopSrc, _loopVolume);
    }
    void _SetVolume(UnityEngine.AudioSource src, float volume) {
      src.volume = volume * _baseVolume;
    }
    /// <summary>
    /// The unchanged check compares the raw argument, while the stored value is clamped into 0..1.
    /// </summary>
    public void SetLoopVolume(float volume) {
      if (_loopVolume == volume)
        return;
      _loopVolume = UnityEngine.Mathf.Clamp(volume, 0.0f, 1.0f);
      _SetVolume(_loopSrc, _loopVolume);
    }
  }/*class SEController*/
}/*namespace*/
