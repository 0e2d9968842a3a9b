/*
 * Dialog step that hands over the items described by the give-item nodes on its inputs, shows an
 * empty speech for the NPC and waits for the player to advance. It passes on when a next event
 * addressed to its node ID arrives, and drops that listener on leave.
 */
using rpg.game;

namespace rpg.questsystem
{
    public class DialogGiveItemsNode : DialogNode
    {
        public DialogGiveItemsNode()
            : base(3, 1)
        {
        }

        public override string nodeType => "dialogGiveItemsNode";

        protected override bool OnEnter()
        {
            if (!base.OnEnter())
                return false;

            GameEvents.SubscribeForReceiver<DialogGiveItemsNode>(nodeID, this, (me, e) =>
            {
                switch (e.eventType)
                {
                    case QHEventType.M2A_DialogNext:
                        me.PassNode();
                        break;
                }
            });

            // Scanning starts at input 1, leaving input 0 out; inputs that are not give-item nodes
            // are skipped.
            for (int i = 1; i < inNodes.Length; ++i)
            {
                DialogGiveItemNode dgItem = inNodes[i] as DialogGiveItemNode;
                if (dgItem == null)
                    continue;

                // Each item is sent twice: once under this node's ID and once for the NPC.
                QHEvents.SendM2M_DialogGiveItem(nodeID, new QHEvents.DialogGiveItemParams()
                {
                    itemID = dgItem.itemID,
                    amount = dgItem.amount,
                });

                QHEvents.SendM2A_DialogSetGiveItem(npc, new QHEvents.DialogSetGiveItemParams()
                {
                    itemID = dgItem.itemID,
                    amount = dgItem.amount,
                });
            }

            QHEvents.SendM2A_DialogSetSpeech(npc, new QHEvents.DialogSpeechParams(npc, string.Empty, nodeID, false));
            return true;
        }

        protected override void OnLeave()
        {
            GameEvents.UnsubscribeReceiver(nodeID, this);
        }
    }
}
