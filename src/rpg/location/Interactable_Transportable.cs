/*
 * A carried interactable that is never saved and never reports changes; subclasses can override
 * both.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Transportable : Interactable
    {
        public override BehaviorType type { get { return BehaviorType.iTransportable; } }
        public override bool needSave { get { return false; } }
        public override bool changed { get { return false; } }
    }
}
