// Stand-in for InControl's controls and player actions: per-update state (pressed, edges, repeat) of a button, a one-axis and a two-axis action.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	public interface IInputControl
	{
		bool HasChanged { get; }
		bool IsPressed { get; }
		bool WasPressed { get; }
		bool WasReleased { get; }
	}

	/// <summary>A value that is pressed when not zero; WasRepeated fires while held, after a delay, then at an interval.</summary>
	public class OneAxisInputControl : IInputControl
	{
		internal const float c_repeatDelay = 0.5f, c_repeatInterval = 0.1f;
		float m_lastValue, m_repeatTimer;

		public float Value { get; private set; }
		public bool IsPressed { get { return Value != 0f; } }
		public bool WasPressed { get { return Value != 0f && m_lastValue == 0f; } }
		public bool WasReleased { get { return Value == 0f && m_lastValue != 0f; } }
		public bool HasChanged { get { return Value != m_lastValue; } }
		public bool WasRepeated { get; private set; }

		internal void Commit(float value, float deltaTime)
		{
			m_lastValue = Value;
			Value = value;
			WasRepeated = false;
			// Released or turned to the other side: the delay starts again.
			if (Value == 0f || Math.Sign(Value) != Math.Sign(m_lastValue))
				m_repeatTimer = c_repeatDelay;
			else if ((m_repeatTimer -= deltaTime) <= 0f)
			{
				WasRepeated = true;
				m_repeatTimer += c_repeatInterval;
			}
		}

		internal virtual void ClearInputState()
		{
			Value = m_lastValue = 0f;
			WasRepeated = false;
		}
	}

	public class TwoAxisInputControl : IInputControl
	{
		float m_lastX, m_lastY;

		public float X { get; private set; }
		public float Y { get; private set; }
		public bool IsPressed { get { return X != 0f || Y != 0f; } }
		public bool WasPressed { get { return IsPressed && m_lastX == 0f && m_lastY == 0f; } }
		public bool WasReleased { get { return !IsPressed && (m_lastX != 0f || m_lastY != 0f); } }
		public bool HasChanged { get { return X != m_lastX || Y != m_lastY; } }

		internal void Commit(float x, float y)
		{
			m_lastX = X;
			m_lastY = Y;
			X = x;
			Y = y;
		}

		internal void ClearInputState() { X = Y = m_lastX = m_lastY = 0f; }
	}

	/// <summary>
	/// A button: the strongest of its bindings. After ClearInputState it stays released until its bindings are let go.
	/// </summary>
	public class PlayerAction : OneAxisInputControl
	{
		readonly List<BindingSource> m_defaults = new List<BindingSource>(), m_bindings = new List<BindingSource>();
		BindingSource m_replacing;
		bool m_suppressed;

		internal PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			Owner = owner;
			Bindings = m_bindings.AsReadOnly();
		}

		public string Name { get; private set; }
		internal PlayerActionSet Owner { get; private set; }
		public object UserData { get; set; }
		public ReadOnlyCollection<BindingSource> Bindings { get; private set; }
		/// <summary>The same list as Bindings: no binding is hidden here.</summary>
		public ReadOnlyCollection<BindingSource> UnfilteredBindings { get { return Bindings; } }

		public void AddDefaultBinding(Key key) { AddDefaultBinding(new KeyBindingSource(key)); }
		public void AddDefaultBinding(Mouse control) { AddDefaultBinding(new MouseBindingSource(control)); }
		public void AddDefaultBinding(InputControlType control) { AddDefaultBinding(new DeviceBindingSource(control)); }

		public void AddDefaultBinding(BindingSource binding)
		{
			m_defaults.Add(binding);
			m_bindings.Add(binding);
		}

		public void ReplaceBinding(BindingSource findBinding, BindingSource withBinding)
		{
			int i = m_bindings.IndexOf(findBinding);
			if (i >= 0)
				m_bindings[i] = withBinding;
		}

		public void ResetBindings()
		{
			m_bindings.Clear();
			m_bindings.AddRange(m_defaults);
		}

		/// <summary>The next key or mouse button pressed (from the next frame on) replaces the binding.</summary>
		public void ListenForBindingReplacing(BindingSource binding)
		{
			if (Owner.listenWithAction != null)
				Owner.listenWithAction.StopListeningForBinding();
			m_replacing = binding;
			Owner.StartListening(this);
		}

		public void StopListeningForBinding()
		{
			m_replacing = null;
			if (Owner.listenWithAction == this)
				Owner.StartListening(null);
		}

		internal void Update(InputDevice device, float deltaTime)
		{
			float v = 0f;
			foreach (var b in m_bindings)
				v = Math.Max(v, b.GetValue(device));
			if (m_suppressed)
			{
				if (v == 0f)
					m_suppressed = false;
				v = 0f;
			}
			Commit(v, deltaTime);
		}

		internal override void ClearInputState()
		{
			base.ClearInputState();
			m_suppressed = true;
		}

		/// <summary>Offers what was pressed to OnBindingFound, rejects duplicates, else puts it in the replaced binding's place.</summary>
		internal void Listen(BindingSource found)
		{
			var options = Owner.ListenOptions;
			if (options.OnBindingFound != null && !options.OnBindingFound(this, found))
				return;
			var reason = BindingSourceRejectionType.None;
			if (!found.Equals(m_replacing) && m_bindings.Contains(found))
				reason = BindingSourceRejectionType.DuplicateBindingOnAction;
			else if (!options.AllowDuplicateBindingsPerSet && Owner.m_actions.Exists(a => a != this && a.m_bindings.Contains(found)))
				reason = BindingSourceRejectionType.DuplicateBindingOnActionSet;
			if (reason != BindingSourceRejectionType.None)
			{
				if (options.OnBindingRejected != null)
					options.OnBindingRejected(this, found, reason);
				return;
			}
			int i = m_replacing == null ? -1 : m_bindings.IndexOf(m_replacing);
			if (i >= 0)
				m_bindings[i] = found;
			else
			{
				if (options.MaxAllowedBindings > 0 && m_bindings.Count >= options.MaxAllowedBindings)
					m_bindings.RemoveAt(0);
				m_bindings.Add(found);
			}
			m_replacing = found;
			if (options.OnBindingAdded != null)
				options.OnBindingAdded(this, found);
		}
	}

	/// <summary>Value = positive - negative action.</summary>
	public class PlayerOneAxisAction : OneAxisInputControl
	{
		readonly PlayerAction m_negative, m_positive;

		internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			m_negative = negativeAction;
			m_positive = positiveAction;
		}

		public object UserData { get; set; }

		internal void Update(float deltaTime) { Commit(m_positive.Value - m_negative.Value, deltaTime); }
	}

	/// <summary>X = positive - negative X action, Y likewise.</summary>
	public class PlayerTwoAxisAction : TwoAxisInputControl
	{
		readonly PlayerAction m_negativeX, m_positiveX, m_negativeY, m_positiveY;

		internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			m_negativeX = negativeX;
			m_positiveX = positiveX;
			m_negativeY = negativeY;
			m_positiveY = positiveY;
		}

		public object UserData { get; set; }

		internal void Update() { Commit(m_positiveX.Value - m_negativeX.Value, m_positiveY.Value - m_negativeY.Value); }
	}
}
