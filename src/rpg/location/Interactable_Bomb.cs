/*
 * A carried bomb whose fuse starts only after a dropped-from-hand event naming its own loid.
 * Update runs the base carry logic first. It then counts down from the item's cooldown and sends
 * one explode event tagged with dropperID. The bomb is always saved, always reported changed and
 * always registered for updates.
 */
using rpg.game;
using System.Runtime.Serialization;
using pellavel;

namespace rpg.location
{
    public class Interactable_Bomb : Interactable_Transportable, IUpdatable
    {
        [DataMember] private float timeToExplode;
        [DataMember] public string dropperID { get; set; }
        [DataMember] private bool dropped;
        [DataMember] private bool exploded;

        public override BehaviorType type { get { return BehaviorType.iBomb; } }
        public override bool needSave { get { return true; } }
        public override bool changed { get { return true; } }
        public override bool availableForInteraction { get { return !exploded; } }
        bool IUpdatable.needUpdate { get { return true; } }
        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            // Fuse length comes from the item's cooldown value.
            timeToExplode = interactable.cooldown;
            GameEvents.SubscribeForEvent<Interactable_Bomb>(QHEventType.M2A_DroppedFromHand, this, (me, e) => {
                // The handler receives every drop event and keeps only the one that carries this
                // object's loid.
                if (me.me.loid != e.asString) return;
                me.dropped = true;
            });
        }

        protected override void OnDeinit()
        {
            // Removes the OnInit subscription so the handler stops referring to this object.
            GameEvents.UnsubscribeEvent(QHEventType.M2A_DroppedFromHand, this);
            base.OnDeinit();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // No countdown before the drop, and none after the explosion.
            if (!dropped || exploded) return;
            timeToExplode -= dt;
            if (timeToExplode > 0f) return;
            // Setting exploded first makes the explosion fire once, and it also makes the bomb
            // unavailable for interaction.
            exploded = true;
            QHEvents.SendM2M_Explode(me.loid, dropperID);
        }
    }
}
