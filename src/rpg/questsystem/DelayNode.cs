/*
 * Flow node that waits for a number of seconds taken at entry from the FloatValueNode on input 1,
 * then passes on.
 */
namespace rpg.questsystem
{
    public class DelayNode : Node
    {
        private float m_delay;
        private float m_time;

        public DelayNode()
            : base(2, 1)
        {
        }

        public override string nodeType => "delayNode";

        protected override bool OnEnter()
        {
            m_time = 0f;

            FloatValueNode node = GetInNode<FloatValueNode>(1);
            // With no value node the delay is zero, so the node passes on its first update.
            m_delay = node != null ? node.value : 0f;

            return true;
        }

        protected override bool OnUpdate(float dt)
        {
            m_time += dt;

            // E.g. a 2.5 s delay updated with dt = 1 passes on the third update, when m_time
            // reaches 3.
            if (m_time < m_delay)
                return false;

            PassNode();
            return true;
        }
    }
}
