/*
 * Dialog pass-through with four inputs and four outputs that passes on at its first update.
 */
namespace rpg.questsystem
{
    public class DialogSwitchNode : DialogNode
    {
        public DialogSwitchNode()
            : base(4, 4)
        {
        }

        public override string nodeType => "dialogSwitchNode";

        protected override bool OnUpdate(float dt)
        {
            PassNode();

            return true;
        }
    }
}
