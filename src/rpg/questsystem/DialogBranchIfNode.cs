/*
 * Dialog node that routes by the condition on input 1: output 0 when it holds, output 1 otherwise
 * or when no condition is wired.
 */
namespace rpg.questsystem
{
    public class DialogBranchIfNode : DialogSpeechProviderNode
    {
        private ConditionNode m_condition;

        public DialogBranchIfNode()
            : base(2, 2)
        {
        }

        public override string nodeType => "dialogBranchIfNode";

        public override DialogSpeechNode GetSpeech()
        {
            // The condition is entered just before it is read, as in OnEnter.
            m_condition?.Enter();

            // As a speech provider it resolves through the chosen branch, so nested providers
            // yield the speech the dialog would actually reach.
            var provider = m_condition != null && m_condition.conditionResult ? GetOutNode<DialogSpeechProviderNode>(0) : GetOutNode<DialogSpeechProviderNode>(1);
            return provider?.GetSpeech();
        }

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
