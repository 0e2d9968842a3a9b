/*
 * On entry, sends an activate or deactivate request for objectID and skips the send when the ID is
 * null or empty. It then passes the node immediately.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class GameObjectActivationNode : Node
	{
		public GameObjectActivationNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "gameObjectActivationNode"; } }

		[DataMember]
		public string objectID { get; set; }

		[DataMember]
		public bool activate { get; set; }

		protected override bool OnEnter()
		{
			if (!string.IsNullOrEmpty(objectID))
				QHEvents.SendM2A_Activate(objectID, activate);

			PassNode();
			return false;
		}
	}
}
