// Stand-in for the engine's runtime services (Time, Input, Application, Screen, Debug, AsyncOperation): not the
// engine. Time advances by a fixed step a frame; Input is what the host feeds it for the next frame; the paths of
// Application are set by the host; Debug writes to standard error.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>The fixed step of every frame (stand-in: the host's frames are all this long).</summary>
		public const float Step = 1f / 60f;

		public static float deltaTime { get { return Step; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			time = frameCount * Step;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11,
		RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly HashSet<int> s_MouseDown = new HashSet<int>();
		static readonly HashSet<int> s_MouseUp = new HashSet<int>();
		static float s_Wheel;

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return s_MouseDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return s_MouseUp.Contains(button); }

		public static float GetAxis(string axisName)
		{
			return axisName == "Mouse ScrollWheel" ? s_Wheel : 0f;
		}

		// Stand-in only: the host's input for the next frame.
		public static void HoldKey(KeyCode key, bool held)
		{
			if (held) s_Held.Add(key);
			else if (s_Held.Remove(key)) s_Up.Add(key);
		}

		public static void ReleaseKey(KeyCode key) { s_Up.Add(key); }

		public static void PressMouse(int button)
		{
			s_MouseDown.Add(button);
			s_MouseUp.Add(button);
		}

		public static void Scroll(float delta) { s_Wheel = delta; }

		internal static void EndFrame()
		{
			s_Up.Clear();
			s_MouseDown.Clear();
			s_MouseUp.Clear();
			s_Wheel = 0;
		}
	}

	public static class Application
	{
		// Stand-in only: the host sets the three paths.
		public static string dataPath { get; set; }
		public static string persistentDataPath { get; set; }
		public static string temporaryCachePath { get; set; }

		/// <summary>Stand-in only: set once a quit has gone through; the host then ends.</summary>
		public static bool isQuitting { get; private set; }

		public static event Func<bool> wantsToQuit;

		/// <summary>As the engine: every wantsToQuit handler may cancel the quit.</summary>
		public static void Quit()
		{
			if (wantsToQuit != null) {
				foreach (Func<bool> handler in wantsToQuit.GetInvocationList()) {
					if (!handler()) return;
				}
			}
			isQuitting = true;
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Log("Warning: " + message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Log("Error: " + message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Log("Exception: " + exception); }
	}

	/// <summary>An operation that finishes later; completed fires on the frame after it is done, or at once when
	/// added to an operation that is already done.</summary>
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> m_Completed;
		bool m_Fired;

		public bool isDone { get; private set; }
		public float progress { get { return isDone ? 1f : 0f; } }

		public event Action<AsyncOperation> completed
		{
			add {
				if (m_Fired) value(this);
				else m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		// Stand-in only: the operation's work is finished.
		protected internal void SetDone()
		{
			isDone = true;
			Engine.Watch(this);
		}

		internal void FireCompleted()
		{
			m_Fired = true;
			if (m_Completed != null) m_Completed(this);
		}
	}
}
