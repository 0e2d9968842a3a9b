/*
 * Condition polled on each read: true while the current game mode from callbacks equals the
 * configured one.
 */
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem
{
    public class ConditionNode_GameMode : ConditionNode
    {
        public override string nodeType => "conditionGameModeNode";

		[DataMember] public GameMode gameMode { get; set; }

        public override bool conditionResult => callbacks.gameMode == gameMode;
    }
}
