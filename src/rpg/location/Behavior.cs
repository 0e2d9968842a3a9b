/*
 * Base type for behaviors attached to a LocationObject. Init stores the owner, reads the optional
 * "drop" and "hidden" params into serialized fields, then calls the OnInit hook; Deinit calls
 * OnDeinit before clearing the owner. The as* properties are casts that give null when the
 * behavior is not that subclass.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace rpg.location {
    [DataContract]
    public abstract class Behavior {
        [DataMember] private string d;
        [DataMember] private bool h;

        protected Behavior() { }

        /// <summary>
        /// Returns the LocationObject that contains this behavior.
        /// </summary>
        public LocationObject me { get; private set; }

        public virtual BehaviorType type { get { return BehaviorType.None; } }

        /// <summary>
        /// True if a subclass reports changes, a drop is set, or the behavior is hidden; a hidden
        /// behavior with no drop still needs saving.
        /// </summary>
        public virtual bool needSave { get { return changed || !string.IsNullOrEmpty(drop) || hidden; } }

        public virtual bool changed { get { return false; } }

        public string drop { get { return d; } set { d = value; } }

        public bool hidden { get { return h; } set { h = value; } }

        public Interactable_Exit asExit { get { return this as Interactable_Exit; } }

        public Enemy asEnemy { get { return this as Enemy; } }

        public Drop asDrop { get { return this as Drop; } }

        public IInteractable asInteractable { get { return this as Interactable; } }

        public Interactable_Transportable asTransportable { get { return this as Interactable_Transportable; } }

        public Interactable_Movable asMovable { get { return this as Interactable_Movable; } }

        public Interactable_Bomb asBomb { get { return this as Interactable_Bomb; } }

        public void Init(LocationObject me, LocationObjectParams param) {
            this.me = me;
            // With null params, drop and hidden keep their current values, and OnInit still runs
            // and receives null.
            if (param != null) {
                param.Get("drop", out d);
                param.Get("hidden", out h);
            }
            OnInit(param);
        }

        public void Deinit() {
            // OnDeinit runs before me is cleared, so overrides can still reach the owner.
            OnDeinit();
            me = null;
        }

        protected virtual void OnInit(LocationObjectParams p) { }

        protected virtual void OnDeinit() { }

        /// <summary>
        /// Lets a behavior reference be tested as a condition; it is false only for null.
        /// </summary>
        public static implicit operator bool(Behavior r) { return r != null; }
    }
}
