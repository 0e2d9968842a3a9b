/*
 * Dialog node that closes the conversation for its NPC: on entry it reports the end and marks the
 * dialog unavailable, then passes on, after which the processor removes every dialog node of that
 * NPC.
 */
using System.Collections.Generic;
using rpg.game;

namespace rpg.questsystem
{
    public class DialogEndNode : DialogNode
    {
        public DialogEndNode()
            : base()
        {
        }

        public override string nodeType => "dialogEndNode";

        /// <summary>
        /// Records the NPC and does not use seenNodes.
        /// </summary>
        protected override void SetNPC(string npcID, HashSet<string> seenNodes)
        {
            npc = npcID;
        }

        protected override bool OnEnter()
        {
            if (!base.OnEnter())
                return false;

            QHEvents.SendM2A_DialogEnd(nodeID, npc);
            QHEvents.SendM2A_DialogAvailable(npc, new QHEvents.DialogAvailableParams()
            {
                nodeID = nodeID,
                available = false,
            });

            PassNode();
            return true;
        }
    }
}
