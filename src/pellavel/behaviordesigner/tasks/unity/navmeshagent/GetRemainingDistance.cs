/*
 * Writes how far a NavMeshAgent still has to travel into a shared float. With an active path it
 * uses the agent's path-based remaining distance. Without one it falls back to the straight-line
 * distance from the agent to the given destination point. The agent is looked up once at awake on
 * the set GameObject, or the task's own when none is set.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.navmeshagent
{
    [TaskCategory ("Nightowl/Unity/NavMeshAgent")]
    [TaskDescription ("Checks if the agent has path.")]
    public class GetRemainingDistance : Action
    {
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _GameObject;
        [SerializeField]
        private SharedVector3 _DestinationPoint;

        [SerializeField]
        [SharedRequired]
        private SharedFloat _RemainingDistance;

        private NavMeshAgent m_navMeshAgent;

        public override void OnAwake ()
        {
            m_navMeshAgent = GetDefaultGameObject (_GameObject.Value).GetComponent<NavMeshAgent> ();
        }

        public override TaskStatus OnUpdate ()
        {
            // A GameObject without an agent logs a warning and fails on every update.
            if (m_navMeshAgent == null)
            {
                Debug.LogWarning ("NavMeshAgent is null");
                return TaskStatus.Failure;
            }

            if (m_navMeshAgent.hasPath)
                _RemainingDistance.Value = m_navMeshAgent.remainingDistance;
            else
                _RemainingDistance.Value = 
                    Vector3.Distance (_DestinationPoint.Value, m_navMeshAgent.transform.position);

            return TaskStatus.Success;
        }

        public override void OnReset ()
        {
            m_navMeshAgent = null;

            _GameObject = null;
            _DestinationPoint = null;
            _RemainingDistance = null;
        }
    }
}
