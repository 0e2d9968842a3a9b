/*
 * Base action that resolves the GameObject its subclasses work on and raises
 * onOperatedObjectUpdated when that object changes. A non-shared field is resolved once in
 * OnAwake, falling back to the task's own GameObject. A shared variable is read again on each
 * OnStart, so later assignments are picked up.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.unity
{
	[TaskCategory("2 Zombie")]
	public class Action_OperatedObject : Action
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The GameObject that the task operates on. If it is not a shared variable and equals null the task GameObject is used.")]
		[SerializeField]
		SharedGameObject _GameObject;

		private bool m_shared;

		protected GameObject operatedObject { get; private set; }

		protected event System.Action onOperatedObjectUpdated;

		public override void OnAwake()
		{
			m_shared = _GameObject.IsShared;
			if (!m_shared)
			{
				UpdateOperatedObject(_GameObject.Value);
			}
		}

		public override void OnStart()
		{
			// This shared path assigns the value directly, without the default-GameObject fallback
			// that UpdateOperatedObject applies.
			if (m_shared && operatedObject != _GameObject.Value)
			{
				operatedObject = _GameObject.Value;
				if (onOperatedObjectUpdated != null)
				{
					onOperatedObjectUpdated();
				}
			}
		}

		protected bool UpdateOperatedObject(GameObject newGameObject)
		{
			newGameObject = base.GetDefaultGameObject(newGameObject);
			// Returns false and raises no event when the resolved object is unchanged.
			if (operatedObject == newGameObject)
			{
				return false;
			}
			operatedObject = newGameObject;
			if (onOperatedObjectUpdated != null)
			{
				onOperatedObjectUpdated();
			}
			return true;
		}

		public override void OnReset()
		{
			_GameObject = null;
		}
	}
}
