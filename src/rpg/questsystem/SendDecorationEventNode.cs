/*
 * On entry, sends the decoration event eventName, skipping it when the name is empty. It then
 * passes the node immediately.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class SendDecorationEventNode : Node
	{
		public SendDecorationEventNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "sendDecorationEventNode"; } }

		[DataMember]
		public string eventName { get; set; }

		protected override bool OnEnter()
		{
			if (!string.IsNullOrEmpty(eventName))
				QHEvents.SendM2A_DecorationEvent(eventName);

			PassNode();
			return false;
		}
	}
}
