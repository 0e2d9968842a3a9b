/*
 * A task completed when an interaction with objectID is reported. Entry subscribes to interaction
 * events for that object and announces the task. If the callbacks report the object as already
 * interacted, the task completes at once. Completion passes the node, drops every subscription of
 * this node and announces completion.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
	public class TaskNode_Interaction : TaskNode
	{
		public override string nodeType { get { return "taskInteractionNode"; } }

		[DataMember]
		public string objectID { get; set; }

		public override bool complete { get { return passed; } }

		public override float progress { get { return passed ? 1 : 0; } }

		public override string objectPointerID { get { return objectID; } }

		protected override bool OnEnter()
		{
			// An already passed task, or one with no object ID, subscribes to nothing and returns
			// false.
			if (passed || string.IsNullOrEmpty(objectID))
				return false;

			GameEvents.SubscribeForReceiver<TaskNode_Interaction>(objectID, this, (me, e) =>
			{
				switch (e.eventType)
				{
					case QHEventType.M2A_Interacted:
						me.OnInteraction();
						break;
				}
			});

			OnGetTask();

			if (callbacks.isInteracted(objectID))
				OnInteraction();

			return true;
		}

		private void OnInteraction()
		{
			PassNode();
			GameEvents.Unsubscribe(this);
			OnCompleteTask();
		}
	}
}
