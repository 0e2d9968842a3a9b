// Stand-in for BehaviorDesigner's built-in tasks that the game's trees use: Sequence, Selector and HasReceivedEvent.
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks
{
	/// <summary>Runs its children in order until one fails.</summary>
	public class Sequence: Composite
	{
		private int currentChildIndex = 0;
		private TaskStatus executionStatus = TaskStatus.Inactive;

		public override int CurrentChildIndex() { return currentChildIndex; }
		public override bool CanExecute() { return currentChildIndex < children.Count && executionStatus != TaskStatus.Failure; }
		public override void OnChildExecuted(TaskStatus childStatus) { currentChildIndex++; executionStatus = childStatus; }
		public override void OnConditionalAbort(int childIndex) { currentChildIndex = childIndex; executionStatus = TaskStatus.Inactive; }
		public override void OnEnd() { executionStatus = TaskStatus.Inactive; currentChildIndex = 0; }
	}

	/// <summary>Runs its children in order until one succeeds.</summary>
	public class Selector: Composite
	{
		private int currentChildIndex = 0;
		private TaskStatus executionStatus = TaskStatus.Inactive;

		public override int CurrentChildIndex() { return currentChildIndex; }
		public override bool CanExecute() { return currentChildIndex < children.Count && executionStatus != TaskStatus.Success; }
		public override void OnChildExecuted(TaskStatus childStatus) { currentChildIndex++; executionStatus = childStatus; }
		public override void OnConditionalAbort(int childIndex) { currentChildIndex = childIndex; executionStatus = TaskStatus.Inactive; }
		public override void OnEnd() { executionStatus = TaskStatus.Inactive; currentChildIndex = 0; }
	}

	/// <summary>
	/// Succeeds once the named event has been sent to the tree since it was last run, keeping the event's argument in
	/// storedValue1.
	/// </summary>
	public class HasReceivedEvent: Conditional
	{
		public SharedString eventName = "";
		public SharedVariable storedValue1;

		private bool eventReceived = false;
		private bool registered = false;

		public override void OnStart()
		{
			if (!registered) {
				Owner.RegisterEvent<object>(eventName.Value, ReceivedEvent);
				registered = true;
			}
		}

		public override TaskStatus OnUpdate() { return eventReceived ? TaskStatus.Success : TaskStatus.Failure; }

		public override void OnEnd()
		{
			if (eventReceived) {
				Owner.UnregisterEvent<object>(eventName.Value, ReceivedEvent);
				registered = false;
			}
			eventReceived = false;
		}

		public override void OnBehaviorComplete()
		{
			Owner.UnregisterEvent<object>(eventName.Value, ReceivedEvent);
			eventReceived = false;
			registered = false;
		}

		private void ReceivedEvent(object arg1)
		{
			eventReceived = true;
			if (storedValue1 != null && !storedValue1.IsNone)
				storedValue1.SetValue(arg1);
		}
	}
}
