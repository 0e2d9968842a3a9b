/*
 * A quest with one input and four outputs, whose tasks are the outputs that are TaskNodes.
 * Entering an unpassed quest queues every task in a NodeProcessor. Each update runs the tasks, and
 * once none remain current the quest passes along output 0 only.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class QuestNode : Node
	{
		public QuestNode() : base(1, 4)
		{
		}

		public override string nodeType { get { return "questNode"; } }

		[DataMember]
		public bool pointer { get; set; }

		[DataMember]
		public string description { get; set; }

		[DataMember]
		public string npcToPassID { get; set; }

		/// <summary>
		/// True when every task reports complete, which includes the case of no tasks.
		/// </summary>
		public bool complete { get { return tasks.All(t => t.complete); } }

		public TaskNode[] tasks { get; private set; }
		private NodeProcessor m_tasks = new NodeProcessor();

		protected override void OnInit(NodeState state)
		{
			// Built from outNodes, so the outputs have to be wired before Init runs.
			tasks = outNodes.OfType<TaskNode>().ToArray();
		}

		protected override bool OnEnter()
		{
			// A quest that has already passed returns without queuing its tasks again.
			if (passed)
				return true;

			var index = 0;

			foreach (var task in tasks)
			{
				m_tasks.AddCurrentNode(task, ref index);
			}

			return true;
		}

		protected override bool OnUpdate(float dt)
		{
			m_tasks.Update(dt);

			if (m_tasks.m_currentNodes.Count != 0)
				return false;

			PassNode(new int[] { 0 });
			return true;
		}
	}
}
