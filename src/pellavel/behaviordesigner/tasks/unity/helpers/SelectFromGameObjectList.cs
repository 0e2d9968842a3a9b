/*
 * Picks one GameObject from a shared list by mode and writes both the element and its index to
 * shared variables. Modes 0 and 1 step forward or backward from the current index with
 * wrap-around, mode 2 picks a random different index, and mode 3 takes the current index as is. A
 * missing or empty list, or any other mode, fails the task.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel.math;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
    [TaskCategory("Nightowl/Unity/Helpers")]
    [TaskDescription("Mode: 0 - next; 1 - previous; 2 - random; 3 - by index")]
    public class SelectFromGameObjectList : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        private SharedInt _Mode;

        [SerializeField]
        private SharedGameObjectList _GameObjects;
        [SerializeField]
        private SharedInt _CurrentIndex;

        [SharedRequired]
        [SerializeField]
        private SharedGameObject _SelectedGameObject;
        [SharedRequired]
        [SerializeField]
        private SharedInt _SelectedIndex;

        #region implemented abstract members of Task
        public override TaskStatus OnUpdate ()
        {
            var list = _GameObjects.Value;
            if (list == null || list.Count == 0)
                return TaskStatus.Failure;

            var count = list.Count;
            int index = _CurrentIndex.Value;

            switch (_Mode.Value)
            {
            case 0:
                {
                    // next
                    index++;
                    // With three elements, index 2 wraps to 0; a current index of -1 becomes 0.
                    if (index >= count) index = 0;
                }
                break;
            case 1:
                {
                    // previous
                    index--;
                    // With three elements, index 0 wraps to 2.
                    if (index < 0) index = count - 1;
                }
                break;
            case 2:
                {
                    // With a single element there is no other index to choose, so the current
                    // index is kept.
                    if (count > 1)
                    {
                        var tempIndex = index;
                        int rnd;
                        // Draws repeat until one differs from the starting index, so the same
                        // element is never picked twice in a row.
                        do { rnd = pellavel.math.Random.Default.Next (count); index = rnd; }
                        while (rnd == tempIndex);
                    }
                }
                break;
            case 3: break;
            default: return TaskStatus.Failure;
            }

            _SelectedGameObject.Value = list[index];
            _SelectedIndex.Value = index;

            return TaskStatus.Success;
        }
        #endregion

        public override void OnReset ()
        {
            _Mode = null;
            _GameObjects = null;
            _CurrentIndex = null;
            _SelectedGameObject = null;
            _SelectedIndex = null;
        }
    }
}
