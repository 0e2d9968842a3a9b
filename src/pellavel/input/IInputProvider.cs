/*
 * Wraps the input library behind the game's actions: button actions come from gamepad controls,
 * mouse buttons and keys, and are combined into one- or two-axis actions. Bindings are kept per
 * action by index. Defaults are added first, and a binding can later be set directly, reset to the
 * defaults, or replaced by listening for the next input.
 */
using System;
using InControl;

namespace pellavel.input
{
	/// <summary>
	/// The input library behind pellavel.input.Input: creates actions and edits their bindings.
	/// </summary>
	public interface IInputProvider
	{
		bool isGamepadPresent { get; }
		Func<IInputAction, string, bool> onBindingFound { set; }
		Action<IInputAction, int> onBindingSet { set; }

		void Destroy();
		void ClearInputState();
		IInputAction CreateAction(string name, InputControlType[] controlTypes, Mouse[] mouse, Key[] keyboard);
		/// <summary>
		/// Axis actions are built from existing button actions, one negative and one positive
		/// action for each axis.
		/// </summary>
		IOneAxisInputAction CreateAction(string name, IInputAction negativeAction, IInputAction positiveAction);
		ITwoAxisInputAction CreateAction(string name, IInputAction negativeXAction, IInputAction positiveXAction, IInputAction negativeYAction, IInputAction positiveYAction);
		bool AddDefaultEmptyBinding(IInputAction action);
		bool AddDefaultBinding(IInputAction action, Key key);
		bool AddDefaultBinding(IInputAction action, Mouse mouse);
		bool AddDefaultBinding(IInputAction action, InputControlType controlType);
		bool SetBinding(IInputAction action, int bindingIndex, Key key);
		bool SetBinding(IInputAction action, int bindingIndex, Mouse mouse);
		bool SetBinding(IInputAction action, int bindingIndex, InputControlType controlType);
		bool ListenForBindingReplace(IInputAction action, int bindingIndex);
		bool IsListeningForBindings();
		void StopListeningForBinding();
		void SetBindingsToDefaults(IInputAction action);
		UnityEngine.GameObject CreateInputModule(IInputAction submit, IInputAction cancel, ITwoAxisInputAction move);
	}
}
