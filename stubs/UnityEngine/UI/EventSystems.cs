// Stand-in for the engine's UnityEngine.EventSystems: the selection, event data and handler dispatch (no raycasting).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
	}

	public abstract class AbstractEventData
	{
	}

	public class BaseEventData : AbstractEventData
	{
		/// <summary>
		/// Unlike the engine, which keeps the event system for the data's later use, this stub
		/// ignores the argument.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		/// <summary>Negative ids are mouse buttons, others are touches.</summary>
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerDrag { get; set; }
		public Camera pressEventCamera { get; set; }
	}

	/// <summary>
	/// Keeps the selected object; the first enabled one is current. Each frame it runs its input module.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		static List<EventSystem> s_systems = new List<EventSystem>();
		GameObject m_selected;
		bool m_selecting;

		public static EventSystem current { get { return s_systems.Count > 0 ? s_systems[0] : null; } }

		public GameObject currentSelectedGameObject { get { return m_selected; } }

		/// <summary>Sends Deselect to the old object and Select to the new one.</summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			if (m_selecting || selected == m_selected)
				return;
			m_selecting = true;
			var data = new BaseEventData(this);
			if (m_selected)
				ExecuteEvents.Execute(m_selected, data, ExecuteEvents.deselectHandler);
			m_selected = selected;
			if (m_selected)
				ExecuteEvents.Execute(m_selected, data, ExecuteEvents.selectHandler);
			m_selecting = false;
		}

		void OnEnable() { s_systems.Add(this); }
		void OnDisable() { s_systems.Remove(this); }

		void Update()
		{
			// Unlike the engine, which looks through every input module on its object and
			// activates and updates one before processing, this stub takes only the first module
			// and calls Process while it is active.
			var module = GetComponent<BaseInputModule>();
			if (module && module.IsActive())
				module.Process();
		}
	}

	/// <summary>Turns input into events on the event system of its object.</summary>
	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

		public abstract void Process();
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown((PointerEventData)d); } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick((PointerEventData)d); } }
		public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
		public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }
		public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }

		/// <summary>Calls the functor on each active component of target that handles T; true if any did.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			var handlers = new List<T>();
			// A null target throws here, while the engine returns false for it.
			foreach (var c in target.GetComponents<Component>())
			{
				var b = c as Behaviour;
				if (c is T && (b == null || b.enabled && b.gameObject.activeInHierarchy))
					handlers.Add((T)(object)c);
			}
			// Unlike the engine, which catches and logs an exception from each handler and goes on
			// to the next, here an exception stops the loop and reaches the caller.
			foreach (var h in handlers)
				functor(h, eventData);
			return handlers.Count > 0;
		}
	}
}
