/*
 * Plays a video from a URL through a VideoPlayer. Play sets the URL and starts a coroutine that
 * prepares the clip, applies the volume to each audio track, starts playback and polls every frame
 * until it ends. Abort changes the state, which the coroutine notices on its next frame; the
 * coroutine then stops the player and reports the final state to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

namespace VELVEREN.Controller {

[global::System.Serializable]
public class VideoController : MonoBehaviour {

	public enum State {
		Idle,
		Prepare,
		Play,
		Finish,
		Abort,
	}

	public delegate void PlayingFinished(VideoController ctrl,State state);

	[SerializeField]	private	VideoPlayer	_videoPlayer = null;

	private				State				_state = State.Idle;
	private				float				_volume = 1.0f;
	private				bool				_isBackground = false;
	private				Coroutine			_playingCoroutine = null;

	private void Awake() {
		if (_videoPlayer == null) {
			_videoPlayer = GetComponent<VideoPlayer>();
		}
	}

	public State state {
		get {
			return _state;
		}
	}

	/// <summary>
	/// Values outside 0..1 are ignored. A new volume takes effect only when a later Play finishes
	/// preparing.
	/// </summary>
	public float volume {
		get {
			return _volume;
		}
		set {
			if (value < 0.0f || value > 1.0f || value == _volume) {
				return;
			}
			_volume = value;
		}
	}

	public bool isPlaying {
		get {
			return _state == State.Prepare || _state == State.Play;
		}
	}

	public VideoPlayer videoPlayer {
		get {
			return _videoPlayer;
		}
	}

	public bool isVideoPlayerEnabled {
		get {
			return _videoPlayer.enabled;
		}
		set {
			_videoPlayer.enabled = value;
		}
	}

	public bool Play(string url,PlayingFinished finishedCallback) {
		if (url == null || _videoPlayer == null) {
			return false;
		}
		// Any previous run is stopped without its callback being called.
		if (_playingCoroutine != null) {
			StopCoroutine(_playingCoroutine);
		}
		_videoPlayer.url = url;
		_state = State.Prepare;
		_playingCoroutine = StartCoroutine(PlayingVideo(finishedCallback));

		return true;
	}

	private IEnumerator PlayingVideo(PlayingFinished finishedCallback) {
		_videoPlayer.Prepare();
		while (_videoPlayer.isPrepared == false) {
			if (isPlaying == false) {
				FinishVideo(finishedCallback);
				yield break;
			}
			yield return null;
		}

		// Per-track volume is set only when the player allows direct audio volume.
		if (_videoPlayer.canSetDirectAudioVolume) {
			for (ushort num = _videoPlayer.audioTrackCount,index = 0; index < num; ++index) {
				_videoPlayer.SetDirectAudioVolume(index,_volume);
			}
		}

		_videoPlayer.Play();
		// While the application is paused, this loop keeps waiting whatever the player's isPlaying
		// reports.
		while (_isBackground || _videoPlayer.isPlaying) {
			if (isPlaying == false) {
				FinishVideo(finishedCallback);
				yield break;
			}
			yield return null;
		}
		// Reaching this point means playback ended on its own, so it is reported as Finish. The
		// early exits report the state set by Abort.
		_state = State.Finish;
		FinishVideo(finishedCallback);
	}

	private void FinishVideo(PlayingFinished finishedCallback) {
		_videoPlayer.Stop();
		if (finishedCallback != null) {
			finishedCallback(this,_state);
		}
	}

	public void Abort() {
		if (isPlaying) {
			_state = State.Abort;
		}
	}

	private void OnApplicationPause(bool pauseStatus) {
		_isBackground = pauseStatus;
	}
}

}
