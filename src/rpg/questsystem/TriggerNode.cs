/*
 * Waits on the condition wired to input 1. Entry enters that condition and each update advances
 * it. The node passes along its single output once the condition holds. With no condition wired,
 * entry returns false and updates never pass.
 */
using rpg.game;

namespace rpg.questsystem
{
	public class TriggerNode : Node
	{
		public override string nodeType { get { return "triggerNode"; } }

		public TriggerNode() : base(2, 1)
		{
		}

		private ConditionNode m_condition;

		protected override bool OnEnter()
		{
			m_condition = GetInNode<ConditionNode>(1);
			if (m_condition == null) return false;
			return m_condition.Enter();
		}

		protected override bool OnUpdate(float dt)
		{
			if (m_condition == null)
				return false;

			m_condition.Update(dt);

			if (!m_condition.conditionResult)
				return false;

			PassNode();
			return true;
		}
	}
}
