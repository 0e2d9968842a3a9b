/*
 * Condition polled on each read: true when the named variable from callbacks equals value by
 * ordinal string comparison; an empty name gives false.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class ConditionNode_Variable : ConditionNode
    {
        public override string nodeType => "conditionVariableNode";

		[DataMember] public string name { get; set; }

		[DataMember] public string value { get; set; }

		public override bool conditionResult => !string.IsNullOrEmpty(name) && callbacks.getVariable(name) == value;
	}
}
