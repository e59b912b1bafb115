// Stand-in for the engine's player loop: not the engine. The host (stubs/Player, or a test) calls Engine.Step to
// run one frame with a fixed time step, at the frame's real pace: Start and Update of every active and enabled
// behaviour, coroutine steps, the main thread's SynchronizationContext posts, AsyncOperation completions, then the
// destroys of the frame.
// Awake/OnEnable/OnDisable/OnDestroy are sent as objects become active, inactive or destroyed. Messages are
// private methods found by name, as the engine does. Engine is a member that only the stand-in has.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Object> s_Destroys = new List<Object>();
		static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static MainThreadContext s_Context;
		static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

		/// <summary>Called on the thread that runs the frames: installs the main thread's SynchronizationContext.</summary>
		public static void EnsureMainThread()
		{
			if (s_Context == null) s_Context = new MainThreadContext(Thread.CurrentThread);
			if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
		}

		/// <summary>Every live root GameObject, in creation order (the host prints the screen from them).</summary>
		public static GameObject[] roots
		{
			get { return GameObject.s_All.FindAll(g => g.transform.parent == null && !g.m_Asset).ToArray(); }
		}

		/// <summary>Runs one frame, no sooner than its time comes in real time, as the engine's frames do; the
		/// worker threads that post back get the time that the frames take.</summary>
		public static void Step()
		{
			EnsureMainThread();
			var ahead = Time.deltaTime - s_Clock.Elapsed.TotalSeconds;
			if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			s_Clock.Restart();
			Time.Advance();
			foreach (var go in GameObject.s_All.ToArray()) {
				foreach (var c in go.m_Components.ToArray()) {
					if (!c.m_On || c.m_Destroyed || c.m_Started) continue;
					c.m_Started = true;
					Send(c, "Start");
				}
			}
			foreach (var go in GameObject.s_All.ToArray()) {
				foreach (var c in go.m_Components.ToArray()) {
					if (c.m_On && c.m_Started && !c.m_Destroyed) Send(c, "Update");
				}
			}
			foreach (var co in s_Coroutines.ToArray()) Resume(co);
			s_Coroutines.RemoveAll(co => co.m_Done);
			s_Context.RunPosts();
			foreach (var op in s_Operations.ToArray()) {
				if (!op.isDone) continue;
				s_Operations.Remove(op);
				op.FireCompleted();
			}
			var destroys = s_Destroys.ToArray();
			s_Destroys.Clear();
			foreach (var obj in destroys) DestroyNow(obj);
			Input.EndFrame();
		}

		internal static void Watch(AsyncOperation op)
		{
			if (!s_Operations.Contains(op)) s_Operations.Add(op);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!s_Destroys.Contains(obj)) s_Destroys.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			var go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
				go.m_Destroyed = true;
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				GameObject.s_All.Remove(go);
			} else if (obj is Component) {
				var c = (Component)obj;
				DestroyComponent(c);
				c.gameObject.m_Components.Remove(c);
			} else {
				obj.m_Destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_On) {
				c.m_On = false;
				Send(c, "OnDisable");
			}
			StopCoroutines(c);
			if (c.m_Awoken) Send(c, "OnDestroy");
			c.m_Destroyed = true;
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray()) Refresh(c);
			foreach (Transform child in go.transform) RefreshTree(child.gameObject);
		}

		/// <summary>Sends Awake, OnEnable or OnDisable as the component's state now asks.</summary>
		internal static void Refresh(Component c)
		{
			if (c.m_Destroyed || c.m_GameObject == null) return;
			bool active = c.gameObject.activeInHierarchy;
			if (active && !c.m_Awoken) {
				c.m_Awoken = true;
				Send(c, "Awake");
			}
			var b = c as Behaviour;
			bool on = active && (b == null || b.enabled) && !c.m_Destroyed;
			if (on == c.m_On) return;
			c.m_On = on;
			if (!active) StopCoroutines(c);
			Send(c, on ? "OnEnable" : "OnDisable");
		}

		internal static void Send(Component c, string message)
		{
			var method = FindMessage(c.GetType(), message);
			if (method == null) return;
			try {
				method.Invoke(c, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		/// <summary>Sends a message to every active component that has it (OnApplicationPause and the like).</summary>
		public static void Broadcast(string message, object arg)
		{
			foreach (var go in GameObject.s_All.ToArray()) {
				foreach (var c in go.m_Components.ToArray()) {
					if (!c.m_On) continue;
					var method = FindMessage(c.GetType(), message, arg.GetType());
					if (method != null) method.Invoke(c, new[] { arg });
				}
			}
		}

		static MethodInfo FindMessage(Type type, string message, params Type[] args)
		{
			var key = new KeyValuePair<Type, string>(type, message + args.Length);
			MethodInfo method;
			if (s_Messages.TryGetValue(key, out method)) return method;
			for (var t = type; t != null && method == null; t = t.BaseType) {
				method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
			}
			s_Messages[key] = method;
			return method;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { m_Owner = owner };
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Resume(co);
			return co;
		}

		internal static void StopCoroutines(Component owner)
		{
			foreach (var co in s_Coroutines) {
				if (co.m_Owner == (object)owner) co.m_Stopped = true;
			}
		}

		static void Resume(Coroutine co)
		{
			if (co.m_Done) return;
			if (co.m_Stopped || co.m_Owner.m_Destroyed) {
				co.m_Done = true;
				return;
			}
			if (co.m_LastFrame == Time.frameCount || !Ready(co)) return;
			co.m_LastFrame = Time.frameCount;
			co.m_Waiting = null;
			while (co.m_Stack.Count > 0 && !co.m_Stopped) {
				var top = co.m_Stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					co.m_Done = true;
					return;
				}
				if (!more) {
					co.m_Stack.Pop();
					continue;
				}
				var yielded = top.Current;
				if (yielded is IEnumerator) {
					co.m_Stack.Push((IEnumerator)yielded);
					continue;
				}
				co.m_Waiting = yielded;
				if (yielded is WaitForSeconds) co.m_WakeTime = Time.time + ((WaitForSeconds)yielded).m_Seconds;
				return;
			}
			co.m_Done = true;
		}

		static bool Ready(Coroutine co)
		{
			var w = co.m_Waiting;
			if (w is WaitForSeconds) return Time.time >= co.m_WakeTime;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		/// <summary>The main thread's context: posts from worker threads run in the next frame.</summary>
		sealed class MainThreadContext : SynchronizationContext
		{
			readonly Thread m_Thread;
			readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_Posts = new Queue<KeyValuePair<SendOrPostCallback, object>>();

			public MainThreadContext(Thread thread) { m_Thread = thread; }

			public override void Post(SendOrPostCallback d, object state)
			{
				lock (m_Posts) m_Posts.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == m_Thread) {
					d(state);
					return;
				}
				using (var done = new ManualResetEventSlim()) {
					Post(s => { try { d(s); } finally { done.Set(); } }, state);
					done.Wait();
				}
			}

			/// <summary>Runs the posts queued before this frame's turn; later ones wait for the next frame.</summary>
			public void RunPosts()
			{
				KeyValuePair<SendOrPostCallback, object>[] posts;
				lock (m_Posts) {
					posts = m_Posts.ToArray();
					m_Posts.Clear();
				}
				foreach (var post in posts) {
					try {
						post.Key(post.Value);
					} catch (Exception e) {
						Debug.LogException(e);
					}
				}
			}
		}
	}
}
