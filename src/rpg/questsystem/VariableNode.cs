/*
 * On entry, sends a request to set the quest variable name to value, with no check for empty
 * strings. It then passes immediately.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class VariableNode : Node
	{
		public VariableNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "variableNode"; } }

		[DataMember]
		public string name { get; set; }

		[DataMember]
		public string value { get; set; }

		protected override bool OnEnter()
		{
			QHEvents.SendM2M_SetQuestVariable(new QHEvents.SetQuestVariableParams
			{
				variable = name,
				value = value,
			});
			PassNode();
			return false;
		}
	}
}
