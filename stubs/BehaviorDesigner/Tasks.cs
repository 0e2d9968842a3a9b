// Stand-in for BehaviorDesigner's task API: Task and its kinds, TaskStatus and the editor attributes.
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus { Inactive, Failure, Success, Running }

	/// <summary>
	/// A step of a tree. The tree calls OnAwake once, then per run OnStart, OnUpdate each tick until it
	/// is not Running, and OnEnd; OnBehaviorComplete when the tree ends.
	/// </summary>
	public abstract class Task
	{
		internal bool m_active;
		internal TaskStatus m_childStatus;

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
	/// Its child is the task that follows it in the list; the child runs again while CanExecute.
	/// </summary>
	public abstract class Decorator: Task
	{
		public virtual bool CanExecute() { return m_childStatus == TaskStatus.Inactive; }
		public virtual void OnChildExecuted(TaskStatus childStatus) { }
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
