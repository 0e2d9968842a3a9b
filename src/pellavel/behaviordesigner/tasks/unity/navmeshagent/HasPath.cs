/*
 * Succeeds while the target GameObject's NavMeshAgent has a path, fails otherwise, and warns when
 * there is no agent. The agent lookup is cached and repeated at start only when the resolved
 * GameObject differs from the one seen last.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.navmeshagent
{
    [TaskCategory ("Nightowl/Unity/NavMeshAgent")]
    [TaskDescription ("Checks if the agent has path.")]
    public class HasPath : Conditional
    {
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _GameObject;

        private NavMeshAgent m_navMeshAgent;
        private GameObject m_gameObject;

        public override void OnStart ()
        {
            var go = GetDefaultGameObject (_GameObject.Value);
            // On the first start the cached object is null, so the lookup always runs.
            if (go != m_gameObject)
            {
                m_navMeshAgent = go.GetComponent<NavMeshAgent> ();
                m_gameObject = go;
            }
        }

        public override TaskStatus OnUpdate ()
        {
            if (m_navMeshAgent == null)
            {
                Debug.LogWarning ("NavMeshAgent is null");
                return TaskStatus.Failure;
            }

            return m_navMeshAgent.hasPath ? TaskStatus.Success : TaskStatus.Failure;
        }

        public override void OnReset ()
        {
            _GameObject = null;
        }
    }
}
