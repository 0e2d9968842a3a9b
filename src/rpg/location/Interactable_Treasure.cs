/*
 * A trigger-area treasure that is dug out by a dig event from an actor standing inside its area.
 * The first valid dig marks it interacted, notifies the digger and spawns its drop at the position
 * carried by the event. Later digs are ignored.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_Treasure : Interactable_Trigger
    {
        public override BehaviorType type { get { return BehaviorType.iTreasure; } }
        public bool digged { get { return interacted; } }

        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            GameEvents.SubscribeForEvent<Interactable_Treasure>(QHEventType.A2A_Dig, this, (me, e) => me.OnEvent(e));
        }

        protected override void OnDeinit()
        {
            GameEvents.UnsubscribeEvent(QHEventType.A2A_Dig, this);
            base.OnDeinit();
        }

        private void OnEvent(IEvent e)
        {
            if (e.eventType != QHEventType.A2A_Dig) return;
            // The event's receiver is the digger; it must be tracked inside this trigger.
            if (digged || !InTrigger(e.receiver)) return;
            interacted = true;
            QHEvents.SendM2A_Interacted(me.loid, e.receiver);
            // The drop appears at the position from the event, not at the object's own position.
            if (!string.IsNullOrEmpty(drop)) QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() { dropID = drop, position = e.As<Position>() });
        }
    }
}
