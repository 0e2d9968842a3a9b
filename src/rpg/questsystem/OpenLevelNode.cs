using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	/// <summary>
	/// Unlocks a level; an empty levelID passes without an event.
	/// </summary>
	public class OpenLevelNode : Node
	{
		public OpenLevelNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "openLevelNode"; } }

		[DataMember]
		public string levelID { get; set; }

		protected override bool OnEnter()
		{
			if (!string.IsNullOrEmpty(levelID))
				QHEvents.SendM2A_OpenLocation(nodeID, levelID);
			PassNode();
			return false;
		}
	}
}
