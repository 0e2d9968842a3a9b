/*
 * Quest node that, on entry, reports the configured achievement as completed when an ID is set,
 * then passes straight on and returns false instead of waiting for updates.
 */
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem
{
    public class CompleteAchievementNode : Node
    {
        public CompleteAchievementNode()
            : base(1, 0)
        {
        }

        public override string nodeType => "completeAchievementNode";

        [DataMember] public string achievementID { get; set; }

        protected override bool OnEnter()
        {
            if (!string.IsNullOrEmpty(achievementID))
            {
                QHEvents.SendM2A_CompleteAchievement(achievementID);
            }

            PassNode();
            return false;
        }
    }
}
