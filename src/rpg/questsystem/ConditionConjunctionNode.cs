/*
 * Condition that holds only when every condition wired into its inputs holds. Its condition inputs
 * are gathered once at init, then entered and updated from here whenever this node is, so timed
 * subconditions advance along with it.
 */
using System.Collections.Generic;
using System.Linq;

namespace rpg.questsystem
{
    public class ConditionConjunctionNode : ConditionNode
    {
        private List<ConditionNode> m_subnodes;

        public override string nodeType => "conditionConjunctionNode";

        /// <summary>
        /// Points at the object of the first failing subcondition, or null once all of them hold.
        /// </summary>
        public override string objectPointerID => m_subnodes.Find(c => !c.conditionResult)?.objectPointerID;

        public override bool conditionResult
        {
            get
            {
                foreach (var condition in m_subnodes)
                {
                    if (!condition.conditionResult)
                        return false;
                }

                return true;
            }
        }

        public override float conditionResultRelative
        {
            get
            {
                // Average progress of the subconditions, e.g. a half-run delay plus a met item
                // check gives (0.5 + 1) / 2 = 0.75.
                return m_subnodes.Sum(c => c.conditionResultRelative) / m_subnodes.Count;
            }
        }

        public ConditionConjunctionNode()
            : base(3, 1)
        {
        }

        protected override void OnInit(NodeState state)
        {
            m_subnodes = new List<ConditionNode>(4);
            // Inputs that are not conditions are skipped.
            foreach (var inNode in inNodes)
            {
                if (inNode is ConditionNode conditionNode)
                    m_subnodes.Add(conditionNode);
            }
        }

        protected override bool OnEnter()
        {
            m_subnodes.ForEach(sn => sn.Enter());

            return base.OnEnter();
        }

        protected override bool OnUpdate(float dt)
        {
            foreach (var condition in m_subnodes)
            {
                condition.Update(dt);
            }

            return base.OnUpdate(dt);
        }
    }
}
