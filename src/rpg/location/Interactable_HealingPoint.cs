/*
 * Heals the actor gradually at the item's value per second, up to healAmount. The heal is sent in
 * whole-unit steps during Update, and the remainder is sent on completion.
 */
using rpg.game;

namespace rpg.location
{
    public class Interactable_HealingPoint : Interactable
    {
        private float m_healSent;
        private float m_duration;

        public override BehaviorType type { get { return BehaviorType.iHealingPoint; } }
        public float healAmount { get; set; }

        /// <summary>
        /// Always registered, because m_duration is 0 at init and the base check would exclude it.
        /// </summary>
        protected override bool needUpdate { get { return true; } }
        protected override float duration { get { return m_duration; } }

        protected override void StartInteraction()
        {
            m_healSent = 0f;
            // Example: healAmount 30 at value 10 lasts 3 seconds; healAmount 2 gives 0.2, which is
            // raised to 0.5.
            m_duration = healAmount / interactable.value;
            if (m_duration < 0.5f) m_duration = 0.5f;
            base.StartInteraction();
        }

        protected override void CompleteInteraction()
        {
            // Sent before the base call, which clears actorID.
            SentHeal(true);
            base.CompleteInteraction();
        }

        protected override void OnUpdate(float dt)
        {
            SentHeal(false);
        }

        private void SentHeal(bool final)
        {
            // Example: progress 0.5, healAmount 30 and 14 already sent give 1, which is sent; the
            // final call sends any remainder, even one below 1.
            float heal = interactionProgress * healAmount - m_healSent;
            if (!final && heal < 1f) return;
            m_healSent += heal;
            QHEvents.SendA2A_Heal(actorID, heal);
        }
    }
}
