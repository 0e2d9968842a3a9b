/*
 * Condition that becomes true when the object named by objectID is picked up. The flag is saved
 * through GetState and restored in OnInit, which skips subscribing when already picked or when no
 * ID is set.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class ConditionNode_ObjectPicked : ConditionNode
    {
        private bool m_picked;

        public override string nodeType => "conditionObjectPickedNode";

        [DataMember] public string objectID { get; set; }

        public override string objectPointerID => objectID;

        public override bool conditionResult => m_picked;

        protected override void GetState(ref NodeState state)
        {
            var _state = new ThisNodeState();
            _state.picked = m_picked;

            state = _state;
        }

        protected override void OnInit(NodeState state)
        {
            if (state is ThisNodeState _state)
            {
                m_picked = _state.picked;
                if (m_picked)
                    return;
            }

            if (string.IsNullOrEmpty(objectID))
                return;

            // Pick events are subscribed by event type, not by receiver, so the handler filters on
            // the picked object's ID carried as the event string; the subscription stays after a
            // match.
            GameEvents.SubscribeForEvent<ConditionNode_ObjectPicked>(QHEventType.ObjectPicked, this, (me, e) =>
            {
                if (e.asString == me.objectID)
                {
                    me.m_picked = true;
                }
            });
        }

        [DataContract]
        private class ThisNodeState : NodeState
        {
            [DataMember] public bool picked { get; set; }
        }
    }
}
