/*
 * A behavior with no state of its own that reports the Dummy type and is never saved.
 */
using UnityEngine;
using pellavel.unity;
using rpg.gameitem;
using pellavel;
using rpg.location;

namespace rpg.location
{
    public class Dummy : Behavior
    {
        public Dummy()
        {
        }

        public override BehaviorType type { get { return BehaviorType.Dummy; } }
        public override bool needSave { get { return false; } }
    }
}
