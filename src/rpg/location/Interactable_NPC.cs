/*
 * An NPC whose availability for interaction is switched by dialog-available events addressed to
 * its loid. The flag is serialized and counts as a change while true. It starts false, so the NPC
 * is unavailable until such an event arrives.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.location
{
    public class Interactable_NPC : Interactable
    {
        [DataMember] private bool available;

        public override BehaviorType type { get { return BehaviorType.iNPC; } }
        public override bool changed { get { return base.changed || available; } }
        public override bool availableForInteraction { get { return available; } }

        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            GameEvents.SubscribeForReceiver<Interactable_NPC>(me.loid, this, (me, e) => {
                switch (e.eventType)
                {
                    case QHEventType.M2A_DialogAvailable:
                        var dialog = e.As<QHEvents.DialogAvailableParams>();
                        // The payload can switch availability both on and off.
                        me.available = dialog.available;
                        break;
                }
            });
        }

        protected override void OnDeinit()
        {
            GameEvents.UnsubscribeReceiver(me.loid, this);
        }
    }
}
