/*
 * A one-time interactable that differs only in its behaviour type.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Torch : Interactable_OneTime
    {
        public override BehaviorType type { get { return BehaviorType.iTorch; } }
    }
}
