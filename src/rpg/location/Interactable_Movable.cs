/*
 * An interactable that is never saved and never reports changes.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Movable : Interactable
    {
        public override BehaviorType type { get { return BehaviorType.iMovable; } }
        public override bool needSave { get { return false; } }
        public override bool changed { get { return false; } }
    }
}
