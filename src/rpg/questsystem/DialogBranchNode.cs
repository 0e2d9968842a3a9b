/*
 * Dialog choice node that shows its own speech, then offers the answers wired to its seven outputs
 * that are not yet passed, with output 3 reserved as the exit. Each answer is resolved through
 * speech providers, and the exit is offered once any answer, or with exitAfterAll every answer,
 * has been passed.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.questsystem
{
    public class DialogBranchNode : DialogSpeechNode
    {
        public const int SPEECH_COUNT = 7;
        public const int SPEECH_MAX = 3;
        public const int SPEECH_EXIT = 3;

        public DialogBranchNode()
            : base(1, SPEECH_COUNT)
        {
        }

        public override string nodeType => "dialogBranchNode";

        [DataMember] public bool exitAfterAll { get; set; }

        protected override bool OnEnter()
        {
            SendSpeech();

            List<int> passNodes = new List<int>();

            bool nonExitSpeechPassed = false;
            bool nonExitSpeechAllPassed = true;

            for (int i = 0; i < SPEECH_COUNT; ++i)
            {
                if (i == SPEECH_EXIT)
                    continue;

                DialogSpeechNode speech = GetSpeech(i);
                if (speech == null)
                    continue;

                bool passed = speech.passed;

                nonExitSpeechPassed |= passed;
                nonExitSpeechAllPassed &= passed;

                if (!passed)
                {
                    speech.hero = true;

                    passNodes.Add(i);
                }
            }

            // E.g. answers on 0, 1 and 2 with only 0 passed: without exitAfterAll the outputs
            // taken are 1, 2 and 3; with it only 1 and 2. With no answers wired the exit shows
            // only under exitAfterAll.
            if ((nonExitSpeechPassed && !exitAfterAll) || (nonExitSpeechAllPassed && exitAfterAll))
            {
                DialogSpeechNode exit = GetSpeech(SPEECH_EXIT);
                if (exit != null)
                {
                    exit.hero = true;

                    passNodes.Add(SPEECH_EXIT);
                }
            }

            PassNode(passNodes.ToArray());

            return true;
        }

        private DialogSpeechNode GetSpeech(int nodeIndex)
        {
            DialogSpeechProviderNode providerNode = GetOutNode<DialogSpeechProviderNode>(nodeIndex);
            if (providerNode == null)
                return null;

            return providerNode.GetSpeech();
        }
    }
}
