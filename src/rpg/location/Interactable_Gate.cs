/*
 * A state machine that accepts only "open" and "closed" and changes nothing when an interaction
 * completes.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Gate : Interactable_StateMachine
    {
        public override BehaviorType type { get { return BehaviorType.iGate; } }

        protected override bool IsValidState(string state)
        {
            return state == "open" || state == "closed";
        }
    }
}
