/*
 * Implements IInputProvider on top of InControl. Each PlayerAction it creates is wrapped in the
 * private Action class or an axis subclass. The wrapper is stored in the PlayerAction's UserData
 * so that InControl callbacks can map back to it. Methods taking an IInputAction unwrap it by
 * casting, so wrappers made elsewhere are rejected. Init must run first: it creates the
 * InControlManager, tracks gamepad attachment through device events, and builds the one shared
 * action set and its listen options; Destroy undoes the set and the subscriptions.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using UnityEngine;
using InControl;

namespace pellavel.input
{
    /// <summary>
    /// an input provider that utilize InControl
    /// </summary>
    public class Input_InControlProvider : IInputProvider
    {
        #region types

        #region implementation of abstract stuff
        private class Action : IInputAction
        {
            #region constructor
            /// <summary>
            /// Each cast yields null when the control is not of that type, so only the fields
            /// matching the control's actual type are filled.
            /// </summary>
            public Action(IInputControl control)
            {
                inputControl    = control;
                playerAction    = control as PlayerAction;
                oneAxis         = control as PlayerOneAxisAction;
                twoAxis         = control as PlayerTwoAxisAction;
            }
            #endregion constructor

            #region properties
            public IInputControl inputControl { get; private set; }
            public PlayerAction playerAction { get; private set; }
            public PlayerOneAxisAction oneAxis { get; private set; }
            public PlayerTwoAxisAction twoAxis { get; private set; }

            public string actionName { get { return playerAction.Name; } }
            public bool changed { get { return inputControl.HasChanged; } }
            public bool pressed { get { return inputControl.IsPressed; } }
            public bool down { get { return inputControl.WasPressed; } }
            public bool up { get { return inputControl.WasReleased; } }
            /// <summary>
            /// repeated is false unless the control is a one-axis action.
            /// </summary>
            public bool repeated { get { return oneAxis != null ? oneAxis.WasRepeated : false; } }
            #endregion

            #region methods
            public string GetBindingName(int bindingIndex)
            {
                BindingSource bindingSource = GetBinding(bindingIndex);
                return bindingSource != null ? bindingSource.Name : string.Empty;
            }

            public BindingSourceType GetBindingSourceType(int bindingIndex)
            {
                BindingSource bindingSource = GetBinding(bindingIndex);
                return bindingSource != null ? bindingSource.BindingSourceType : BindingSourceType.None;
            }

            public int GetBindingValue(int bindingIndex)
            {
                BindingSource bindingSource = GetBinding(bindingIndex);
                if (bindingSource == null)
                    return 0;
                // Returns the bound control as an int, chosen by source kind. It returns the
                // gamepad control type, the first included key of a key binding, or the mouse
                // control. An empty slot or any other source gives 0.
                DeviceBindingSource deviceBindingSource = bindingSource as DeviceBindingSource;
                if (deviceBindingSource != null)
                    return (int)(deviceBindingSource.Control);
                KeyBindingSource keyBindingSource = bindingSource as KeyBindingSource;
                if (keyBindingSource != null)
                    return (int)keyBindingSource.Control.GetInclude(0);
                MouseBindingSource mouseBindingSource = bindingSource as MouseBindingSource;
                if (mouseBindingSource != null)
                    return (int)(mouseBindingSource.Control);
                return 0;
            }

            public BindingSource GetBinding(int bindingIndex)
            {
                // Indexes UnfilteredBindings. Negative or past-the-end indices, and wrappers
                // without a PlayerAction, give null.
                if (bindingIndex < 0 || playerAction == null)
                    return null;
                ReadOnlyCollection<BindingSource> bindings = playerAction.UnfilteredBindings;
                if (bindingIndex >= bindings.Count)
                    return null;
                return bindings[bindingIndex];
            }
            #endregion methods
        }

        private class OneAxisAction : Action, IOneAxisInputAction
        {
            #region constructor
            public OneAxisAction(OneAxisInputControl control) : base(control)
            {
                oneAxesInputControl = control;
            }
            #endregion constructor

            #region properties
            private OneAxisInputControl oneAxesInputControl { get; set; }
            public float value { get { return oneAxesInputControl.Value; } }
            #endregion properties
        }

        private class TwoAxisAction : Action, ITwoAxisInputAction
        {
            #region constructor
            public TwoAxisAction(TwoAxisInputControl control) : base(control)
            {
                twoAxesInputControl = control;
            }
            #endregion constructor

            #region properties
            private TwoAxisInputControl twoAxesInputControl { get; set; }
            public Vector2 axes { get { return new Vector2(twoAxesInputControl.X, twoAxesInputControl.Y); } }
            #endregion properties
        }
        #endregion implementation of abstract stuff

        #region storage
        /// <summary>
        /// Republishes the base set's create methods under the same names, so the provider can add
        /// actions to its one shared set from outside.
        /// </summary>
        private class PlayerActions : PlayerActionSet
        {
            #region constructor
            public PlayerActions() { }
            #endregion constructor

            #region methods
            public new PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
            {
                return base.CreateTwoAxisPlayerAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            }

            public new PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
            {
                return base.CreateOneAxisPlayerAction(negativeAction, positiveAction);
            }

            public new PlayerAction CreatePlayerAction(string name)
            {
                return base.CreatePlayerAction(name);
            }
            #endregion methods
        }

        /// <summary>
        /// Placeholder binding that never reports input. AddDefaultEmptyBinding adds it so an
        /// action has a slot the user can later fill by listening. Equality is by reference, so two
        /// empty bindings never count as the same binding.
        /// </summary>
        public class EmptyBinding : BindingSource
        {
            #region constructor
            public EmptyBinding() { }
            #endregion constructor
            
            #region properties
            public override string Name { get { return "EmptyBinding"; } }
	        public override string DeviceName { get {return "Custom Input"; } }
	        public override InputDeviceClass DeviceClass { get {return InputDeviceClass.Unknown; } }
	        public override InputDeviceStyle DeviceStyle { get {return InputDeviceStyle.Unknown; } }
            public override BindingSourceType BindingSourceType { get { return BindingSourceType.None; } }
            #endregion properties

            #region methods
            public override float GetValue(InputDevice inputDevice) { return 0f; }
            public override bool GetState(InputDevice inputDevice) { return false; }
            internal override void Load(BinaryReader reader, ushort dataFormatVersion) { }
            internal override void Save(BinaryWriter writer) { }

	        public override bool Equals(BindingSource other) 
            {
		        if (other == null)
                    return false;
                return ReferenceEquals(this, other);
	        }
            #endregion methods
        }
        #endregion storage
        #endregion types

        #region fields
        private PlayerActions m_playerActions = null;
        /// <summary>
        /// Recomputed by UpdateGamepads on every device event.
        /// </summary>
        private bool m_gamepadPresent = false;
        #endregion fields

        #region properties
        /// <summary>
        /// Write-only from outside; read only inside the listen callbacks registered in Init.
        /// </summary>
        public Func<IInputAction, string, bool> onBindingFound { private get; set; }
        public Action<IInputAction, int> onBindingSet { private get; set; }

        public bool isGamepadPresent
        {
            get { return m_gamepadPresent; }
        }
        #endregion properties

        #region methods
        #region IInputProvider
        public void Init(string inControlManagerPath)
        { 
            // need this to init
            pellavel.unity.ResourceHelper.Create<InControlManager>(inControlManagerPath);

            // watch device
            InputManager.OnActiveDeviceChanged += OnDevice;
            InputManager.OnDeviceAttached += OnDevice;
            InputManager.OnDeviceDetached += OnDevice;
            // Sets the flag once at start, since the device events fire only on later changes.
            UpdateGamepads();

            // create player actions
            m_playerActions = new PlayerActions();
            // Listening accepts unknown controllers and mouse buttons, keeps at most 3 bindings
            // per action, and allows the same input on more than one action of the set.
            m_playerActions.ListenOptions.IncludeUnknownControllers = true;
            m_playerActions.ListenOptions.IncludeMouseButtons = true;
            m_playerActions.ListenOptions.MaxAllowedBindings = 3;
            m_playerActions.ListenOptions.AllowDuplicateBindingsPerSet = true;
            MouseBindingSource.ScaleZ = 3f;
            m_playerActions.ListenOptions.OnBindingFound = (PlayerAction action, BindingSource binding) =>
            { 
                // With no callback set, or for an action this provider did not wrap, each found
                // binding is accepted. Otherwise the callback receives the wrapper and the
                // binding's name and decides.
                if (onBindingFound == null)
                    return true;
                Action pAction = action.UserData as Action;
                if (pAction == null)
                    return true;
                return onBindingFound(pAction, binding.Name);
            };
            m_playerActions.ListenOptions.OnBindingAdded += (action, binding) =>
                {
                    // Listening stops after the first added binding, so one press fills one slot.
                    // The callback then gets that binding's position in Bindings, which IndexOf
                    // gives as -1 if the binding is absent.
                    action.StopListeningForBinding();
                    if (onBindingSet != null)
                    {
                        Action pAction = action.UserData as Action;
                        if (pAction == null)
                            return;
                        int index = action.Bindings.IndexOf(binding);
                        onBindingSet(pAction, index);
                    }
                };
            m_playerActions.ListenOptions.OnBindingRejected += (action, binding, reason) =>
            {
            };
        }

        public void Destroy()
        {
            // The null check makes Destroy before Init, or a second Destroy, do nothing.
            if (m_playerActions != null)
            {
                m_playerActions.Destroy();
                m_playerActions = null;
                // remove watch devices
                InputManager.OnActiveDeviceChanged -= OnDevice;
                InputManager.OnDeviceAttached -= OnDevice;
                InputManager.OnDeviceDetached -= OnDevice;
            }
        }

        public void ClearInputState()
        {
            // Requires Init: m_playerActions is null before it and after Destroy.
            m_playerActions.ClearInputState();
        }

        public IInputAction CreateAction(string name, 
                InputControlType[] controlTypes, Mouse[] mouse,Key[] keyboard)
        {
            // The name given here becomes the PlayerAction's name, which actionName reads back.
            // Defaults from each non-null array are added in this order: gamepad, then mouse, then
            // keyboard.
            PlayerAction action = m_playerActions.CreatePlayerAction(name);
            if (controlTypes != null)
                foreach (var type in controlTypes)
                    action.AddDefaultBinding(type);
            if (mouse != null)
                foreach (var key in mouse)
                    action.AddDefaultBinding(key);
            if (keyboard != null)
                foreach (var key in keyboard)
                    action.AddDefaultBinding(key);
            Action wrapper = new Action(action);
            // UserData links the InControl action back to the wrapper that Input hands out, for
            // the listen callbacks in Init.
            action.UserData = wrapper;
            return wrapper;
        }

        public IOneAxisInputAction CreateAction(string name, 
                IInputAction negativeAction, IInputAction positiveAction)
        {
            // The name is not passed on for axis actions. Each part is unwrapped, and a part not
            // made by this provider becomes null.
            PlayerOneAxisAction action = m_playerActions.CreateOneAxisPlayerAction(GetPlayerAction(negativeAction), GetPlayerAction(positiveAction));
            OneAxisAction wrapper = new OneAxisAction(action);
            action.UserData = wrapper;
            return wrapper;
        }

        public ITwoAxisInputAction CreateAction(string name, 
                IInputAction negativeXAction, IInputAction positiveXAction, 
                IInputAction negativeYAction, IInputAction positiveYAction)
        {
            PlayerTwoAxisAction action = m_playerActions.CreateTwoAxisPlayerAction(
                    GetPlayerAction(negativeXAction), GetPlayerAction(positiveXAction),
                    GetPlayerAction(negativeYAction), GetPlayerAction(positiveYAction));
            TwoAxisAction wrapper = new TwoAxisAction(action);
            action.UserData = wrapper;
            return wrapper;
        }

        bool IInputProvider.AddDefaultEmptyBinding(IInputAction action)
        {
            PlayerAction pAction = GetPlayerAction(action);
            if (pAction == null)
                return false;
            // Adds an empty slot that ListenForBindingReplace or SetBinding can fill later.
            pAction.AddDefaultBinding(new EmptyBinding());
            return true;
        }

        bool IInputProvider.AddDefaultBinding(IInputAction action, Key key)
        {
            PlayerAction pAction = GetPlayerAction(action);
            if (pAction == null)
                return false;
            pAction.AddDefaultBinding(key);
            return true; 
        }

        bool IInputProvider.AddDefaultBinding(IInputAction action, Mouse mouse)
        {
            PlayerAction pAction = GetPlayerAction(action);
            if (pAction == null)
                return false;
            pAction.AddDefaultBinding(mouse);
            return true;
        }

        bool IInputProvider.AddDefaultBinding(IInputAction action, InputControlType controlType)
        {
            PlayerAction pAction = GetPlayerAction(action);
            if (pAction == null)
                return false;
            pAction.AddDefaultBinding(controlType);
            return true;
        }

        bool IInputProvider.SetBinding(IInputAction action, int bindingIndex, Key key)
        {
            return SetBinding(action, bindingIndex, new KeyBindingSource(key));
        }

        bool IInputProvider.SetBinding(IInputAction action, int bindingIndex, Mouse mouse)
        {
            return SetBinding(action, bindingIndex, new MouseBindingSource(mouse));
        }

        bool IInputProvider.SetBinding(IInputAction action, int bindingIndex, InputControlType controlType)
        {
            return SetBinding(action, bindingIndex, new DeviceBindingSource(controlType));
        }

        private bool SetBinding(IInputAction action, int bindingIndex, BindingSource bindingSource)
        {
            PlayerAction pAction = GetPlayerAction(action);
            if (pAction == null)
                return false;
            // Only an existing slot in Bindings is replaced: an index outside 0 to Count-1 returns
            // false and nothing is added.
            if (bindingIndex < 0 || bindingIndex >= pAction.Bindings.Count)
                return false;
            pAction.ReplaceBinding(pAction.Bindings[bindingIndex], bindingSource);
            return true;
        }

        bool IInputProvider.ListenForBindingReplace(IInputAction iaction, int bindingIndex)
        {
            Action action = GetAction(iaction);
            if (action == null)
                return false;
            // The slot is looked up in UnfilteredBindings. An index with no binding returns false.
            // The new binding arrives later, through the OnBindingAdded handler in Init.
            BindingSource binding = action.GetBinding(bindingIndex);
            if (binding == null)
                return false;
            action.playerAction.ListenForBindingReplacing(binding);
            return true;
        }

        bool IInputProvider.IsListeningForBindings()
        {
            // listenWithAction is non-null while an action of the set is listening, and
            // StopListeningForBinding below ends that listening.
            return m_playerActions.listenWithAction != null;
        }

        void IInputProvider.StopListeningForBinding()
        {
            if (m_playerActions.listenWithAction != null)
                m_playerActions.listenWithAction.StopListeningForBinding();
        }

        void IInputProvider.SetBindingsToDefaults(IInputAction iaction)
        {
            Action action = GetAction(iaction);
            if (action == null || action.playerAction == null)
                return;
            // ResetBindings brings back the bindings added through AddDefaultBinding or
            // AddDefaultEmptyBinding.
            action.playerAction.ResetBindings();
        }

        UnityEngine.GameObject IInputProvider.CreateInputModule(IInputAction submit, IInputAction cancel, ITwoAxisInputAction move)
        {
            // Wrappers of the wrong kind become null actions on the module. For move, only the
            // twoAxis field is used, so it must come from the two-axis CreateAction.
            Action iSubmit = GetAction(submit);
            PlayerAction submitAction = iSubmit != null ? iSubmit.playerAction : null;

            Action iCancel = GetAction(cancel);
            PlayerAction cancelAction = iCancel != null ? iCancel.playerAction : null;

            Action iMove = GetAction(move);
            PlayerTwoAxisAction moveAction = iMove != null ? iMove.twoAxis : null;
            // Each call makes a new GameObject named @InputModule, which the caller then owns.
            UnityEngine.GameObject gameObject = new GameObject("@InputModule");
            InputModule_InControl module = gameObject.AddComponent<InputModule_InControl>();
            module.Init(submitAction, cancelAction, moveAction);
            return gameObject;
        }

        private Action GetAction(IInputAction inputAction)
        {
            return inputAction as Action;
        }

        private PlayerAction GetPlayerAction(IInputAction inputAction)
        {
            Action action = inputAction as Action;
            return action != null ? action.playerAction : null;
        }
        #endregion IInputProvider
        
        #region private stuff
        private void OnDevice(InputDevice device)
        {
            UpdateGamepads();
        }

        private void UpdateGamepads()
        {
            m_gamepadPresent = false;
            // Recomputed from scratch: true if any attached device is a controller, so detaching
            // one of two gamepads leaves it true.
            foreach (var device in InputManager.Devices)
                if (device.IsAttached && device.DeviceClass == InputDeviceClass.Controller)
                    m_gamepadPresent = true;
        }
        #endregion privates
        #endregion methods
    }
}
