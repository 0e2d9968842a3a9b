// Stand-in for BehaviorDesigner's Behavior, BehaviorTree and BehaviorManager: runs an ExternalBehavior on a GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Action = System.Action;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// Runs its external behavior's tree, one tick per Update (or BehaviorManager.Tick), with the
	/// conditional aborts of its composites; holds the tree variables and the events.
	/// </summary>
	public abstract class Behavior: MonoBehaviour
	{
		public delegate void BehaviorHandler(Behavior behavior);

		public event BehaviorHandler OnBehaviorStart;

		/// <summary>A conditional whose result is checked again each tick while its scope runs.</summary>
		private class Reevaluate
		{
			public Conditional task;
			public Composite owner;
			public Composite scope;
			public TaskStatus status;
		}

		private ExternalBehavior m_external;
		private Task m_root;
		private List<Task> m_tasks;
		private List<Reevaluate> m_reevaluate = new List<Reevaluate>();
		private Dictionary<string, SharedVariable> m_variables;
		private Dictionary<string, List<Delegate>> m_events = new Dictionary<string, List<Delegate>>();
		private TaskStatus m_status;
		private bool m_paused;
		private bool m_awoken;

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
				m_root = null;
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
			if (m_root == null)
				return;
			m_status = TaskStatus.Running;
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
		/// Checks the watched conditionals first: the first whose result changed aborts what runs
		/// after it. Then runs the tree from the root down to the running task; a root that is no
		/// longer Running ends the tree with its status.
		/// </summary>
		internal void Tick()
		{
			if (m_status != TaskStatus.Running || m_paused)
				return;
			var root = m_root;
			foreach (var r in m_reevaluate.OrderBy(r => r.task.m_index).ToList())
				if (r.scope != null && r.scope.m_active && r.task.OnUpdate() != r.status) {
					Abort(r);
					break;
				}
			var s = Run(root);
			if (s != TaskStatus.Running && root == m_root && m_status == TaskStatus.Running)
				End(s);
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

		private TaskStatus Run(Task t)
		{
			if (!t.m_active) {
				t.m_active = true;
				t.m_childStatus = TaskStatus.Inactive;
				t.OnStart();
			}
			TaskStatus s;
			var p = t as ParentTask;
			if (p == null)
				s = t.OnUpdate();
			else {
				for (var c = Child(p); c != null && (c.m_active || p.CanExecute()); c = Child(p)) {
					var cs = Run(c);
					if (cs == TaskStatus.Running || !p.m_active)
						return TaskStatus.Running;
					var owner = p as Composite;
					if (c is Conditional && owner != null && owner.AbortType != AbortType.None) {
						m_reevaluate.RemoveAll(r => r.task == c);
						m_reevaluate.Add(new Reevaluate { task = (Conditional)c, owner = owner, status = cs, scope = owner.AbortType == AbortType.LowerPriority ? null : owner });
					}
					p.OnChildExecuted(cs);
					p.m_childStatus = cs;
				}
				s = p.m_childStatus == TaskStatus.Inactive ? TaskStatus.Success : p.m_childStatus;
			}
			if (s != TaskStatus.Running) {
				t.m_active = false;
				t.OnEnd();
				if (t is Composite)
					Finished((Composite)t);
			}
			return s;
		}

		private static Task Child(ParentTask p)
		{
			var i = p.CurrentChildIndex();
			return i < p.children.Count ? p.children[i] : null;
		}

		/// <summary>
		/// A composite that ends hands its watched conditionals on to the composite above it when it
		/// aborts lower priority tasks; otherwise they are no longer watched.
		/// </summary>
		private void Finished(Composite c)
		{
			var up = c.m_parent;
			while (up != null && !(up is Composite))
				up = up.m_parent;
			var lower = c.AbortType == AbortType.LowerPriority || c.AbortType == AbortType.Both;
			foreach (var r in m_reevaluate.ToList())
				if (r.scope == c || r.scope == null && r.owner == c) {
					if (lower && up != null)
						r.scope = (Composite)up;
					else
						m_reevaluate.Remove(r);
				}
		}

		/// <summary>
		/// Ends the tasks running under the conditional's scope off its way, and points each parent
		/// on the way at it, so that the next run starts again from the conditional.
		/// </summary>
		private void Abort(Reevaluate r)
		{
			var way = new List<Task>();
			for (Task t = r.task; t != r.scope; t = t.m_parent)
				way.Insert(0, t);
			ParentTask p = r.scope;
			foreach (var next in way) {
				if (!p.m_active) {
					p.m_active = true;
					p.OnStart();
				} else {
					var c = Child(p);
					if (c != null && c != next && c.m_active)
						Stop(c);
				}
				p.OnConditionalAbort(p.children.IndexOf(next));
				p.m_childStatus = TaskStatus.Inactive;
				p = next as ParentTask;
			}
			m_reevaluate.RemoveAll(e => e.task.m_index >= r.task.m_index);
		}

		private void Stop(Task t)
		{
			var p = t as ParentTask;
			if (p != null)
				foreach (var c in p.children)
					if (c.m_active)
						Stop(c);
			t.m_active = false;
			t.OnEnd();
			m_reevaluate.RemoveAll(r => r.owner == t || r.scope == t);
		}

		private void End(TaskStatus status)
		{
			m_status = status;
			m_reevaluate.Clear();
			foreach (var t in Enumerable.Reverse(m_tasks))
				if (t.m_active) {
					t.m_active = false;
					t.OnEnd();
				}
			foreach (var t in m_tasks)
				t.OnBehaviorComplete();
		}

		/// <summary>
		/// Makes this tree's own copies of the external behavior's variables and tasks (parents before
		/// their children in m_tasks), and binds the tasks' shared fields to the variables by name.
		/// </summary>
		private void Load()
		{
			if (m_tasks != null || !m_external)
				return;
			m_variables = new Dictionary<string, SharedVariable>(StringComparer.OrdinalIgnoreCase);
			foreach (var v in m_external.variables) {
				m_variables[v.Name] = v.Clone();
				m_variables[v.Name].IsShared = true;
			}
			m_tasks = new List<Task>();
			m_root = m_external.rootTask == null ? null : Copy(m_external.rootTask, null);
			m_awoken = false;
		}

		private Task Copy(Task src, ParentTask parent)
		{
			var task = (Task)Activator.CreateInstance(src.GetType());
			task.Owner = this;
			task.m_parent = parent;
			task.m_index = m_tasks.Count;
			m_tasks.Add(task);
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
					} else if (value is List<Task>)
						value = ((List<Task>)value).Select(c => Copy(c, (ParentTask)task)).ToList();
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
