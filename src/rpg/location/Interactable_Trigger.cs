/*
 * Keeps track of which objects are inside the trigger area, using enter and exit events addressed
 * to this object's loid. Each event updates the serialized set first and then calls the OnTrigger
 * hook, so subclasses see the updated membership. The trigger is never available for direct
 * interaction.
 */
using rpg.game;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.location
{
    public class Interactable_Trigger : Interactable
    {
        /// <summary>
        /// Keys are the loids of objects currently inside; exits remove the entries, so presence of
        /// a key is what counts.
        /// </summary>
        [DataMember] private Dictionary<string, bool> triggerObjects = new Dictionary<string, bool>();
        public override BehaviorType type { get { return BehaviorType.iTrigger; } }
        /// <summary>
        /// Reports a change while any object is inside.
        /// </summary>
        public override bool changed { get { return base.changed || triggerObjects.Count > 0; } }
        public override bool availableForInteraction { get { return false; } }
        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            GameEvents.SubscribeForReceiver<Interactable_Trigger>(me.loid, this, (me, e) => {
                switch(e.eventType)
                {
                    case QHEventType.M2A_OnTriggerEnter:
                        var pEnter = e.As<QHEvents.OnTriggerParam>();
                        // An event without this payload is ignored, and OnTrigger is not called.
                        if (pEnter == null) break;
                        // Assigning through the indexer makes a repeated enter for the same loid
                        // overwrite the entry instead of throwing.
                        me.triggerObjects[pEnter.loid] = true;
                        me.OnTrigger(pEnter.loid, pEnter.itemID, true);
                        break;
                    case QHEventType.M2A_OnTriggerExit:
                        var pExit = e.As<QHEvents.OnTriggerParam>();
                        if (pExit == null) break;
                        // An exit for an untracked loid still calls OnTrigger with false.
                        if (me.triggerObjects.ContainsKey(pExit.loid)) me.triggerObjects.Remove(pExit.loid);
                        me.OnTrigger(pExit.loid, pExit.itemID, false);
                        break;
                }
            });
        }

        protected override void OnDeinit()
        {
            GameEvents.UnsubscribeReceiver(me.loid, this);
            base.OnDeinit();
        }

        public bool InTrigger(string objectID)
        {
            bool b;
            // TryGetValue leaves b false for unknown loids.
            triggerObjects.TryGetValue(objectID, out b);
            return b;
        }

        protected virtual void OnTrigger(string loid, string itemID, bool inTrigger) { }
    }
}
