/*
 * Shows one line of dialog and waits for the player to advance it. On entry it subscribes to
 * events sent to its nodeID, then sends its speech to the npc. An M2A_DialogNext event then passes
 * the node, and leaving the node unsubscribes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem
{
	public class DialogSpeechNode: DialogSpeechProviderNode{

		public DialogSpeechNode(): base(1, 1){}
		public DialogSpeechNode(int _in, int _out): base(_in, _out){}
		public override string nodeType{get{return "dialogSpeechNode";}}

		[DataMember]
		public string speechID{get; set;}

		[DataMember]
		public bool hero{
			get;
			set;
		}

		public override DialogSpeechNode GetSpeech(){
			return this;
		}


		protected void SendSpeech(){
			// The speaker is "hero" when hero is set, otherwise the npc. The last flag tells
			// whether this node is a DialogBranchNode.
			QHEvents.SendM2A_DialogSetSpeech
					(npc, new QHEvents.DialogSpeechParams(hero ? "hero" : npc, MakePath(speechID), nodeID, (this is DialogBranchNode)));
		}

		protected override bool OnEnter(){
			if(!base.OnEnter())
				return false;
		
            // An empty speechID fails entry before anything is subscribed or sent.
            if (string.IsNullOrEmpty(speechID))
                return false;

			GameEvents.SubscribeForReceiver<DialogSpeechNode>(
				nodeID,
				this,
				(me, e)=>{
				switch (e.eventType){
				case QHEventType.M2A_DialogNext:
					me.PassNode();
					break;
				};
			});
			
			SendSpeech();
			return true;
		}

		protected override void OnLeave(){
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}
	}
}
