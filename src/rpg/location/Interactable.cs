/*
 * Base behaviour for objects an actor can interact with. IInteractable.Interact records the actor,
 * resets the timers and calls StartInteraction. StartInteraction finishes at once when duration is
 * zero or less; otherwise each Update adds elapsed time, recomputes progress, runs the OnUpdate
 * hook and completes once the time reaches duration. CompleteInteraction sends the drop and
 * interacted events, sets interacted and clears the session. StopInteraction clears the session
 * without completing it.
 */
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;
using pellavel.math;

namespace rpg.location
{
    public class Interactable : Behavior, IInteractable, IUpdatable
    {
        /// <summary>
        /// Serialized, and it feeds changed, so once set the object keeps reporting a change.
        /// </summary>
        [DataMember] public virtual bool interacted { get; protected set; }
        public override BehaviorType type { get { return BehaviorType.Interactable; } }
        public override bool changed { get { return base.changed || interacted; } }
        public virtual bool availableForInteraction { get { return true; } }
        public bool onInteraction { get; private set; }
        public virtual float interactionProgress { get; private set; }
        public rpg.gameitem.Interactable interactable { get; private set; }
        protected float interactionTime { get; set; }

        bool IUpdatable.needUpdate { get { return needUpdate; } }
        /// <summary>
        /// True only for a positive duration, so instant interactions are not put in the per-frame
        /// update list.
        /// </summary>
        protected virtual bool needUpdate { get { return duration > 0f; } }
        protected virtual float duration { get { return interactable.duration; } }
        protected string actorID { get; private set; }
        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            // duration reads this item, so OnInit must run before any interaction starts.
            interactable = me.gameItem.asInteractable;
        }

        protected virtual void StartInteraction()
        {
            // A zero or negative duration completes here; a positive one is finished by Update.
            if (duration <= 0f) CompleteInteraction();
        }
        protected virtual void CompleteInteraction()
        {
            if(!string.IsNullOrEmpty(drop)) QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() { dropID = drop, position = me.transform.position });
            QHEvents.SendM2A_Interacted(me.loid, actorID);
            // ClearInteraction nulls actorID, so both events above must be sent before it runs.
            interacted = true;
            ClearInteraction();
        }

        void IInteractable.Interact(string actorLOID)
        {
            // A second Interact during a running session is ignored, and the first actor keeps it.
            if (onInteraction) return;
            onInteraction = true;
            interactionTime = 0f;
            interactionProgress = 0f;
            actorID = actorLOID;
            StartInteraction();
        }

        void IInteractable.StopInteraction()
        {
            if (!onInteraction) return;
            ClearInteraction();
        }

        public virtual void Update(float dt)
        {
            if (!onInteraction) return;

            interactionTime += dt;
            // Example: duration 2 and interactionTime 0.5 give progress 0.25; overshoot past
            // duration is clamped to 1.
            interactionProgress = (interactionTime / duration).Clamp01();

            OnUpdate(dt);

            // Completion happens on the first tick where the accumulated time reaches duration.
            if (interactionTime < duration) return;
            CompleteInteraction();
        }

        private void ClearInteraction()
        {
            onInteraction = false;
            interactionTime = 0f;
            interactionProgress = 0f;
            actorID = null;
        }

        protected virtual void OnUpdate(float dt) { }
    }
}
