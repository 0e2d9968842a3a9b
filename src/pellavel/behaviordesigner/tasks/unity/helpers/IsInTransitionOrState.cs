/*
 * Behavior tree condition that checks one Animator layer. It succeeds when the layer is in a
 * transition whose user name matches the given transition, or when its current state matches the
 * given state name. The Animator is looked up in OnStart on the chosen or default GameObject, so
 * OnUpdate relies on OnStart having run first.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	/// <summary>
	/// Returns success if the specified name matches the name of the active state or transition.
	/// </summary>
	[TaskCategory("2 Zombie/Unity/Animator")]
	[TaskDescription("Returns success if the specified name matches the name of the active state or transition.")]
	public class IsInTransitionOrState : Conditional
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField]
		SharedGameObject _GameObject;
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The layer's index")]
		[SerializeField]
		SharedInt _LayerIndex;
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The state name to compare")]
		[SerializeField]
		SharedString _State;
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The transition name to compare")]
		[SerializeField]
		SharedString _Transition;

		private Animator m_animator;

		public override void OnStart()
		{
			var go = GetDefaultGameObject(_GameObject.Value);
			// GetComponent gives null when the object has no Animator; OnUpdate then logs a
			// warning and fails instead of throwing.
			m_animator = go.GetComponent<Animator>();
		}

		public override TaskStatus OnUpdate()
		{
			if (m_animator == null)
			{
				LOG.Warning("Animator is null");
				return TaskStatus.Failure;
			}

			var layerIndex = _LayerIndex.Value;
			if (m_animator.IsInTransition(layerIndex))
			{
				if (m_animator.GetAnimatorTransitionInfo(layerIndex).IsUserName(_Transition.Value))
				{
					return TaskStatus.Success;
				}
			}
			// The state is checked even during a transition, so a transition name that does not
			// match can still succeed through the current state.
			if (m_animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(_State.Value))
			{
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_GameObject = null;
			_LayerIndex = 0;
			_State = string.Empty;
			_Transition = string.Empty;
			m_animator = null;
		}
	}
}
