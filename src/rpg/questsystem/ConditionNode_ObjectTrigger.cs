/*
 * Condition polled on each read: true while object objectID is inside trigger triggerID according
 * to callbacks, and false whenever either ID is empty.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class ConditionNode_ObjectTrigger : ConditionNode
    {
        public override string nodeType => "conditionObjectTriggerNode";

        [DataMember] public string triggerID { get; set; }

        [DataMember] public string objectID { get; set; }

        public override string objectPointerID => objectID;

        public override bool conditionResult => !string.IsNullOrEmpty(triggerID) && !string.IsNullOrEmpty(objectID) && callbacks.inTrigger(triggerID, objectID);
    }
}
