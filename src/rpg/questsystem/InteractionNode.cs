/*
 * On entry, requests an interaction with objectID on behalf of this node, unless the ID is empty.
 * It then passes immediately.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class InteractionNode : Node
	{
		public InteractionNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "interactionNode"; } }

		[DataMember]
		public string objectID { get; set; }

		protected override bool OnEnter()
		{
			if (!string.IsNullOrEmpty(objectID))
				QHEvents.SendM2M_InteractQuest(nodeID, objectID);

			PassNode();
			return false;
		}
	}
}
