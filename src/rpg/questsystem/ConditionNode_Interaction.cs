/*
 * Condition that becomes true once the object named by objectID is interacted with. The flag is
 * saved through GetState and restored in OnInit; a restored true flag or an empty ID skips
 * subscribing.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class ConditionNode_Interaction : ConditionNode
    {
        private bool m_interacted;

        public override string nodeType => "conditionInteractionNode";

        [DataMember] public string objectID { get; set; }

        public override string objectPointerID => objectID;

        public override bool conditionResult => m_interacted;

        protected override void GetState(ref NodeState state)
        {
            var _state = new ThisNodeState();
            _state.interacted = m_interacted;

            state = _state;
        }

        protected override void OnInit(NodeState state)
        {
            if (state is ThisNodeState _state)
            {
                m_interacted = _state.interacted;
                if (m_interacted)
                    return;
            }

            if (string.IsNullOrEmpty(objectID))
                return;

            // Only events addressed to objectID arrive here.
            GameEvents.SubscribeForReceiver<ConditionNode_Interaction>(objectID, this, (me, e) =>
            {
                switch (e.eventType)
                {
                    case QHEventType.M2A_Interacted:
                        me.m_interacted = true;
                        // After the first interaction the node drops its subscriptions, since the
                        // flag never goes back to false; it does not pass the node, so its result
                        // is only read by whatever polls it.
                        GameEvents.Unsubscribe(me);
                        break;
                }
            });
        }

        [DataContract]
        private class ThisNodeState : NodeState
        {
            [DataMember] public bool interacted { get; set; }
        }
    }
}
