/*
 * Data-only node holding one item and amount, read by a give-items node wired to it.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class DialogGiveItemNode : DialogNode
    {
        public DialogGiveItemNode()
            : base(0, 1)
        {
        }

        public override string nodeType => "dialogGiveItemNode";

		[DataMember] public string itemID { get; set; }

		[DataMember] public int amount { get; set; }
	}
}
