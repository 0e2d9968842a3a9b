// Stand-in for BehaviorDesigner's Behavior, BehaviorTree and BehaviorManager: runs an ExternalBehavior on a GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Action = System.Action;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// Runs its external behavior's tasks in order, one tick per Update (or BehaviorManager.Tick),
	/// holds the tree variables and the events.
	/// </summary>
	public abstract class Behavior: MonoBehaviour
	{
		public delegate void BehaviorHandler(Behavior behavior);

		public event BehaviorHandler OnBehaviorStart;

		private ExternalBehavior m_external;
		private List<Task> m_tasks;
		private Dictionary<string, SharedVariable> m_variables;
		private Dictionary<string, List<Delegate>> m_events = new Dictionary<string, List<Delegate>>();
		private TaskStatus m_status;
		private bool m_paused;
		private bool m_awoken;
		private int m_index;

		public bool StartWhenEnabled { get; set; } = true;
		public TaskStatus ExecutionStatus { get { return m_status; } }

		/// <summary>
		/// Setting another one ends the running tree; it starts at once if StartWhenEnabled.
		/// </summary>
		public ExternalBehavior ExternalBehavior {
			get { return m_external; }
			set {
				if (m_external == value)
					return;
				DisableBehavior(false);
				m_external = value;
				m_tasks = null;
				if (StartWhenEnabled && enabled && gameObject.activeInHierarchy)
					EnableBehavior();
			}
		}

		/// <summary>
		/// Starts the tree, or resumes it when paused. Start raises OnBehaviorStart, then OnAwake the
		/// first time; the first tick comes with the next Update or BehaviorManager.Tick.
		/// </summary>
		public void EnableBehavior()
		{
			if (m_status == TaskStatus.Running) {
				if (m_paused) {
					m_paused = false;
					foreach (var t in m_tasks)
						t.OnPause(false);
				}
				return;
			}
			Load();
			if (m_tasks == null)
				return;
			m_status = TaskStatus.Running;
			m_index = 0;
			if (OnBehaviorStart != null)
				OnBehaviorStart(this);
			if (!m_awoken) {
				m_awoken = true;
				foreach (var t in m_tasks)
					t.OnAwake();
			}
		}

		/// <summary>Pauses the running tree, or ends it (Inactive) when not pausing.</summary>
		public void DisableBehavior(bool pause)
		{
			if (m_status != TaskStatus.Running)
				return;
			if (!pause) {
				m_paused = false;
				End(TaskStatus.Inactive);
			} else if (!m_paused) {
				m_paused = true;
				foreach (var t in m_tasks)
					t.OnPause(true);
			}
		}

		public SharedVariable GetVariable(string name)
		{
			Load();
			SharedVariable v;
			return m_variables != null && m_variables.TryGetValue(name, out v) ? v : null;
		}

		/// <summary>A name the tree has no variable for is ignored.</summary>
		public void SetVariableValue(string name, object value)
		{
			var v = GetVariable(name);
			if (v != null)
				v.SetValue(value);
		}

		public void RegisterEvent(string name, Action handler) { AddHandler(name, handler); }
		public void RegisterEvent<T>(string name, Action<T> handler) { AddHandler(name, handler); }
		public void UnregisterEvent(string name, Action handler) { RemoveHandler(name, handler); }
		public void UnregisterEvent<T>(string name, Action<T> handler) { RemoveHandler(name, handler); }

		/// <summary>Calls at once the handlers registered under the name with no argument.</summary>
		public void SendEvent(string name)
		{
			foreach (var d in Handlers(name)) {
				var a = d as Action;
				if (a != null)
					a();
			}
		}

		/// <summary>Calls at once the handlers registered under the name that take a T.</summary>
		public void SendEvent<T>(string name, T arg)
		{
			foreach (var d in Handlers(name)) {
				var a = d as Action<T>;
				if (a != null)
					a(arg);
			}
		}

		/// <summary>
		/// Runs tasks from the current one until one is Running; a Failure, or the end of the list,
		/// ends the tree with that status.
		/// </summary>
		internal void Tick()
		{
			while (m_status == TaskStatus.Running && !m_paused) {
				if (m_index >= m_tasks.Count) {
					End(TaskStatus.Success);
					return;
				}
				var tasks = m_tasks;
				var s = Run(m_index);
				if (s == TaskStatus.Running || tasks != m_tasks || m_status != TaskStatus.Running)
					return;
				if (s == TaskStatus.Failure)
					End(s);
				else
					m_index += Span(m_index);
			}
		}

		protected void Update() { Tick(); }

		protected void OnEnable()
		{
			if (StartWhenEnabled && m_external)
				EnableBehavior();
		}

		/// <summary>Trigger messages go to every task of a running tree, to be seen on their next run.</summary>
		protected void OnTriggerEnter(Collider other)
		{
			if (m_status == TaskStatus.Running && !m_paused)
				foreach (var t in m_tasks)
					t.OnTriggerEnter(other);
		}

		protected void OnTriggerExit(Collider other)
		{
			if (m_status == TaskStatus.Running && !m_paused)
				foreach (var t in m_tasks)
					t.OnTriggerExit(other);
		}

		private TaskStatus Run(int i)
		{
			var t = m_tasks[i];
			if (!t.m_active) {
				t.m_active = true;
				t.m_childStatus = TaskStatus.Inactive;
				t.OnStart();
			}
			TaskStatus s;
			var d = t as Decorator;
			if (d == null || i + 1 >= m_tasks.Count)
				s = t.OnUpdate();
			else {
				while (m_tasks[i + 1].m_active || d.CanExecute()) {
					var c = Run(i + 1);
					if (c == TaskStatus.Running)
						return c;
					d.OnChildExecuted(c);
					d.m_childStatus = c;
				}
				s = d.m_childStatus == TaskStatus.Inactive ? TaskStatus.Success : d.m_childStatus;
			}
			if (s != TaskStatus.Running) {
				t.m_active = false;
				t.OnEnd();
			}
			return s;
		}

		private int Span(int i)
		{
			return m_tasks[i] is Decorator && i + 1 < m_tasks.Count ? 1 + Span(i + 1) : 1;
		}

		private void End(TaskStatus status)
		{
			m_status = status;
			foreach (var t in m_tasks)
				if (t.m_active) {
					t.m_active = false;
					t.OnEnd();
				}
			foreach (var t in m_tasks)
				t.OnBehaviorComplete();
		}

		/// <summary>
		/// Makes this tree's own copies of the external behavior's variables and tasks, and binds the
		/// tasks' shared fields to the variables by name.
		/// </summary>
		private void Load()
		{
			if (m_tasks != null || !m_external)
				return;
			m_variables = new Dictionary<string, SharedVariable>(StringComparer.OrdinalIgnoreCase);
			foreach (var v in m_external.variables)
				m_variables[v.Name] = v.Clone();
			m_tasks = new List<Task>();
			foreach (var t in m_external.tasks)
				m_tasks.Add(Copy(t));
			m_awoken = false;
		}

		private Task Copy(Task src)
		{
			var task = (Task)Activator.CreateInstance(src.GetType());
			task.Owner = this;
			for (var type = src.GetType(); type != typeof(Task); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					var value = f.GetValue(src);
					if (typeof(SharedVariable).IsAssignableFrom(f.FieldType)) {
						var sv = (SharedVariable)value;
						var name = sv != null && sv.IsShared ? sv.Name : f.Name.TrimStart('_');
						SharedVariable bound;
						if (name != null && m_variables.TryGetValue(name, out bound) && f.FieldType.IsInstanceOfType(bound))
							value = bound;
						else
							value = sv != null ? sv.Clone() : Activator.CreateInstance(f.FieldType);
					}
					f.SetValue(task, value);
				}
			return task;
		}

		private void AddHandler(string name, Delegate handler)
		{
			List<Delegate> list;
			if (!m_events.TryGetValue(name, out list))
				m_events[name] = list = new List<Delegate>();
			list.Add(handler);
		}

		private void RemoveHandler(string name, Delegate handler)
		{
			List<Delegate> list;
			if (m_events.TryGetValue(name, out list))
				list.Remove(handler);
		}

		private Delegate[] Handlers(string name)
		{
			List<Delegate> list;
			return m_events.TryGetValue(name, out list) ? list.ToArray() : new Delegate[0];
		}
	}

	public class BehaviorTree: Behavior { }

	/// <summary>Ticks a tree at once, outside its Update.</summary>
	public class BehaviorManager
	{
		public static readonly BehaviorManager instance = new BehaviorManager();

		public void Tick(Behavior behavior) { behavior.Tick(); }
	}
}
