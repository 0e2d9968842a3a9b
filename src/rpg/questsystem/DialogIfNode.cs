/*
 * Dialog node that takes output 0 when the condition on input 1 holds and output 1 otherwise,
 * including when no condition is wired; the condition is entered just before it is read.
 */
namespace rpg.questsystem
{
    public class DialogIfNode : DialogNode
    {
        private ConditionNode m_condition;

        public DialogIfNode()
            : base(2, 2)
        {
        }

        public override string nodeType => "dialogIfNode";

        protected override void OnInit(NodeState state)
        {
            base.OnInit(state);

            m_condition = GetInNode<ConditionNode>(1);
        }

        protected override bool OnEnter()
        {
            m_condition?.Enter();

            PassNode(new int[] { m_condition != null && m_condition.conditionResult ? 0 : 1 });
            return true;
        }
    }
}
