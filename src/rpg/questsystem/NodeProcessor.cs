/*
 * Drives the quest graph each frame: every active node is updated, a finished node leaves, and its
 * chosen outputs are entered and, when not yet seen this frame, processed at once. Nodes that
 * begin a dialog clear the NPC's other dialog nodes, and a dialog end clears them all. Traversal
 * runs backward over the active list with a shared index passed by reference, so removals stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace rpg.questsystem
{
    public class NodeProcessor
    {
        public List<Node> m_currentNodes = new List<Node>(64);

        private HashSet<string> m_seenNodes = new HashSet<string>();

        public NodeProcessor()
        {
        }

        public void Update(float dt)
        {
            // Node IDs seen this frame stop a chain from being processed twice in one Update.
            m_seenNodes.Clear();
            for (int i = m_currentNodes.Count - 1; i >= 0; --i)
            {
                Node node = m_currentNodes[i];

                ProcessNode(node, ref i, dt);
            }
        }

        public bool AddCurrentNode(Node n, ref int i)
        {
            if (n == null || m_currentNodes.Contains(n))
                return false;

            // A node joins the active list only when Enter succeeds; null or already active nodes
            // are refused.
            if (n.Enter())
            {
                switch (n.nodeType)
                {
                    case "dialogStartNode":
                    case "dialogOneSpeechNode":
                    case "dialogOneSpeechLoopedNode":
                    case "dialogBranchNode":
                        RemoveDialogNodes(((DialogNode)n).npc, ref i);
                        break;
                }

                m_currentNodes.Add(n);

                return true;
            }

            return false;
        }

        private void ProcessNode(Node node, ref int i, float dt)
        {
            m_seenNodes.Add(node.nodeID);

            if (!node.Update(dt))
                return;

            node.Leave();

            if (node is DialogEndNode dialogEnd)
            {
                RemoveDialogNodes(dialogEnd.npc, ref i);
            }
            else
            {
                m_currentNodes.Remove(node);
            }

            int[] next = node.nextNodes;

            if (next == null || next.Length == 0)
                return;

            foreach (int n in next)
            {
                // nextNodes holds output indices, e.g. {1} follows outNodes[1].
                Node nxt = node.outNodes[n];

                if (AddCurrentNode(nxt, ref i) && !m_seenNodes.Contains(nxt.nodeID))
                {
                    ProcessNode(nxt, ref i, dt);
                }
            }
        }

        private void RemoveDialogNodes(string forNPC, ref int index)
        {
            for (int i = m_currentNodes.Count - 1; i >= 0; --i)
            {
                if (m_currentNodes[i] is DialogNode dialog && dialog.npc == forNPC)
                {
                    dialog.Leave();
                    m_currentNodes.RemoveAt(i);

                    // A removal below the caller's position shifts that position down one, so
                    // index is lowered to keep the caller on the same entry.
                    if (i < index)
                        index--;
                }
            }
        }
    }
}
