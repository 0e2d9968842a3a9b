/*
 * Entry node of a graph with no inputs and one output, passing on at its first update.
 */
namespace rpg.questsystem
{
    public class StartNode : Node
    {
        public StartNode()
            : base(0, 1)
        {
        }

        public override string nodeType => "startNode";

        protected override bool OnUpdate(float dt)
        {
            PassNode();

            return true;
        }
    }
}
