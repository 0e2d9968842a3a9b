/*
 * Succeeds once an object on one of the listed layers enters the trigger, and keeps succeeding
 * until the task ends. When a list variable is bound it also tracks the objects inside the
 * trigger, adding on enter and removing on exit. Layer names become layer indices once at awake,
 * and an empty list accepts every layer.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.physics
{
    [TaskDescription ("Returns success when an object enters the trigger.")]
    [TaskCategory ("Nightowl/Unity/Physics")]
    public class OnEnterTrigger : Conditional
    {
        [SerializeField]
        private SharedStringList _Layers;
        [SharedRequired]
        [Tooltip("Current triggers list.")]
        [SerializeField]
        private SharedGameObjectList _AllTriggers;

        private List<int> m_layers = new List<int> ();
        private bool m_enteredTrigger = false;

        public override void OnAwake ()
        {
            if (_Layers.Value != null)
            {
                foreach (string lName in _Layers.Value)
                {
                    // NameToLayer returns -1 for an unknown name, and no object is on layer -1, so
                    // such a name matches nothing.
                    m_layers.Add (LayerMask.NameToLayer (lName));
                }
            }
        }

        public override TaskStatus OnUpdate ()
        {
            if (m_enteredTrigger)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }

        public override void OnEnd ()
        {
            m_enteredTrigger = false;
        }

        public override void OnTriggerEnter (Collider other)
        {
            if (m_layers.Count == 0 || m_layers.Contains (other.gameObject.layer))
            {
                if (!_AllTriggers.IsNone)
                    _AllTriggers.Value.Add (other.gameObject);

                m_enteredTrigger = true;
            }
        }

        public override void OnTriggerExit (Collider c)
        {
            if (_AllTriggers.IsNone) return;

            var go = c.gameObject;
            // Exits are not layer-filtered; an object never added is simply not found. One
            // occurrence is removed per exit, matching one addition per accepted enter, and the
            // entered flag stays set.
            var index = _AllTriggers.Value.IndexOf (go);
            if (index != -1)
                _AllTriggers.Value.RemoveAt (index);
        }

        public override void OnReset ()
        {
            m_layers.Clear ();
            _AllTriggers = null;
        }
    }
}
