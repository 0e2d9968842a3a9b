/*
 * Serializable snapshot of the quest system: saved state keyed by node ID, plus the IDs of the
 * currently active nodes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	[DataContract]
	public class QuestSystemState
	{
		[DataMember]
		public Dictionary<string, NodeState> nodeStates { get; set; }

		[DataMember]
		public string[] currentNodes { get; set; }
	}
}
