/*
 * Condition that becomes true when the object named by objectID dies. The dead flag is saved
 * through GetState and restored in OnInit, and a node that is already dead or has no ID never
 * subscribes.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class ConditionNode_Death : ConditionNode
    {
        private bool m_dead;

        public override string nodeType => "conditionDeathNode";

        [DataMember] public string objectID { get; set; }

        public override string objectPointerID => objectID;

        public override bool conditionResult => m_dead;

        protected override void GetState(ref NodeState state)
        {
            var _state = new ThisNodeState();
            _state.dead = m_dead;

            state = _state;
        }

        protected override void OnInit(NodeState state)
        {
            if (state is ThisNodeState _state)
            {
                m_dead = _state.dead;
            }

            if (m_dead || string.IsNullOrEmpty(objectID))
                return;

            // Listens for events addressed to objectID; a death sets the flag and passes the node
            // on at once instead of waiting to be polled.
            GameEvents.SubscribeForReceiver<ConditionNode_Death>(objectID, this, (me, e) =>
            {
				switch (e.eventType)
                {
                    case QHEventType.S2S_Dead:
                        me.m_dead = true;
                        me.PassNode();
                        break;
                }
            });
        }

        [DataContract]
        private class ThisNodeState : NodeState
        {
            [DataMember] public bool dead { get; set; }
        }
    }
}
