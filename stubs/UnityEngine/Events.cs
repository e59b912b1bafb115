// Stand-in for the engine's UnityEngine.Events: not the engine. Listeners set in the editor, then those added at run
// time, called in order.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		// Stand-in only: the listeners that the editor sets (a target and the name of its method that takes no
		// argument, the event's, or the one argument set in the editor when argument is not null). RemoveAllListeners
		// keeps them, Instantiate copies them pointing at the clone's objects, and they are called before the
		// listeners added at run time.
		internal readonly List<KeyValuePair<Object, string>> m_PersistentCalls = new List<KeyValuePair<Object, string>>();
		internal readonly List<object> m_PersistentArguments = new List<object>();

		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			m_PersistentCalls.Add(new KeyValuePair<Object, string>(target, methodName));
			m_PersistentArguments.Add(argument);
		}

		protected void InvokePersistent(object[] args)
		{
			var calls = m_PersistentCalls.ToArray();
			var arguments = m_PersistentArguments.ToArray();
			for (int i = 0; i < calls.Length; i++) {
				MethodInfo method = null;
				// As the engine, a private method of a base class is found too.
				for (var t = calls[i].Key.GetType(); method == null && t != null; t = t.BaseType) method = t.GetMethod(calls[i].Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				method.Invoke(calls[i].Key, method.GetParameters().Length == 0 ? null : arguments[i] != null ? new[] { arguments[i] } : args);
			}
		}

		public abstract void RemoveAllListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Calls.Add(call); }
		public override void RemoveAllListeners() { m_Calls.Clear(); }

		public void Invoke()
		{
			InvokePersistent(null);
			foreach (var call in m_Calls.ToArray()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
		public override void RemoveAllListeners() { m_Calls.Clear(); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (var call in m_Calls.ToArray()) call(arg0);
		}
	}
}
