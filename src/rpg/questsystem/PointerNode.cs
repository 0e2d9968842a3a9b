using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	/// <summary>
	/// Sets the task pointer to objectID, even a null one, then passes.
	/// </summary>
	public class PointerNode : Node
	{
		public PointerNode() : base(1, 0)
		{
		}

		public override string nodeType { get { return "pointerNode"; } }

		[DataMember]
		public string objectID { get; set; }

		protected override bool OnEnter()
		{
			QHEvents.SendM2A_TaskSetPointer(objectID);
			PassNode();
			return false;
		}
	}
}
