/*
 * Static facade that game code calls for input. Init stores an IInputProvider, the CreateAction
 * overloads register named actions in a dictionary, and the binding methods look actions up by
 * name and forward them to the provider. Before Init, or for an unknown name, calls return false,
 * null or a shared do-nothing action instead of throwing. Axis actions refer to button actions by
 * name, so the buttons must be created first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InControl;

namespace pellavel.input
{
    /// <summary>
    /// facade to provide input service which utilize and wrap inControl library
    /// you gotta init it with service and base on awake or start
    /// </summary>
    public static class Input
    {
		#region fields
		/// <summary>
		/// Each action created here, keyed by its name. Names are unique, and
		/// ResetBindingsToDefaults walks every entry.
		/// </summary>
		private static Dictionary<string, IInputAction> m_actions = new Dictionary<string, IInputAction>();
		private static IInputProvider m_provider = null;
		/// <summary>
		/// Set by Init and guards every use of m_provider. It is never cleared here.
		/// </summary>
		private static bool m_initialized = false;
		#endregion fields
		
		#region properties
        public static bool isGamepadPresent
        {
            // Reads false when no provider has been given.
            get { return m_provider != null ? m_provider.isGamepadPresent : false; }
        }

        // binding events, 

        public static Func<IInputAction, string, bool> onBindingFound
        {
            // Setter only, passed straight to the provider. A value assigned before Init is
            // dropped, because there is no provider yet to hold it.
            set
            { 
                if (m_provider != null)
                    m_provider.onBindingFound = value;
            }
        }

        public static Action<IInputAction, int> onBindingSet
        {
            set
            { 
                if (m_provider != null)
                    m_provider.onBindingSet = value;
            }
        }
        #endregion properties

        #region default input
        /// <summary>
        /// Null-object actions handed out when creation is refused or fails. Every query reads as
        /// idle, binding names are empty, and source types are None, so callers need no null
        /// checks.
        /// </summary>
        private class DefaultAction : IInputAction
        {
            public DefaultAction() { }
            public string actionName { get { return "defaultAction"; } }
            public bool changed { get { return false; } }
            public bool pressed { get { return false; } }
            public bool down { get { return false; } }
            public bool up { get { return false; } }
            public bool repeated { get { return false; } }
            public string GetBindingName(int bindingIndex) { return string.Empty; }
            public BindingSourceType GetBindingSourceType(int bindingIndex) { return BindingSourceType.None; }
            public int GetBindingValue(int bindingIndex) { return 0; }
        }

        private class DefaultOneAxisAction : DefaultAction, IOneAxisInputAction
        {
            public DefaultOneAxisAction() { }
            public float value { get { return 0f; } }
        }

        private class DefaultTwoAxisAction : DefaultAction, ITwoAxisInputAction
        {
            public DefaultTwoAxisAction () { }
            public Vector2 axes { get { return Vector2.zero; } }
        }

        /// <summary>
        /// Single shared instances: every refused creation of a kind returns the same object, and
        /// none of them is ever stored in m_actions.
        /// </summary>
        private static readonly IInputAction DEFAULT_ACTION = new DefaultAction();
        private static readonly IOneAxisInputAction DEFAULT_ONEAXISACTION = new DefaultOneAxisAction();
        private static readonly ITwoAxisInputAction DEFAULT_TWOAXISACTION = new DefaultTwoAxisAction();
        #endregion default input

        #region methods
        public static void Init(IInputProvider provider)
        {
            // A second Init destroys the previous provider before switching. The actions already
            // in m_actions stay registered.
            if (m_initialized)
                m_provider.Destroy();
            m_provider = provider;
            m_initialized = true;
        }

        public static void ClearInputState()
        {
            if (m_initialized)
                m_provider.ClearInputState();
        }

        /// <summary>
        /// Returns null, not a default action, for an unknown name; the axis overloads rely on this
        /// to detect missing parts. A null name throws from the dictionary.
        /// </summary>
        public static IInputAction GetAction(string name)
        {
            IInputAction action;
            m_actions.TryGetValue(name, out action);
            return action;
        }

        public static IInputAction CreateAction(string name)
        {
            // A duplicate name gets the default action, not the existing one, and nothing new is
            // registered.
            if (!m_initialized || null != GetAction(name))
                return DEFAULT_ACTION;

            // Passing null for all three sources makes an action with no default bindings, to be
            // bound later through AddDefaultBinding or SetBinding.
            IInputAction action = m_provider.CreateAction(name, null, null, null);
            if (action != null)
                m_actions[name] = action;
            else
                action = DEFAULT_ACTION;
            return action;
        }

        public static IInputAction CreateAction(string actionName, InputControlType[] controlTypes, Mouse[] mouse = null, Key[] keyboard = null)
        {
            if (!m_initialized || null != GetAction(actionName))
                return DEFAULT_ACTION;
            IInputAction action = m_provider.CreateAction(actionName, controlTypes, mouse, keyboard);
            if (action != null)
                m_actions[actionName] = action;
            else
                action = DEFAULT_ACTION;
            return action;
        }

        public static IOneAxisInputAction CreateAction(string name, string negativeAction, string positiveAction)
        {
            if (!m_initialized || null != GetAction(name))
                return DEFAULT_ONEAXISACTION;
            // Both parts must already be registered. For example, after creating "left" and
            // "right", CreateAction("horizontal", "left", "right") builds an axis, while a
            // misspelled part yields the default axis, whose value is always 0.
            IInputAction iNegativeAction = GetAction(negativeAction);
            IInputAction iPositiveAction = GetAction(positiveAction);
            if (iNegativeAction == null || iPositiveAction == null)
                return DEFAULT_ONEAXISACTION;
            IOneAxisInputAction action = m_provider.CreateAction(name, iNegativeAction, iPositiveAction);
            if (action != null)
                m_actions[name] = action;
            else
                action = DEFAULT_ONEAXISACTION;
            return action;
        }

        public static ITwoAxisInputAction CreateAction(string name, 
                string negativeXAction, string positiveXAction, 
                string negativeYAction, string positiveYAction)
        {
            if (!m_initialized || null != GetAction(name))
                return DEFAULT_TWOAXISACTION;
            IInputAction iNegativeXAction = GetAction(negativeXAction);
            IInputAction iPositiveXAction = GetAction(positiveXAction);
            IInputAction iNegativeYAction = GetAction(negativeYAction);
            IInputAction iPositiveYAction = GetAction(positiveYAction);
            // All four parts must exist, or the default two-axis action, whose axes are zero, is
            // returned.
            if (iNegativeXAction == null || iPositiveXAction == null || iNegativeYAction == null || iPositiveYAction == null)
                return DEFAULT_TWOAXISACTION;
            ITwoAxisInputAction action = m_provider.CreateAction(name, iNegativeXAction, iPositiveXAction, iNegativeYAction, iPositiveYAction);
            if (action != null)
                m_actions[name] = action;
            else
                action = DEFAULT_TWOAXISACTION;
            return action;
        }
        #endregion initialize methods

        #region settings, chaging control setup methods
        /// <summary>
        /// Every binding method below follows one pattern: it returns false if Init has not run or
        /// the name is unknown, and otherwise returns the provider's answer.
        /// </summary>
        public static bool AddDefaultEmptyBinding(string actionName)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.AddDefaultEmptyBinding(action);
        }

        public static bool AddDefaultBinding(string actionName, Key key)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.AddDefaultBinding(action, key);
        }

        public static bool AddDefaultBinding(string actionName, Mouse mouse)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.AddDefaultBinding(action, mouse);
        }

        public static bool AddDefaultBinding(string actionName, InputControlType controlType)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.AddDefaultBinding(action, controlType);
        }

        // fully replace at index, and add extra one if not exist
        public static bool SetBinding(string actionName, int bindingIndex, InControl.Key key)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.SetBinding(action, bindingIndex, key);
        }

        public static bool SetBinding(string actionName, int bindingIndex, InControl.Mouse mouse)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.SetBinding(action, bindingIndex, mouse);
        }

        public static bool SetBinding(string actionName, int bindingIndex, InControl.InputControlType controlType)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.SetBinding(action, bindingIndex, controlType);
        }

        // listen for next incoming binding from user to replace at index, or add extra if index is not exist
        public static bool ListenForBindingReplace(string actionName, int bindingIndex)
        {
            if (!m_initialized)
                return false;
            IInputAction action = GetAction(actionName);
            if (action == null)
                return false;
            return m_provider.ListenForBindingReplace(action, bindingIndex);
        }

        /// <summary>
        /// Reports whether the provider is waiting for the user to press a new binding.
        /// </summary>
        public static bool IsListeningForBindings()
        {
            if (!m_initialized)
                return false;
            return m_provider.IsListeningForBindings();
        }

        public static void StopListeningForBinding()
        {
            if (!m_initialized)
                return;
            m_provider.StopListeningForBinding();
        }

        /// <summary>
        /// Restores the defaults of every registered action through the provider, one action at a
        /// time.
        /// </summary>
        public static void ResetBindingsToDefaults()
        {
            if (!m_initialized) 
                return;
            foreach (var action in m_actions)
            {
                m_provider.SetBindingsToDefaults(action.Value);
            }
        }
        #endregion settings methods

        #region misc
        /// <summary>
        /// Returns null before Init. With the InControl provider, a default or foreign action
        /// becomes a null action on the module.
        /// </summary>
        public static UnityEngine.GameObject CreateInputModule(IInputAction submit, IInputAction cancel, ITwoAxisInputAction move)
        {
            if (!m_initialized)
                return null;
            return m_provider.CreateInputModule(submit, cancel, move);
        }
        #endregion misc methods
    }
}
