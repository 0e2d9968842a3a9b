/*
 * Condition that becomes true on the first LocationExit event seen after init; the event's content
 * is not checked and the flag is not saved.
 */
using rpg.game;

namespace rpg.questsystem
{
    public class ConditionNode_LocationExit : ConditionNode
    {
        private bool m_exited;

        public override string nodeType => "conditionLocationExitNode";

        public override bool conditionResult => m_exited;

        protected override void OnInit(NodeState state)
        {
            GameEvents.SubscribeForEvent<ConditionNode_LocationExit>(QHEventType.LocationExit, this, (me, e) =>
            {
                me.m_exited = true;
            });
        }
    }
}
