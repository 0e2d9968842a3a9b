/*
 * Abstract base for quest tasks. Subclasses report completion and progress, and may name an object
 * to point at. OnGetTask and OnCompleteTask announce the task with its description ID resolved
 * under the node's path. Both send nothing when no description ID is set.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public abstract class TaskNode : Node
	{
		public TaskNode() : base(1, 0)
		{
		}

		/// <summary>
		/// Lets subclasses that need extra ports choose their own input and output counts.
		/// </summary>
		public TaskNode(int _in, int _out) : base(_in, _out)
		{
		}

		public override string nodeType { get { return "taskNode"; } }

		[DataMember]
		public string taskDescriptionID { get; set; }

		public abstract bool complete { get; }

		public abstract float progress { get; }

		public virtual string objectPointerID { get { return null; } }

		public string GetTaskDescriptionID()
		{
			return MakePath(taskDescriptionID);
		}

		protected virtual void OnGetTask()
		{
			if (!string.IsNullOrEmpty(taskDescriptionID))
				QHEvents.SendM2A_TaskGot(nodeID, GetTaskDescriptionID());
		}

		protected virtual void OnCompleteTask()
		{
			if (!string.IsNullOrEmpty(taskDescriptionID))
				QHEvents.SendM2A_TaskComplete(nodeID, GetTaskDescriptionID());
		}
	}
}
