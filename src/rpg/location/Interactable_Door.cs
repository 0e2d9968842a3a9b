/*
 * A state-machine door that opens when an interaction completes and then rejects further
 * interaction and any state as valid.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Door : Interactable_StateMachine
    {
        public override BehaviorType type { get { return BehaviorType.iDoor; } }
        public override bool availableForInteraction { get { return !interacted; } }

        protected override void CompleteInteraction()
        {
            base.CompleteInteraction();
            // The base call sets interacted first, and the door is then set to "open".
            SetState("open");
        }

        protected override bool IsValidState(string state)
        {
            if (!availableForInteraction) return false;
            return state == "open" || state == "closed";
        }
    }
}
