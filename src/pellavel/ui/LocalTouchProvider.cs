using UnityEngine;
using UnityEngine.EventSystems;

namespace pellavel.ui
{
	[AddComponentMenu("PELLAVEL/UI/LocalTouchProvider", 36)]
	[RequireComponent(typeof(RectTransform))]
	public class LocalTouchProvider : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		public event ProcessTouchDelegate OnTouchEvent;
		
		public void OnBeginDrag(PointerEventData eventData)
		{
			// fixes duplicated touches
			if (!IsActive())
				return;
				
			Process(eventData, Touch.Phase.Begin);
		}
		
		public void OnEndDrag(PointerEventData eventData)
		{
			Process(eventData, Touch.Phase.End);
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			Process(eventData, Touch.Phase.Move);
		}
		
		/// <summary>
		/// Both pointer-down and begin-drag send Begin for the same pointer. Gestures accepts a
		/// repeated Begin for a finger that is still active, canceling and restarting it.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData) // OnPointerDown added for minimal latency
		{
			Process(eventData, Touch.Phase.Begin);
		}
		
		public void OnPointerUp(PointerEventData eventData) // OnPointerUp added for when the app loses focus it leaves in bad state otherwise
		{
			Process(eventData, Touch.Phase.End);
		}
		
		private void Process(PointerEventData eventData, Touch.Phase phase)
		{
			// ignore all else than left mouse button!!!
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			if (OnTouchEvent == null)
				return;
				
			OnTouchEvent(GetTouchID(eventData), phase, eventData.position, 0);
		}
		
		private int GetTouchID(PointerEventData eventData)
		{
			// The mouse has negative pointer ids, so it is mapped to finger 0. Touch ids are
			// passed through and range-checked by the receiver.
			if (eventData.pointerId >= 0)
				return eventData.pointerId;
				
			return 0; // mouse
		}
	}
}
