// Stand-in for the engine's Component, Behaviour and MonoBehaviour, and the coroutine yield types.
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awake, m_started, m_enableSent;

		public GameObject gameObject { get { return m_gameObject; } }

		public Transform transform { get { return m_gameObject.m_transform; } }

		internal virtual bool isOn { get { return true; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		internal override bool isOn { get { return m_enabled; } }

		/// <summary>Switching it on an active object sends OnEnable/OnDisable at once.</summary>
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (value) Engine.AwakeAndEnable(this);
				else if (m_enableSent) { m_enableSent = false; Engine.Send(this, "OnDisable"); }
			}
		}
	}

	/// <summary>
	/// Only StartCoroutine(IEnumerator) is here; Unity's MonoBehaviour also has StopCoroutine and
	/// Invoke.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the routine to its first yield now; the loop resumes it after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal System.Collections.Generic.Stack<IEnumerator> m_stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal object m_wait;
		internal float m_until;
		internal int m_frame;
		internal bool m_done;
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;

		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public void Reset() { }
	}

	/// <summary>Waits in unscaled time.</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_until;

		public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
	}

	/// <summary>Work that finishes later; a coroutine yielding it resumes once isDone.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal AsyncOperation(bool isDone) { this.isDone = isDone; }

		/// <summary>
		/// Only isDone is kept; Unity's AsyncOperation also has progress, allowSceneActivation,
		/// priority and completed.
		/// </summary>
		public bool isDone { get; internal set; }
	}
}
