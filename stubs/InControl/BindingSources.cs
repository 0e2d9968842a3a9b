// Stand-in for InControl's bindings: a source of one control's value (keyboard keys, mouse buttons and axes, gamepad controls) and the listeners that turn the next press into one.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace InControl
{
	public abstract class BindingSource : InputControlSource, IEquatable<BindingSource>
	{
		public abstract string Name { get; }
		public abstract string DeviceName { get; }
		public abstract InputDeviceClass DeviceClass { get; }
		public abstract InputDeviceStyle DeviceStyle { get; }
		public abstract BindingSourceType BindingSourceType { get; }
		public abstract float GetValue(InputDevice inputDevice);
		public abstract bool GetState(InputDevice inputDevice);
		public abstract bool Equals(BindingSource other);
		internal abstract void Load(BinaryReader reader, ushort dataFormatVersion);
		internal abstract void Save(BinaryWriter writer);
	}

	/// <summary>The keys that must all be held.</summary>
	public struct KeyCombo
	{
		static readonly KeyCode[][] s_codes = Enum.GetValues(typeof(Key)).Cast<Key>().Select(Codes).ToArray();
		Key[] m_include;

		public KeyCombo(params Key[] keys) { m_include = keys; }

		internal int IncludeCount { get { return m_include == null ? 0 : m_include.Length; } }

		public Key GetInclude(int index) { return index < IncludeCount ? m_include[index] : Key.None; }

		/// <summary>Reads the engine's Input; a press and release within one frame still counts for that frame.</summary>
		internal bool IsPressed
		{
			get { return IncludeCount > 0 && m_include.All(k => s_codes[(int)k].Any(c => UnityEngine.Input.GetKey(c) || UnityEngine.Input.GetKeyDown(c))); }
		}

		internal static bool IsDown(Key key) { return s_codes[(int)key].Any(UnityEngine.Input.GetKeyDown); }

		public override string ToString() { return IncludeCount == 0 ? "" : string.Join(" + ", m_include); }

		/// <summary>Key0 is Alpha0, Pad0 is Keypad0, Shift is either shift key; the rest share the KeyCode name.</summary>
		static KeyCode[] Codes(Key key)
		{
			string n = key == Key.None ? "" : key.ToString();
			n = n.StartsWith("Key") ? "Alpha" + n.Substring(3) : n.StartsWith("Pad") ? "Keypad" + n.Substring(3) : n;
			KeyCode c, r;
			if (Enum.TryParse(n, out c)) return new[] { c };
			if (Enum.TryParse("Left" + n, out c) && Enum.TryParse("Right" + n, out r)) return new[] { c, r };
			return new KeyCode[0];
		}
	}

	public class KeyBindingSource : BindingSource
	{
		public KeyBindingSource(params Key[] keys) { Control = new KeyCombo(keys); }

		public KeyCombo Control { get; private set; }
		public override string Name { get { return Control.ToString(); } }
		public override string DeviceName { get { return "Keyboard"; } }
		public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Keyboard; } }
		public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }
		public override float GetValue(InputDevice inputDevice) { return GetState(inputDevice) ? 1f : 0f; }
		public override bool GetState(InputDevice inputDevice) { return Control.IsPressed; }

		public override bool Equals(BindingSource other)
		{
			var k = other as KeyBindingSource;
			return k != null && k.Control.IncludeCount == Control.IncludeCount && Enumerable.Range(0, Control.IncludeCount).All(i => k.Control.GetInclude(i) == Control.GetInclude(i));
		}

		internal override void Load(BinaryReader reader, ushort dataFormatVersion)
		{
			Control = new KeyCombo(Enumerable.Range(0, reader.ReadInt32()).Select(i => (Key)reader.ReadInt32()).ToArray());
		}

		/// <summary>
		/// This writes a count followed by one int per key. InControl's KeyCombo packs its included
		/// and excluded keys into fixed-size fields, so bindings saved by this stub and by the
		/// library are not read the same way.
		/// </summary>
		internal override void Save(BinaryWriter writer)
		{
			writer.Write(Control.IncludeCount);
			for (int i = 0; i < Control.IncludeCount; i++)
				writer.Write((int)Control.GetInclude(i));
		}
	}

	public class MouseBindingSource : BindingSource
	{
		static readonly string[] s_axes = { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };

		/// <summary>Scale of the scroll wheel's value.</summary>
		public static float ScaleZ = 1f;

		public MouseBindingSource(Mouse mouseControl) { Control = mouseControl; }

		public Mouse Control { get; private set; }
		public override string Name { get { return Control.ToString(); } }
		public override string DeviceName { get { return "Mouse"; } }
		public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Mouse; } }
		public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }
		public override bool GetState(InputDevice inputDevice) { return GetValue(inputDevice) > 0f; }
		public override bool Equals(BindingSource other) { var m = other as MouseBindingSource; return m != null && m.Control == Control; }
		internal override void Load(BinaryReader reader, ushort dataFormatVersion) { Control = (Mouse)reader.ReadInt32(); }
		internal override void Save(BinaryWriter writer) { writer.Write((int)Control); }

		/// <summary>Buttons give 0 or 1; an axis half gives the size of the axis on its side, else 0.</summary>
		public override float GetValue(InputDevice inputDevice)
		{
			int b = Button(Control);
			if (b >= 0)
				return UnityEngine.Input.GetMouseButton(b) || UnityEngine.Input.GetMouseButtonDown(b) ? 1f : 0f;
			if (Control == Mouse.None)
				return 0f;
			int i = Control - Mouse.NegativeX;
			float v = UnityEngine.Input.GetAxis(s_axes[i / 2]) * (i >= 4 ? ScaleZ : 1f);
			return Math.Max(0f, i % 2 == 0 ? -v : v);
		}

		/// <summary>The engine's mouse button number, -1 for an axis.</summary>
		internal static int Button(Mouse m)
		{
			return m >= Mouse.Button4 ? m - Mouse.Button4 + 3 : m >= Mouse.LeftButton && m <= Mouse.MiddleButton ? m - Mouse.LeftButton : -1;
		}
	}

	public class DeviceBindingSource : BindingSource
	{
		public DeviceBindingSource(InputControlType control) { Control = control; }

		public InputControlType Control { get; private set; }
		public override string Name { get { return Control.ToString(); } }
		public override string DeviceName { get { return "Controller"; } }
		public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Controller; } }
		public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
		public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }
		public override float GetValue(InputDevice inputDevice) { return inputDevice == null ? 0f : inputDevice.GetControlValue(Control); }
		public override bool GetState(InputDevice inputDevice) { return GetValue(inputDevice) > 0f; }
		public override bool Equals(BindingSource other) { var d = other as DeviceBindingSource; return d != null && d.Control == Control; }
		internal override void Load(BinaryReader reader, ushort dataFormatVersion) { Control = (InputControlType)reader.ReadInt32(); }
		internal override void Save(BinaryWriter writer) { writer.Write((int)Control); }
	}

	/// <summary>Finds the first key (in Key order) that went down this frame.</summary>
	public class KeyBindingSourceListener : BindingSourceListener
	{
		public void Reset() { }

		/// <summary>
		/// This stub returns a one-key binding as soon as any key goes down, checking keys in Key
		/// order. InControl's keyboard listener instead gathers the keys held into a combo and
		/// returns it only once they are all released, so a held modifier plus a key never becomes
		/// a combo here.
		/// </summary>
		public BindingSource Listen(BindingListenOptions listenOptions, InputDevice device)
		{
			foreach (Key k in Enum.GetValues(typeof(Key)))
				if (KeyCombo.IsDown(k))
					return new KeyBindingSource(k);
			return null;
		}
	}

	/// <summary>Finds a mouse button that went down this frame, when the options include mouse buttons.</summary>
	public class MouseBindingSourceListener : BindingSourceListener
	{
		public void Reset() { }

		public BindingSource Listen(BindingListenOptions listenOptions, InputDevice device)
		{
			if (listenOptions.IncludeMouseButtons)
				foreach (Mouse m in Enum.GetValues(typeof(Mouse)))
					if (MouseBindingSource.Button(m) >= 0 && UnityEngine.Input.GetMouseButtonDown(MouseBindingSource.Button(m)))
						return new MouseBindingSource(m);
			return null;
		}
	}
}
