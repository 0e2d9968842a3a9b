/*
 * On entry, takes back the quest item itemID, tagged with this node's ID, unless itemID is empty.
 * It then passes at once.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class TakeQuestItemNode : Node
	{
		public TakeQuestItemNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "takeQuestItemNode"; } }

		[DataMember]
		public string itemID { get; set; }

		protected override bool OnEnter()
		{
			if (!string.IsNullOrEmpty(itemID))
				QHEvents.SendM2A_TakeQuestItem(nodeID, itemID);

			PassNode();
			return false;
		}
	}
}
