/*
 * Base for dialog nodes that can name the speech a path leads to, and a join node that merges up
 * to four incoming paths into one. The join resolves straight to the speech on its output and
 * passes on at its first update.
 */
namespace rpg.questsystem
{
    public abstract class DialogSpeechProviderNode : DialogNode
    {
        public override string nodeType => "dialogBranchProviderNode";

        public abstract DialogSpeechNode GetSpeech();

        public DialogSpeechProviderNode(int _in, int _out)
            : base(_in, _out)
        {
        }
    }

    public class DialogBranchJoinNode : DialogSpeechProviderNode
    {
        public DialogBranchJoinNode()
            : base(4, 1)
        {
        }

        public override string nodeType => "dialogBranchJoinNode";

        public override DialogSpeechNode GetSpeech()
        {
            return GetOutNode<DialogSpeechNode>(0);
        }

        protected override bool OnUpdate(float dt)
        {
            PassNode();
            return true;
        }
    }
}
