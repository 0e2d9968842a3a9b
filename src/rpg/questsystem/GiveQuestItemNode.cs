/*
 * On entry, gives the quest item itemID, tagged with this node's ID, unless itemID is empty. The
 * node passes right after, on every entry.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class GiveQuestItemNode : Node
	{
		public GiveQuestItemNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "giveQuestItemNode"; } }

		[DataMember]
		public string itemID { get; set; }

		protected override bool OnEnter()
		{
			if (!string.IsNullOrEmpty(itemID))
				QHEvents.SendM2A_GiveQuestItem(nodeID, itemID);

			PassNode();
			return false;
		}
	}
}
