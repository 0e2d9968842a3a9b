// Stand-in for InControl's enums: keyboard keys, mouse controls, gamepad controls and device kinds (rebinds are saved as their ints, so keep the order).
namespace InControl
{
	public enum Key
	{
		None,
		Shift, Alt, Command, Control,
		LeftShift, LeftAlt, LeftCommand, LeftControl,
		RightShift, RightAlt, RightCommand, RightControl,
		Escape,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		BackQuote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote, Return,
		Comma, Period, Slash, Space, CapsLock,
		Insert, Delete, Home, End, PageUp, PageDown,
		LeftArrow, UpArrow, RightArrow, DownArrow,
		Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
		PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod, PadEquals
	}

	/// <summary>Buttons, then each axis as a negative and a positive half.</summary>
	public enum Mouse
	{
		None, LeftButton, RightButton, MiddleButton,
		NegativeX, PositiveX, NegativeY, PositiveY, NegativeScrollWheel, PositiveScrollWheel,
		Button4, Button5, Button6, Button7
	}

	public enum InputControlType
	{
		None,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
		RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		Action1, Action2, Action3, Action4,
		Start, Back
	}

	public enum InputDeviceClass { Unknown, Controller, Keyboard, Mouse }

	public enum InputDeviceStyle { Unknown }
}
