/*
 * Writes the distance between two GameObjects into a shared float, optionally ignoring height.
 * Both transforms are resolved at start, falling back to the task's own GameObject when unset,
 * while positions are read fresh on every update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
    [TaskCategory ("Nightowl/Unity/Helpers")]
    [TaskDescription ("Returns the distance between two game objects.")]
    public class GetDistance : Action
    {
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _Object1;
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _Object2;
        [SerializeField]
        private SharedBool _Horizontal;

        [SharedRequired]
        [SerializeField]
        private SharedFloat _Result;

        private Transform m_t1;
        private Transform m_t2;

        public override void OnStart ()
        {
            m_t1 = GetDefaultGameObject (_Object1.Value).transform;
            m_t2 = GetDefaultGameObject (_Object2.Value).transform;
        }

        public override TaskStatus OnUpdate ()
        {
            // An unbound result variable fails the task.
            if (_Result.IsNone)
                return TaskStatus.Failure;

            // For (0,5,0) and (3,0,4) the full distance is about 7.07; with height dropped the
            // vector becomes (-3,0,-4) and the result is 5.
            var v = m_t1.position - m_t2.transform.position;
            if (_Horizontal.Value) v.y = 0f;
            _Result.Value = v.magnitude;

            return TaskStatus.Success;
        }

        public override void OnReset ()
        {
            _Object1 = null;
            _Object2 = null;
            _Horizontal = null;
            _Result = null;

            m_t1 = null;
            m_t2 = null;
        }
    }
}
