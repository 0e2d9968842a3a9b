using System.Collections.Generic;
using UnityEngine;

namespace rpg
{
    using StateHash = System.Int32;

    ///////////////////////////////////////////////////////////////////////////

    public static class AnimatorState
    {
        public static event System.Action<Animator, StateHash> onNewState;

        /// <summary>
        /// Keeps one requested state per Animator. The previous trigger is reset before the new one
        /// is set, so two requested triggers are never left pending together. Null animators are
        /// ignored.
        /// </summary>
        public static void SetState(this Animator animator, StateHash newStateHash)
        {
            if(!animator) return;

            State state;

            if (m_states.TryGetValue(animator, out state))
            {
                animator.ResetTrigger(state.stateHash);
            }
            else
            {
                state = new State();
                m_states[animator] = state;
            }

            state.stateHash = newStateHash;
            state.started = false;
            animator.SetTrigger(newStateHash);

            if(onNewState != null)
                onNewState(animator, newStateHash);
        }

        public static StateHash GetStateHash(this Animator animator)
        {
            // 0 stands for unknown: a null animator, or one that never had a state set.
            if(!animator) return 0;

            State state;

            if (!m_states.TryGetValue(animator, out state))
            {
                return 0;
            }

            // Until Update sees the animator reach the requested state, the requested hash is
            // returned. After that, the live tag hash of layer 0 is returned.
            return state.started ? animator.GetCurrentAnimatorStateInfo(0).tagHash : state.stateHash;
        }

        public static void Update()
        {
            m_delete.Clear();

            // Destroyed animators are gathered here and removed after the loop, because the
            // dictionary can't change while it is enumerated.
            foreach (var kvp in m_states)
            {
                var animator = kvp.Key;

                if (!animator)
                {
                    m_delete.Add(animator);
                    continue;
                }

                var state = kvp.Value;
                if (state.started) continue;

                // The trigger hash is compared with the state's tag hash, so the trigger and the
                // state tag must carry the same name to match.
                if (animator.GetCurrentAnimatorStateInfo(0).tagHash == state.stateHash)
                    state.started = true;
            }

            foreach (var a in m_delete)
            {
                m_states.Remove(a);
            }

            m_delete.Clear();
        }

        public static void Clear()
        {
            m_states.Clear();
        }

        ///////////////////////////////////////////////////////////////////////

        class State
        {
            public StateHash stateHash;
            public bool started;
        }

        static Dictionary<Animator, State> m_states = new Dictionary<Animator, State>();
        static List<Animator> m_delete = new List<Animator>();
    }
}
