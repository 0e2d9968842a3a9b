/*
 * Condition that holds while the state machine of objectID is in the configured state. The current
 * state is read once from callbacks at init and then kept current by state-set events addressed to
 * that object.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class ConditionNode_InterSM_State : ConditionNode
    {
        private string m_currentState;

        public override string nodeType => "conditionInterSMStateNode";

        [DataMember] public string objectID { get; set; }

        [DataMember] public string state { get; set; }

        public override string objectPointerID => objectID;

        public override bool conditionResult => m_currentState == state;

        /// <summary>
        /// The parameter named state hides the state property here; the saved NodeState is not
        /// read.
        /// </summary>
        protected override void OnInit(NodeState state)
        {
            if (string.IsNullOrEmpty(objectID))
                return;

            if (string.IsNullOrEmpty(m_currentState))
            {
                m_currentState = callbacks.getSMState(objectID);
            }

            GameEvents.SubscribeForReceiver<ConditionNode_InterSM_State>(objectID, this, (me, e) =>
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
}
