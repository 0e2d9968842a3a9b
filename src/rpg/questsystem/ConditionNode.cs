/*
 * Abstract base for condition nodes, which report a result that others read; by default it has one
 * output, no pointer, a false result and progress of 0 or 1.
 */
namespace rpg.questsystem
{
    public abstract class ConditionNode : Node
    {
        public override string nodeType => "conditionNode";

        public virtual string objectPointerID => null;

        public virtual bool conditionResult => false;

        public virtual float conditionResultRelative => conditionResult ? 1f : 0f;

        public ConditionNode()
            : base(0, 1)
        {
        }

        public ConditionNode(int _in, int _out)
            : base(_in, _out)
        {
        }
    }
}
