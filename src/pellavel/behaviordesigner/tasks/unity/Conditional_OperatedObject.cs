/*
 * Resolves the GameObject a conditional task acts on and raises onOperatedObjectUpdated whenever
 * that target changes, so subclasses can rebuild cached lookups in a handler. A non-shared
 * variable is resolved once at awake, falling back to the task's own GameObject when null. A
 * shared variable is re-read at every task start, since other tasks may have written it.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity
{
    [TaskCategory ("Nightowl")]
    public class Conditional_OperatedObject : Conditional
    {
        [Tooltip ("The GameObject that the task operates on. If it is not a shared variable and equals null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _GameObject;

        protected GameObject operatedObject { get; private set; }
        protected event System.Action onOperatedObjectUpdated;

        /// <summary>
        /// Captured at awake so OnStart knows whether the target must be re-read on each run.
        /// </summary>
        private bool m_shared;

        public override void OnAwake ()
        {
            m_shared = _GameObject.IsShared;
            if (!m_shared)
                UpdateOperatedObject (_GameObject.Value);
        }

        public override void OnStart ()
        {
            if (m_shared && operatedObject != _GameObject.Value)
            {
                operatedObject = _GameObject.Value;
                if (onOperatedObjectUpdated != null)
                    onOperatedObjectUpdated ();
            }
        }

        /// <summary>
        /// Returns true only when the target changed; an equal target leaves state alone and fires
        /// no event.
        /// </summary>
        protected bool UpdateOperatedObject (GameObject newGameObject)
        {
            newGameObject = GetDefaultGameObject (newGameObject);


            if (operatedObject == newGameObject)
                return false;

            operatedObject = newGameObject;

            if (onOperatedObjectUpdated != null)
                onOperatedObjectUpdated ();

            return true;
        }

        public override void OnReset ()
        {
            _GameObject = null;
        }
    }
}
