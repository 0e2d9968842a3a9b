/*
 * Reports which NavMesh area the operated object stands on by sampling the NavMesh at its position
 * and storing the hit's area mask in a shared int. The object's transform is cached by a handler
 * registered at awake and refreshed whenever the operated object changes.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.navmesh
{
    [TaskCategory ("Nightowl/Unity/NavMesh")]
    public class GetAreasAtPoint : Action_OperatedObject
    {
        [SerializeField]
        private SharedInt _StoreAreaMask;

        private Transform m_transform;

        public override void OnAwake ()
        {
            onOperatedObjectUpdated += () => 
            {
                m_transform = operatedObject.transform;
            };

            base.OnAwake ();
        }

        public override TaskStatus OnUpdate ()
        {
            if (m_transform == null)
                return TaskStatus.Failure;

            NavMeshHit navMeshHit;
            // Only a NavMesh point within 0.1 units counts; anything farther fails the task.
            if (!NavMesh.SamplePosition (m_transform.position, out navMeshHit, 0.1f, NavMesh.AllAreas))
                return TaskStatus.Failure;

            _StoreAreaMask.Value = navMeshHit.mask;
            return TaskStatus.Success;
        }

        public override void OnReset ()
        {
            _StoreAreaMask = 0;

            m_transform = null;

            base.OnReset ();
        }
    }
}
