/*
 * Differs from its base only by type name, which the processor also treats as a dialog start.
 */
namespace rpg.questsystem
{
    public class DialogOneSpeechLoopedNode : DialogOneSpeechNode
    {
        public DialogOneSpeechLoopedNode()
            : base()
        {
        }

        public override string nodeType => "dialogOneSpeechLoopedNode";
    }
}
