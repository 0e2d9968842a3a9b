/*
 * Runs a nested quest as one node. OnInit loads the quest by subquestID and restores any saved
 * state into it. OnUpdate advances it each tick and passes once it has no current nodes. GetState
 * wraps its state for saving.
 */
using UnityEngine;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class SubquestNode: Node{

		#region SubquestNodeState

		[DataContractAttribute]
		public class SubquestNodeState: NodeState{
			public SubquestNodeState(): base(){
			}

			[DataMember]
			public QuestSystemState questState{ get; set; }
		}

		#endregion;

		public SubquestNode(): base(1, 1){}
		public override string nodeType{get{return "subquestNode";}}

		#region Designer Fields

		[DataMember]
		public string subquestID{
			get;
			set;
		}

		#endregion;

		private QuestSystem m_subquest;

		public QuestSystem questSystem{get{return m_subquest;}}

		protected override void OnInit(NodeState state){
			m_subquest = callbacks.loadQuestCallback(subquestID);
			var s_state = state as SubquestNodeState;
			// Without a saved SubquestNodeState the subquest starts from null state. Its path is
			// built from subquestID.
			m_subquest.Init(s_state != null ? s_state.questState : null, callbacks, MakePath(subquestID));
		}

		protected override bool OnUpdate(float dt){
			m_subquest.Update(dt);
			// When no current nodes remain, this node passes and reports true.
			if (m_subquest.currentNodeCount == 0){
				PassNode();
				return true;
			}
			return false;
		}

		protected override void GetState(ref NodeState state){
			var s_state = new SubquestNodeState();
			s_state.questState = m_subquest.GetState();
			state = s_state;
		}
	}
}
