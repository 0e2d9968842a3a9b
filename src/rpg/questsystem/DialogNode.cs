using System.Collections.Generic;

namespace rpg.questsystem
{
    /**
     * The base node for all dialog-related nodes.
     * Think of a dialog node as representing what an
     * NPC says.
     */
    public abstract class DialogNode : Node
    {
        public DialogNode() : base(1, 1)
        {
        }

        public DialogNode(int _in, int _out) : base(_in, _out)
        {
        }

        public override string nodeType { get { return "dialogNode"; } }

        /**
         * The NPC this dialog node is associated with.
         */
        public string npc { get; protected set; }

        /// <summary>
        /// Overridable entry point. DoSetNPC does the actual assignment and propagation.
        /// </summary>
        protected virtual void SetNPC(string npcID, HashSet<string> seenNodes)
        {
            DoSetNPC(npcID, seenNodes);
        }

        protected void DoSetNPC(string npcID, HashSet<string> seenNodes)
        {
            // Each node is visited once per pass, so cycles in the dialog graph end here.
            if (seenNodes.Contains(nodeID))
            {
                return;
            }

            seenNodes.Add(nodeID);

            npc = npcID;

            foreach (Node outNode in outNodes)
            {
                DialogNode dialogNode = outNode as DialogNode;

                // Non-dialog out nodes stop the propagation along that branch.
                if (dialogNode != null)
                {
                    dialogNode.SetNPC(npcID, seenNodes);
                }
            }
        }
    }
}
