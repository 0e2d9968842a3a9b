/*
 * An exit trigger that sends a hero entering it to another location. The target location, entry
 * point and completion flag come from the init params. With no target, the hero is sent to
 * "level_map" with no entry point.
 */
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
    public class Interactable_Exit : Interactable_Trigger
    {
        /// <summary>
        /// Serialized backing fields for location, enter and locationComplete, filled from the
        /// params of the same names.
        /// </summary>
        [DataMember] string lid;
        [DataMember] string eid;
        [DataMember] bool lcf;
        public override BehaviorType type { get { return BehaviorType.iExit; } }
        /// <summary>
        /// Saved when a target location or the completion flag is set.
        /// </summary>
        public override bool needSave { get { return base.needSave || !string.IsNullOrEmpty(location) || locationComplete; } }
        public string location { get { return lid; } }
        public string enter { get { return eid; } }
        public bool locationComplete { get { return lcf; } }

        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            // With null params the fields keep their deserialized values.
            if (param != null)
            {
                param.Get("location", out lid);
                param.Get("enter", out eid);
                param.Get("locationComplete", out lcf);
            }
        }

        protected override void OnTrigger(string loid, string itemID, bool inTrigger)
        {
            // Only entries of items whose ID starts with "hero_" react; exits are ignored.
            if (!inTrigger || !itemID.StartsWith("hero_")) return;
            var loc = lid;
            var enter = eid;
            if(string.IsNullOrEmpty(loc))
            {
                // The entry point is cleared along with the fallback, because it is read with the
                // configured location.
                loc = "level_map";
                enter = null;
            }
            // The event carries the entering object's loid, not the exit's own.
            QHEvents.SendS2S_ExitLocation(loid, new QHEvents.ExitLocationParam() {
                locationID = loc, enterID = enter, locationComplete = locationComplete
            });
        }
    }
}
