/*
 * An interactable that is available only until its first completed interaction.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_OneTime : Interactable
    {
        public override BehaviorType type { get { return BehaviorType.iOneTime; } }
        public override bool availableForInteraction { get { return !interacted; } }
    }
}
