/*
 * A switch with positions 0 to value-1 held as the state string; each completed interaction
 * advances it by one and wraps to 0.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Switch : Interactable_StateMachine
    {
        public override BehaviorType type { get { return BehaviorType.iSwitch; } }
        /// <summary>
        /// Returns -1 when the state is not a valid position.
        /// </summary>
        public int switchPosition { get { return GetPosition(state); } }

        protected override void CompleteInteraction()
        {
            base.CompleteInteraction();
            // Example: with value 3, state "2" gives 3, which wraps to "0"; an unparsable state
            // gives -1+1, which is "0".
            int position = GetPosition(state) + 1;
            if (position >= interactable.value) position = 0;
            SetState(position.ToString());
            interacted = true;
        }

        protected override bool IsValidState(string state)
        {
            return GetPosition(state) != -1;
        }

        private int GetPosition(string state)
        {
            int position;
            // Non-numeric states and positions outside 0 to value-1 both map to -1.
            if(!int.TryParse(state, out position) || position < 0 || position >= interactable.value) return -1;
            return position;
        }
    }
}
