// Stand-in for the engine's UnityEngine.Networking (UnityWebRequest and its download handlers): not the engine.
// Only file:// URLs, which is all the code asks for: the file is read on a worker thread, as the engine downloads off
// the main thread, and the operation completes on the next frame.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		volatile bool m_Aborted;
		volatile bool m_Done;

		internal UnityWebRequest(string url, DownloadHandler downloadHandler)
		{
			this.url = url;
			this.downloadHandler = downloadHandler;
		}

		public string url { get; private set; }
		public DownloadHandler downloadHandler { get; private set; }
		/// <summary>True once the file is read, on whichever thread asks, as in the engine.</summary>
		public bool isDone
		{
			get { return m_Done; }
		}

		public bool isNetworkError { get; private set; }
		public string error { get; private set; }

		/// <summary>A file:// request has no HTTP status, so never an HTTP error.</summary>
		public bool isHttpError
		{
			get { return false; }
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, new DownloadHandler());
		}

		/// <summary>The path of a file:// URL; anything else is taken as a path.</summary>
		internal static string LocalPath(string url)
		{
			return url != null && url.StartsWith("file://", StringComparison.Ordinal) ? url.Substring(7) : url;
		}

		/// <summary>Reads the file on a worker thread; a missing file is a network error, as the engine reports it.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation();
			ThreadPool.QueueUserWorkItem(_ => {
				if (!m_Aborted) {
					try {
						downloadHandler.m_Data = File.ReadAllBytes(LocalPath(url));
					} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
						isNetworkError = true;
						error = "Cannot connect to destination host";
					}
					m_Done = true;
				}
			});
			Frames.Later(() => WhenDone(op));
			return op;
		}

		/// <summary>Completes the operation on the first frame after the file is read.</summary>
		void WhenDone(AsyncOperation op)
		{
			if (m_Done) op.SetDone();
			else Frames.Later(() => WhenDone(op));
		}

		public void Abort()
		{
			if (isDone) return;
			m_Aborted = true;
			m_Done = true;
			isNetworkError = true;
			error = "Request aborted";
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class DownloadHandler
	{
		internal byte[] m_Data;

		internal DownloadHandler() { }

		/// <summary>The bytes read as UTF-8.</summary>
		public string text
		{
			get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); }
		}
	}

	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D m_Texture;

		/// <summary>The image decoded once, the same texture on every call.</summary>
		public static Texture2D GetContent(UnityWebRequest www)
		{
			var handler = (DownloadHandlerTexture)www.downloadHandler;
			if (handler.m_Texture == null) {
				handler.m_Texture = new Texture2D(2, 2);
				handler.m_Texture.LoadImage(handler.m_Data);
			}
			return handler.m_Texture;
		}
	}

	public sealed class DownloadHandlerAudioClip : DownloadHandler
	{
		AudioClip m_Clip;

		public bool compressed { get; set; }
		public bool streamAudio { get; set; }

		/// <summary>The clip made once from the file, the same clip on every call.</summary>
		public static AudioClip GetContent(UnityWebRequest www)
		{
			var handler = (DownloadHandlerAudioClip)www.downloadHandler;
			if (handler.m_Clip == null) handler.m_Clip = new AudioClip(AudioClip.LengthOf(handler.m_Data));
			return handler.m_Clip;
		}
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri)
		{
			return new UnityWebRequest(uri, new DownloadHandlerTexture());
		}
	}

	public static class UnityWebRequestMultimedia
	{
		/// <summary>The clip's type is found from the file itself.</summary>
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
		{
			return new UnityWebRequest(uri, new DownloadHandlerAudioClip());
		}
	}
}
