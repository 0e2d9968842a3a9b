/*
 * Condition that holds once the time accumulated since entry reaches delay.
 */
using System.Runtime.Serialization;
using pellavel.math;

namespace rpg.questsystem
{
    public class ConditionNode_Delay : ConditionNode
    {
        private float m_time;

        public override string nodeType => "conditionDelayNode";

        [DataMember] public float delay { get; set; }

        public override bool conditionResult => m_time >= delay;

        /// <summary>
        /// Progress is elapsed time over delay, clamped, e.g. 1 s into a 4 s delay gives 0.25.
        /// </summary>
        public override float conditionResultRelative => (m_time/delay).Clamp(0f, 1f);

        protected override bool OnEnter()
        {
            // Each entry restarts the count.
            m_time = 0f;

            return base.OnEnter();
        }

        protected override bool OnUpdate(float dt)
        {
            m_time += dt;

            return base.OnUpdate(dt);
        }
    }
}
