/*
 * Speech node used as an answer; it differs from its base only by type name.
 */
namespace rpg.questsystem
{
    public class DialogBranchSpeechNode : DialogSpeechNode
    {
        public DialogBranchSpeechNode()
            : base()
        {
        }

        public override string nodeType => "dialogBranchSpeechNode";
    }
}
