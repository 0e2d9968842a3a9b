using UnityEngine;
using pellavel.unity;
using rpg.gameitem;
using rpg.action;
using pellavel.location;
using pellavel;
using rpg.location;
using rpg.ai;

namespace rpg.location
{
    /// <summary>
    /// Behavior with no logic or state, never saved.
    /// </summary>
    public class Dummy : Behavior
    {
        public Dummy()
        {
        }

        public override BehaviorType type { get { return BehaviorType.Dummy; } }
        public override bool needSave { get { return false; } }
    }
}
