/*
 * Opens a dialog with the NPC in npcID. Once the base dialog node accepts the entry, it marks the
 * dialog as available and, if needInteraction is set, flags that the NPC needs to be talked to. It
 * then waits for a DialogNext event addressed to this node, which hands the dialog on and passes
 * the node.
 */
using pellavel.utils;
using rpg.game;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class DialogStartNode : DialogNode
	{
		public override string nodeType { get { return "dialogStartNode"; } }

		[DataMember]
		public string npcID { get; set; }

		[DataMember]
		public bool needInteraction { get; set; }
		
		protected override void OnInit(NodeState state)
		{
			npc = npcID;
			base.OnInit(state);
		}

		/// <summary>
		/// This override has no body. Next calls the base version directly when the NPC really has
		/// to be set.
		/// </summary>
		protected override void SetNPC(string npcID, HashSet<string> seenNodes)
		{
		}

		protected override bool OnEnter()
		{
			if (!base.OnEnter()) return false;

			QHEvents.SendM2A_DialogAvailable(npcID, new QHEvents.DialogAvailableParams { nodeID = nodeID, available = true });

			if (needInteraction)
				QHEvents.SendM2A_DialogNeedTalk(npcID, true);

			GameEvents.SubscribeForReceiver<DialogStartNode>(nodeID, this, (me, e) =>
			{
				switch (e.eventType)
				{
					case QHEventType.M2A_DialogNext:
						me.Next();
						break;
				}
			});
			return true;
		}

		protected override void OnLeave()
		{
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}

		private void Next()
		{
			// A fresh set on every call, so base.SetNPC starts with no node marked as seen.
			var seenNodes = new HashSet<string>();
			base.SetNPC(npcID, seenNodes);
			PassNode();
		}
	}
}
