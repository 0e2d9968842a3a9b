// Stand-in for BehaviorDesigner's task API: Task and its kinds, TaskStatus, AbortType and the editor attributes.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus { Inactive, Failure, Success, Running }

	/// <summary>What a composite's conditional children abort when their result changes: its own running child, lower branches, or both.</summary>
	public enum AbortType { None, Self, LowerPriority, Both }

	/// <summary>
	/// A step of a tree. The tree calls OnAwake once, then per run OnStart, OnUpdate each tick until it
	/// is not Running, and OnEnd; OnBehaviorComplete when the tree ends.
	/// </summary>
	public abstract class Task
	{
		internal bool m_active;
		internal TaskStatus m_childStatus;
		internal ParentTask m_parent;
		internal int m_index;

		public Behavior Owner { get; internal set; }
		protected GameObject gameObject { get { return Owner.gameObject; } }
		protected Transform transform { get { return Owner.transform; } }

		protected T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		protected GameObject GetDefaultGameObject(GameObject go = null) { return go == null ? gameObject : go; }

		public virtual void OnAwake() { }
		public virtual void OnStart() { }
		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
		public virtual void OnEnd() { }
		public virtual void OnPause(bool paused) { }
		public virtual void OnBehaviorComplete() { }
		public virtual void OnReset() { }
		public virtual void OnTriggerEnter(Collider other) { }
		public virtual void OnTriggerExit(Collider other) { }
	}

	public abstract class Action: Task { }

	public abstract class Conditional: Task { }

	/// <summary>
	/// A task with children: the tree runs the child at CurrentChildIndex while CanExecute, or while that child is
	/// still running, and tells it each child's result.
	/// </summary>
	public abstract class ParentTask: Task
	{
		[SerializeField] protected internal List<Task> children = new List<Task>();

		public virtual int CurrentChildIndex() { return 0; }
		public virtual bool CanExecute() { return true; }
		public virtual void OnChildExecuted(TaskStatus childStatus) { }
		public virtual void OnConditionalAbort(int childIndex) { }
	}

	/// <summary>A parent task whose conditional children may abort running tasks (abortType).</summary>
	public abstract class Composite: ParentTask
	{
		[SerializeField] protected AbortType abortType = AbortType.None;

		public AbortType AbortType { get { return abortType; } }
	}

	/// <summary>A parent task of one child, which runs again while CanExecute.</summary>
	public abstract class Decorator: ParentTask
	{
		public override bool CanExecute() { return m_childStatus == TaskStatus.Inactive; }
	}

	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class TaskCategoryAttribute: System.Attribute { public TaskCategoryAttribute(string category) { } }

	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class TaskDescriptionAttribute: System.Attribute { public TaskDescriptionAttribute(string description) { } }

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class SharedRequiredAttribute: System.Attribute { }

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class TooltipAttribute: System.Attribute { public TooltipAttribute(string tooltip) { } }
}
