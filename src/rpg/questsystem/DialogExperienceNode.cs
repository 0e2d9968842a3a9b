/*
 * Dialog step that grants an experience and shows it as the NPC's speech, then waits for the
 * player to advance. An empty experienceID makes entry fail. The node listens for next events
 * addressed to its own node ID, passes on when one arrives, and drops that listener on leave.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class DialogExperienceNode : DialogNode
    {
        public DialogExperienceNode()
            : base()
        {
        }

        public override string nodeType => "dialogExperienceNode";

		[DataMember] public string experienceID { get; set; }

		protected override bool OnEnter()
        {
            if (string.IsNullOrEmpty(experienceID))
                return false;

            GameEvents.SubscribeForReceiver<DialogExperienceNode>(nodeID, this, (me, e) =>
            {
                switch (e.eventType)
                {
                    case QHEventType.M2A_DialogNext:
                        me.PassNode();
                        break;
                }
            });

            QHEvents.SendM2M_QuestAddExperience(npc, experienceID);
            var speechParams = new QHEvents.DialogSpeechParams(npc, string.Empty, nodeID, false);
            speechParams.experienceID = experienceID;

            QHEvents.SendM2A_DialogSetSpeech(npc, speechParams);
            return true;
        }

        protected override void OnLeave()
        {
            GameEvents.UnsubscribeReceiver(nodeID, this);
        }
    }
}
