/*
 * Pass-through with eight inputs and eight outputs that passes on at its first update.
 */
namespace rpg.questsystem
{
    public class SwitchNode : Node
    {
        public SwitchNode()
            : base(8, 8)
        {
        }

        public override string nodeType => "switchNode";

        protected override bool OnUpdate(float dt)
        {
            PassNode();

            return true;
        }
    }
}
