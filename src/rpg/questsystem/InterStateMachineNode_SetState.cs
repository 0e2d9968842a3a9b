/*
 * Sets the state of another object's state machine. The first entry checks objectID and state,
 * sends the request and subscribes to that object's state-set reports. Later entries resend only
 * when the last known state differs from the wanted one.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class InterStateMachineNode_SetState : Node
	{
		public InterStateMachineNode_SetState() : base(1, 0)
		{
		}

		public override string nodeType { get { return "interStateMachineSetStateNode"; } }

		[DataMember]
		public string objectID { get; set; }

		[DataMember]
		public string state { get; set; }

		/// <summary>
		/// m_initialized makes the first-entry setup run once. m_valid records whether both IDs
		/// were non-empty. m_currentState tracks the last state sent or reported.
		/// </summary>
		private bool m_initialized;
		private bool m_valid;
		private string m_currentState;

		protected override bool OnEnter()
		{
			if (!m_initialized)
			{
				m_initialized = true;

				if (!string.IsNullOrEmpty(objectID) && !string.IsNullOrEmpty(state))
				{
					m_valid = true;
					m_currentState = state;
					QHEvents.SendM2M_SMSetState(objectID, state);

					GameEvents.SubscribeForReceiver<InterStateMachineNode_SetState>(objectID, this, (me, e) =>
					{
						switch (e.eventType)
						{
							case QHEventType.M2A_SMStateSet:
								me.m_currentState = e.asString;
								break;
						}
					});
				}
			}
			else if (m_valid && m_currentState != state)
			{
				// For example, if the object reports some other state, m_currentState changes and
				// the next entry sends the wanted state again.
				m_currentState = state;
				QHEvents.SendM2M_SMSetState(objectID, state);
			}

			PassNode();
			return true;
		}
	}
}
