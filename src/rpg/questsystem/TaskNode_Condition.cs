/*
 * A task completed by the condition node wired to input 1. Entry announces the task. Each update
 * checks the condition and, once it holds, announces completion and passes with no outputs.
 * Progress and the pointer come from the condition, defaulting to 0 and null when none is wired.
 */
using rpg.game;

namespace rpg.questsystem
{
	public class TaskNode_Condition : TaskNode
	{
		public TaskNode_Condition() : base(2, 0)
		{
		}

		public override string nodeType { get { return "taskConditionNode"; } }

		public override bool complete { get { return m_condition != null && m_condition.conditionResult; } }

		public override float progress { get { return m_condition != null ? m_condition.conditionResultRelative : 0; } }

		public override string objectPointerID { get { return m_condition != null ? m_condition.objectPointerID : null; } }

		private ConditionNode m_condition;

		protected override void OnInit(NodeState state)
		{
			base.OnInit(state);
			m_condition = GetInNode<ConditionNode>(1);
		}

		protected override bool OnEnter()
		{
			OnGetTask();
			return true;
		}

		protected override bool OnUpdate(float dt)
		{
			// The condition is only read here. This node neither enters nor updates it.
			var result = m_condition != null && m_condition.conditionResult;

			if (result)
			{
				OnCompleteTask();
				PassNode(new int[0]);
			}

			return result;
		}
	}
}
