using UnityEngine;
using UnityEngine.EventSystems;

namespace rpg.ui
{
	/// <summary>
	/// On-screen stick of the touch HUD: a press or drag in its rect gives a direction whose length
	/// reaches 1 at the rect's edge; the knob follows it. While held, ManualUpdate hands it to the
	/// gameplay, which moves the hero.
	/// </summary>
	public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		[SerializeField] RectTransform _Stick;

		Vector2 m_axis;
		bool m_pressed;

		public void OnPointerDown(PointerEventData eventData)
		{
			m_pressed = true;
			OnDrag(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			var rect = (RectTransform)transform;
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out local))
				return;
			float radius = rect.rect.width * 0.5f;
			m_axis = local / radius;
			if (m_axis.magnitude > 1f)
				m_axis = m_axis / m_axis.magnitude;
			_Stick.localPosition = m_axis * radius;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			m_pressed = false;
			m_axis = Vector2.zero;
			_Stick.localPosition = Vector3.zero;
		}

		public void ManualUpdate()
		{
			if (!m_pressed)
				return;
			var axis = m_axis;
			Gameplay.PerformGameAction(g => g.OnJoystick(axis));
		}
	}
}
