// Stand-in for the engine's UnityEngine.UI controls (Selectable, Button, Toggle, Slider, InputField...): state and events, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	/// <summary>A control that can be selected: pressing it selects it when interactable.</summary>
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		[SerializeField] bool _Interactable = true;
		[SerializeField] Navigation _Navigation = new Navigation { mode = Navigation.Mode.Automatic };
		[SerializeField] Image _Image;

		public bool interactable { get { return _Interactable; } set { _Interactable = value; } }
		public Navigation navigation { get { return _Navigation; } set { _Navigation = value; } }
		/// <summary>The graphic that shows the control's state.</summary>
		public Image image { get { return _Image; } }
		/// <summary>The Animator on its object that plays its states; prefabs give each animated control one, so it is added when missing.</summary>
		public Animator animator { get { var a = GetComponent<Animator>(); return a ? a : gameObject.AddComponent<Animator>(); } }

		public void Select()
		{
			if (EventSystem.current)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		protected bool IsInteractable() { return IsActive() && _Interactable; }

		public void OnPointerDown(PointerEventData eventData)
		{
			// Unlike the engine, which selects only when the navigation mode is not None and an
			// event system exists, this stub ignores the navigation mode.
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
				Select();
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent _OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return _OnClick; } }

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
				_OnClick.Invoke();
		}

		public void OnSubmit(BaseEventData eventData)
		{
			if (IsInteractable())
				_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool _IsOn;
		[SerializeField] ToggleGroup _Group;
		[SerializeField] ToggleEvent _OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return _OnValueChanged; } }

		/// <summary>Turning a grouped toggle on turns the others of its group off. A change fires onValueChanged.</summary>
		public new bool isOn
		{
			get { return _IsOn; }
			set
			{
				// Unlike the engine, a grouped toggle turns off here even when none of its group
				// would be left on. The engine keeps the last one on unless its group allows
				// switching off, and by default a group does not.
				if (_IsOn == value)
					return;
				_IsOn = value;
				if (value && _Group)
					_Group.NotifyToggleOn(this);
				_OnValueChanged.Invoke(value);
			}
		}

		public ToggleGroup group
		{
			get { return _Group; }
			set
			{
				if (_Group)
					_Group.m_toggles.Remove(this);
				_Group = value;
				if (_Group)
				{
					_Group.m_toggles.Add(this);
					if (_IsOn)
						_Group.NotifyToggleOn(this);
				}
			}
		}

		void Awake()
		{
			if (_Group && !_Group.m_toggles.Contains(this))
				_Group.m_toggles.Add(this);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
				isOn = !isOn;
		}

		public void OnSubmit(BaseEventData eventData)
		{
			if (IsInteractable())
				isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> m_toggles = new List<Toggle>();

		internal void NotifyToggleOn(Toggle on)
		{
			foreach (var t in m_toggles.ToArray())
				if (t != on && t)
					t.isOn = false;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float _MinValue;
		[SerializeField] float _MaxValue = 1f;
		[SerializeField] float _Value;
		[SerializeField] SliderEvent _OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return _OnValueChanged; } }
		public float minValue { get { return _MinValue; } set { _MinValue = value; Set(_Value); } }
		public float maxValue { get { return _MaxValue; } set { _MaxValue = value; Set(_Value); } }

		/// <summary>Kept between minValue and maxValue; a change fires onValueChanged.</summary>
		public float value { get { return _Value; } set { Set(value); } }

		void Set(float v)
		{
			v = Mathf.Clamp(v, _MinValue, _MaxValue);
			if (v == _Value)
				return;
			_Value = v;
			_OnValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		[SerializeField] string _Text = "";

		public string text { get { return _Text; } set { _Text = value ?? ""; } }
	}

	public class Dropdown : Selectable
	{
	}
}
