/*
 * Condition that becomes true on the first LocationEnter event seen after init; the event's
 * content is not checked and the flag is not saved.
 */
using rpg.game;

namespace rpg.questsystem
{
    public class ConditionNode_LocationEnter : ConditionNode
    {
        private bool m_entered;

        public override string nodeType => "conditionLocationEnterNode";

        public override bool conditionResult => m_entered;

        protected override void OnInit(NodeState state)
        {
            GameEvents.SubscribeForEvent<ConditionNode_LocationEnter>(QHEventType.LocationEnter, this, (me, e) =>
            {
                me.m_entered = true;
            });
        }
    }
}
