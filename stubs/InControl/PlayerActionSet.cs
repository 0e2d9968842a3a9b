// Stand-in for InControl's PlayerActionSet and BindingListenOptions: a group of actions updated each frame, and listening for a new binding.
using System;
using System.Collections.Generic;

namespace InControl
{
	public class BindingListenOptions
	{
		public bool IncludeUnknownControllers;
		public bool IncludeMouseButtons;
		/// <summary>0 means no limit.</summary>
		public uint MaxAllowedBindings;
		public bool AllowDuplicateBindingsPerSet;
		/// <summary>Returning false drops the binding found (listening goes on unless the handler stops it).</summary>
		public Func<PlayerAction, BindingSource, bool> OnBindingFound;
		public Action<PlayerAction, BindingSource> OnBindingAdded;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
	}

	/// <summary>Lives from construction until Destroy. While an action listens, the set's actions read as released.</summary>
	public abstract class PlayerActionSet
	{
		static readonly BindingSourceListener[] s_listeners = { new KeyBindingSourceListener(), new MouseBindingSourceListener() };
		internal readonly List<PlayerAction> m_actions = new List<PlayerAction>();
		readonly List<PlayerOneAxisAction> m_oneAxis = new List<PlayerOneAxisAction>();
		readonly List<PlayerTwoAxisAction> m_twoAxis = new List<PlayerTwoAxisAction>();
		int m_listenFrame;

		protected PlayerActionSet()
		{
			ListenOptions = new BindingListenOptions();
			InputManager.s_actionSets.Add(this);
		}

		public BindingListenOptions ListenOptions { get; set; }
		public PlayerAction listenWithAction { get; private set; }

		protected PlayerAction CreatePlayerAction(string name)
		{
			var action = new PlayerAction(name, this);
			m_actions.Add(action);
			return action;
		}

		protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			var action = new PlayerOneAxisAction(negativeAction, positiveAction);
			m_oneAxis.Add(action);
			return action;
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			var action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
			m_twoAxis.Add(action);
			return action;
		}

		public void Destroy() { InputManager.s_actionSets.Remove(this); }

		/// <summary>Everything reads as released now, and each action stays so until its bindings are let go.</summary>
		public void ClearInputState()
		{
			m_actions.ForEach(a => a.ClearInputState());
			m_oneAxis.ForEach(a => a.ClearInputState());
			m_twoAxis.ForEach(a => a.ClearInputState());
		}

		/// <summary>The action that listens now, or null. A press in the frame listening starts is not taken.</summary>
		internal void StartListening(PlayerAction action)
		{
			listenWithAction = action;
			m_listenFrame = UnityEngine.Time.frameCount;
		}

		internal void Update(InputDevice device, float deltaTime)
		{
			if (listenWithAction != null)
			{
				if (m_listenFrame != UnityEngine.Time.frameCount)
					foreach (var l in s_listeners)
					{
						var found = l.Listen(ListenOptions, device);
						if (found != null)
						{
							listenWithAction.Listen(found);
							break;
						}
					}
				ClearInputState();
				return;
			}
			m_actions.ForEach(a => a.Update(device, deltaTime));
			m_oneAxis.ForEach(a => a.Update(deltaTime));
			m_twoAxis.ForEach(a => a.Update());
		}
	}
}
