/*
 * A one-time interaction that heals the actor by the item's value; the heal goes out before the
 * base call clears actorID.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Heal: Interactable_OneTime
    {
        public override BehaviorType type { get { return BehaviorType.iHeal; } }

        protected override void CompleteInteraction()
        {
            QHEvents.SendA2A_Heal(actorID, interactable.value);
            base.CompleteInteraction();
        }
    }
}
