/*
 * Reports a secret as found only once. The first entry sets found and sends the event, and later
 * entries only pass. found is saved through a private NodeState subtype, so it survives a reload.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class SecretFoundNode : Node
	{
		public SecretFoundNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "secretFoundNode"; } }

		[DataContract]
		private class ThisNodeState : NodeState
		{
			[DataMember]
			public bool found { get; set; }
		}

		public bool found { get; private set; }

		/// <summary>
		/// Builds a fresh ThisNodeState without calling the base version, so only found is written
		/// into it.
		/// </summary>
		protected override void GetState(ref NodeState state)
		{
			var thisState = new ThisNodeState();
			thisState.found = found;
			state = thisState;
		}

		protected override void OnInit(NodeState state)
		{
			// A state of any other type leaves found at false.
			var thisState = state as ThisNodeState;

			if (thisState != null)
				found = thisState.found;
		}

		protected override bool OnEnter()
		{
			if (!found)
			{
				found = true;
				QHEvents.SendM2A_OnSecretFound();
			}

			PassNode();
			return false;
		}
	}
}
