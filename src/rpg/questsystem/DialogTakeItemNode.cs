/*
 * On entry, sends a take-item request for itemID and amount, tagged with this node's ID. It then
 * passes at once and returns false from OnEnter.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class DialogTakeItemNode : Node
	{
		public DialogTakeItemNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "dialogTakeItemNode"; } }

		[DataMember]
		public string itemID { get; set; }

		[DataMember]
		public int amount { get; set; }

		protected override bool OnEnter()
		{
			QHEvents.SendM2M_DialogTakeItem(nodeID, new QHEvents.DialogTakeItemParams { itemID = itemID, amount = amount });
			PassNode();
			return false;
		}
	}
}
