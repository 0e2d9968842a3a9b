using System;
using System.Collections.Generic;
using System.Reflection;

namespace pellavel
{
	/// <summary>
	/// A state machine whose states are methods of the owner, found by name: State_Enter(param),
	/// State_Update(dt, param) and State_Leave(param), each with or without the param; missing
	/// ones are skipped. SetState only requests a change: ManualUpdate performs it (Leave of the
	/// old state, Enter of the new one) before it updates the current state, so state and
	/// GetCurrentStateParam keep the old state until then.
	/// </summary>
	public class StateMachine<TState>
	{
		private object m_owner;
		private Type m_ownerType;
		private TState m_state;
		private object m_param;
		private bool m_hasNext;
		private TState m_next;
		private object m_nextParam;
		private HashSet<KeyValuePair<TState, TState>> m_transitions = new HashSet<KeyValuePair<TState, TState>>();
		private Dictionary<TState, TState[]> m_fromAny = new Dictionary<TState, TState[]>();
		private Dictionary<string, MethodInfo> m_methods = new Dictionary<string, MethodInfo>();

		public StateMachine(object owner, TState initial) : this(initial, owner.GetType())
		{
			m_owner = owner;
		}

		/// <summary>
		/// The state methods are static methods of staticOwner.
		/// </summary>
		public StateMachine(TState initial, Type staticOwner)
		{
			m_state = initial;
			m_ownerType = staticOwner;
		}

		public TState state { get { return m_state; } }
		public bool allowAllTransitions { get; set; }

		public void AddTransition(TState from, TState to)
		{
			m_transitions.Add(new KeyValuePair<TState, TState>(from, to));
		}

		public void AllowTransitionsFromAny(TState to, params TState[] except)
		{
			m_fromAny[to] = except ?? new TState[0];
		}

		/// <summary>
		/// Entering the current state again restarts it with the new param. A transition that is
		/// not allowed from the current state is refused and logged.
		/// </summary>
		public void SetState(TState newState, object param = null)
		{
			TState[] except;
			if (!allowAllTransitions && !EqualityComparer<TState>.Default.Equals(m_state, newState) &&
				!m_transitions.Contains(new KeyValuePair<TState, TState>(m_state, newState)) &&
				!(m_fromAny.TryGetValue(newState, out except) && Array.IndexOf(except, m_state) < 0))
			{
				LOG.Warning("StateMachine " + m_ownerType.Name + ": transition " + m_state + " -> " + newState + " is not allowed");
				return;
			}
			m_next = newState;
			m_nextParam = param;
			m_hasNext = true;
		}

		public P GetCurrentStateParam<P>()
		{
			return m_param is P ? (P)m_param : default(P);
		}

		/// <summary>
		/// Returns default unless the current state is expected.
		/// </summary>
		public P GetCurrentStateParam<P>(TState expected)
		{
			return EqualityComparer<TState>.Default.Equals(m_state, expected) ? GetCurrentStateParam<P>() : default(P);
		}

		/// <summary>
		/// A state set during Enter is entered at once, in the same call.
		/// </summary>
		public void ManualUpdate(float dt)
		{
			while (m_hasNext)
			{
				m_hasNext = false;
				Call(m_state, "Leave", m_param, 0f);
				m_state = m_next;
				m_param = m_nextParam;
				Call(m_state, "Enter", m_param, 0f);
			}
			Call(m_state, "Update", m_param, dt);
		}

		private void Call(TState s, string kind, object param, float dt)
		{
			var name = s + "_" + kind;
			MethodInfo method;
			if (!m_methods.TryGetValue(name, out method))
				m_methods[name] = method = m_ownerType.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
				return;
			var args = kind == "Update" ? new object[] { dt, param } : new object[] { param };
			Array.Resize(ref args, method.GetParameters().Length);
			method.Invoke(method.IsStatic ? null : m_owner, BindingFlags.DoNotWrapExceptions, null, args, null);
		}
	}
}
