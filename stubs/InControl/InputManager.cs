// Stand-in for InControl's InputManager, InputDevice and InControlManager: one keyboard-and-mouse device (no gamepad), and the per-frame update of every action set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		public InputDevice(InputDeviceClass deviceClass) { DeviceClass = deviceClass; }

		public bool IsAttached { get; internal set; }
		public InputDeviceClass DeviceClass { get; private set; }

		/// <summary>The value of a gamepad control; the keyboard-and-mouse device has none.</summary>
		internal virtual float GetControlValue(InputControlType control) { return 0f; }
	}

	public static class InputManager
	{
		static readonly List<InputDevice> s_devices = new List<InputDevice>();
		internal static readonly List<PlayerActionSet> s_actionSets = new List<PlayerActionSet>();

		public static event Action<InputDevice> OnActiveDeviceChanged;
		public static event Action<InputDevice> OnDeviceAttached;
		public static event Action<InputDevice> OnDeviceDetached;

		public static ReadOnlyCollection<InputDevice> Devices { get { return s_devices.AsReadOnly(); } }
		internal static InputDevice ActiveDevice { get; private set; }

		/// <summary>Attaches the keyboard-and-mouse device once.</summary>
		internal static void Setup()
		{
			if (s_devices.Count > 0)
				return;
			var device = new InputDevice(InputDeviceClass.Keyboard) { IsAttached = true };
			s_devices.Add(device);
			if (OnDeviceAttached != null)
				OnDeviceAttached(device);
			ActiveDevice = device;
			if (OnActiveDeviceChanged != null)
				OnActiveDeviceChanged(device);
		}

		internal static void Update()
		{
			foreach (var set in s_actionSets.ToArray())
				set.Update(ActiveDevice, Time.unscaledDeltaTime);
		}
	}

	/// <summary>Sets the devices up on Awake and updates the input each frame; it survives scene loads. Only the first live one updates.</summary>
	public class InControlManager : MonoBehaviour
	{
		static InControlManager s_current;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			InputManager.Setup();
		}

		void Update()
		{
			if (!s_current)
				s_current = this;
			if (s_current == this)
				InputManager.Update();
		}
	}
}
