/*
 * Sets the enabled flag of components of a chosen kind on the operated object, optionally
 * including its children. A handler registered at awake rebuilds a cache of each component and its
 * public enabled property whenever the operated object changes. OnUpdate then writes the
 * configured value through that cache. Reflection is used because Renderer and Collider expose
 * enabled without deriving from Behaviour like NavMeshAgent does.
 */
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel.behaviordesigner.tasks.unity;
using pellavel.behaviordesigner.unity;

namespace pellavel.behaviordesigner.tasks.unity.behaviour
{
    [TaskCategory ("Nightowl/Unity/Behaviour")]
    public class SetBehaviourEnabled : Action_OperatedObject
    {
        private class Data
        {
            public Component component;
            public PropertyInfo propertyInfo;
        }

        [SerializeField]
        private SharedBehaviourType _BehaviourType;
        [SerializeField]
        private SharedBool _Recursive;
        [SerializeField]
        private SharedBool _Enabled;

        private List<Data> m_data = new List<Data> ();

        public override void OnAwake ()
        {
            // Registered before base.OnAwake runs, so an operated-object update raised during base
            // awake already rebuilds the cache.
            onOperatedObjectUpdated += () =>
            {
                m_data.Clear ();
                var type = Common.GetBehaviourType (_BehaviourType.Value);
                // A None or out-of-range kind maps to null, leaving the cache empty so OnUpdate
                // changes nothing.
                if (type == null) return;

                Component[] cs = null;
                if (_Recursive.Value)
                    cs = operatedObject.GetComponentsInChildren (type);
                else
                {
                    var c = operatedObject.GetComponent (type);
                    if (c)
                        cs = new Component[] { c };
                }

                // Reached when the non-recursive lookup finds no component.
                if (cs == null) return;

                foreach (var c in cs)
                {
                    var p = c.GetType ().GetProperty ("enabled", 
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                    if (p != null)
                        m_data.Add (new Data () { component = c, propertyInfo = p } );
                }
            };

            base.OnAwake ();
        }

        public override TaskStatus OnUpdate ()
        {
            var enabled = _Enabled.Value;
            m_data.ForEach (d => 
            {
                // Skips components destroyed since the cache was built.
                if (d.component)
                    d.propertyInfo.SetValue (d.component, enabled, null);
            });

            return TaskStatus.Success;
        }

        public override void OnReset ()
        {
            _BehaviourType = BehaviourType.None;
            _Enabled = null;

            m_data.Clear ();
        }
    }
}
