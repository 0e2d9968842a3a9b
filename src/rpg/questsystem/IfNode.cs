/*
 * A branch node that enters the condition wired to input 1. It passes along output 0 when the
 * condition holds, and along output 1 when it does not or when no condition is wired.
 */
namespace rpg.questsystem
{
	public class IfNode : Node
	{
		public override string nodeType { get { return "ifNode"; } }

		private ConditionNode m_condition;
		/// <summary>
		/// A one-element array reused for every pass. PassNode stores this same array as nextNodes.
		/// </summary>
		private int[] m_result = new int[1];

		public IfNode() : base(2, 2)
		{
		}

		protected override void OnInit(NodeState state)
		{
			base.OnInit(state);
			m_condition = GetInNode<ConditionNode>(1);
		}

		protected override bool OnEnter()
		{
			if (m_condition != null)
				m_condition.Enter();

			m_result[0] = m_condition != null && m_condition.conditionResult ? 0 : 1;
			PassNode(m_result);
			return true;
		}
	}
}
