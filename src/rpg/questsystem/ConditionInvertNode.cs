/*
 * Reports the negated result of the condition node wired to input 0, which OnInit looks up.
 * OnEnter and OnUpdate drive that subnode before running the base behavior. Both results fall back
 * to false or 0 when no subnode is wired.
 */
namespace rpg.questsystem
{
    /**
     * A node that wraps its subnode's condition result
     * and inverts it.
     */
    public class ConditionInvertNode : ConditionNode
    {
        private ConditionNode m_subnode;

        public ConditionInvertNode() : base(1, 1)
        {
        }

        public override string nodeType { get { return "conditionInvertNode"; } }
        public override string objectPointerID { get { return (m_subnode != null ? m_subnode.objectPointerID : null); } }

        public override bool conditionResult
        {
            get
            {
                // An unwired node yields false rather than the inverse of nothing, so it never
                // passes.
                return (m_subnode != null ? !m_subnode.conditionResult : false);
            }
        }

        public override float conditionResultRelative
        {
            get
            {
                // Mirrors progress within 0 to 1; for example, a subnode at 0.25 reports 0.75
                // here.
                return (m_subnode != null ? 1.0f - m_subnode.conditionResultRelative : 0.0f);
            }
        }

        protected override void OnInit(NodeState state)
        {
            m_subnode = GetInNode<ConditionNode>(0);
        }

        protected override bool OnEnter()
        {
            if (m_subnode != null)
            {
                // The subnode is entered and updated through this node, so its result stays
                // current while wrapped.
                m_subnode.Enter();
            }

            return base.OnEnter();
        }

        protected override bool OnUpdate(float dt)
        {
            if (m_subnode != null)
            {
                m_subnode.Update(dt);
            }

            return base.OnUpdate(dt);
        }
    }
}
