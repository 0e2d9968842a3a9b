/*
 * Holds a named string state, seeded from the "initialState" init param, plus a flag that is true
 * until the state first changes. SetState can be called by subclasses or triggered by set-state
 * events addressed to this object's loid. It ignores a repeat of the current state, runs the
 * OnSetState hook, stores the state, clears the initial flag and announces the new state.
 * IsValidState is an overridable check; by default it accepts any non-empty string.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.location
{
    public class Interactable_StateMachine: Interactable
    {
        /// <summary>
        /// Serialized backing fields for state and inInitialState.
        /// </summary>
        [DataMember] private string sms;
        [DataMember] private bool smis;

        public override BehaviorType type { get { return BehaviorType.iStateMachine; } }
        /// <summary>
        /// Saved while the flag still marks the initial state.
        /// </summary>
        public override bool needSave { get { return base.needSave || inInitialState; } }
        /// <summary>
        /// Reports a change once the state has left its initial value.
        /// </summary>
        public override bool changed { get { return base.changed || !inInitialState; } }
        public string state { get { return sms; } set { sms = value; } }
        public bool inInitialState { get { return smis; } set { smis = value; } }

        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);
            if (param != null)
            {
                // Without params, the state and flag keep their deserialized values.
                param.Get("initialState", out sms);
                inInitialState = true;
            }
            GameEvents.SubscribeForReceiver<Interactable_StateMachine>(me.loid, this, (me, e) => {
                switch (e.eventType)
                {
                    case QHEventType.M2M_SMSetState:
                        me.SetState(e.asString);
                        break;
                }
            });
        }

        protected override void OnDeinit()
        {
            GameEvents.UnsubscribeReceiver(me.loid, this);
            base.OnDeinit();
        }

        protected void SetState(string newState)
        {
            // Setting the current state again sends no event and leaves the flag unchanged.
            if (newState == state) return;
            // The hook runs before the store, so it can still read the old state.
            OnSetState(newState);
            state = newState;
            inInitialState = false;
            QHEvents.SendM2A_SMStateSet(me.loid, newState);
        }

        protected virtual bool IsValidState(string state)
        {
            return !string.IsNullOrEmpty(state);
        }

        protected virtual void OnSetState(string newState) { }
    }
}
