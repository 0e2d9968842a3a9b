/*
 * Decorator that runs its child once per element of a GameObject list, writing the current element
 * into a shared variable before each run. The count is captured at start, so with three elements
 * the child runs for indices 0, 1 and 2, then CanExecute returns false.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
    [TaskCategory ("Nightowl/Unity/Helpers")]
    public class ForEach_GameObject : Decorator
    {
        [SharedRequired]
        [SerializeField]
        private SharedGameObjectList _GameObjects;
        [SharedRequired]
        [SerializeField]
        private SharedGameObject _CurrentGameObject;

        private int m_currentIndex = 0;
        private int m_count = 0;

        public override void OnStart ()
        {
            m_count = _GameObjects.Value.Count;
        }

        public override bool CanExecute ()
        {
            if (m_currentIndex >= m_count)
                return false;

            _CurrentGameObject.Value = _GameObjects.Value[m_currentIndex];
            return true;
        }

        public override void OnChildExecuted (TaskStatus childStatus)
        {
            // Advances whatever status the child returned, so a failing child does not stop the
            // loop.
            m_currentIndex++;
        }

        public override void OnEnd ()
        {
            // Resets so the next run starts from the first element.
            m_currentIndex = 0;
        }

        public override void OnReset ()
        {
            _GameObjects = null;
            _CurrentGameObject = null;
        }
    }
}
