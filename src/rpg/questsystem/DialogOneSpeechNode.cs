/*
 * A dialog node tied to one NPC that delivers a single speech. Entry announces the dialog as
 * available for npcID and listens for DialogNext events addressed to this node. The first event
 * sends the speech and the second ends the dialog. The subscription lasts from OnEnter until
 * OnLeave, and nothing is subscribed when speechID is empty.
 */
using rpg.game;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class DialogOneSpeechNode : DialogSpeechNode
	{
		public override string nodeType { get { return "dialogOneSpeechNode"; } }

		[DataMember]
		public string npcID { get; set; }

		/// <summary>
		/// Counts DialogNext events since the last StartSpeech. A value of 1 sends the speech, and
		/// any later value closes the dialog.
		/// </summary>
		private int m_nextCounter;

		protected override void OnInit(NodeState state)
		{
			// npc is assigned before base.OnInit so that the base initialization sees this node's
			// NPC.
			npc = npcID;
			base.OnInit(state);
		}

		/// <summary>
		/// This override has no body, so calls through it leave the NPC set from npcID unchanged.
		/// </summary>
		protected override void SetNPC(string npcID, HashSet<string> seenNodes)
		{
		}

		protected override bool OnEnter()
		{
			if (string.IsNullOrEmpty(speechID)) return false;

			GameEvents.SubscribeForReceiver<DialogOneSpeechNode>(nodeID, this, (me, e) =>
			{
				switch (e.eventType)
				{
					case QHEventType.M2A_DialogNext:
						me.m_nextCounter++;
						if (me.m_nextCounter == 1)
						{
							me.SendSpeech();
						}
						else
						{
							// Only the non-looped type passes here. A looped subtype stays active
							// and keeps its subscription.
							if (me.nodeType != "dialogOneSpeechLoopedNode")
							{
								me.PassNode();
							}

							QHEvents.SendM2A_DialogEnd(me.nodeID, me.npcID);
							// Rearms the counter and re-offers the dialog to the same NPC after
							// every close of the looped subtype.
							if (me.nodeType == "dialogOneSpeechLoopedNode")
							{
								me.StartSpeech();
							}
						}
						break;
				}
			});

			// StartSpeech zeroes the counter, so each entry begins with the speech on the first
			// DialogNext.
			StartSpeech();
			return true;
		}

		protected override void OnLeave()
		{
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}

		private void StartSpeech()
		{
			m_nextCounter = 0;
			QHEvents.SendM2A_DialogAvailable(npcID, new QHEvents.DialogAvailableParams { nodeID = nodeID, available = true });
		}
	}
}
