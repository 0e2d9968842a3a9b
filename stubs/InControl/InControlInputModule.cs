// Stand-in for InControl's uGUI input module: the move action walks the selected control's navigation (repeating while held), submit sends Submit to it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
	public class InControlInputModule : BaseInputModule
	{
		const float c_repeatInterval = 0.1f;
		float m_repeatTimer;

		public PlayerAction SubmitAction { get; set; }
		public PlayerAction CancelAction { get; set; }
		public PlayerTwoAxisAction MoveAction { get; set; }
		/// <summary>Seconds a held direction waits before it repeats.</summary>
		public float repeatDelay = 0.5f;

		public override void Process()
		{
			var selected = eventSystem.currentSelectedGameObject;
			if (MoveAction != null && MoveAction.IsPressed && selected && Repeat())
			{
				var selectable = selected.GetComponent<Selectable>();
				float x = MoveAction.X, y = MoveAction.Y;
				var nav = selectable ? selectable.navigation : new Navigation();
				var next = Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0f ? nav.selectOnRight : nav.selectOnLeft) : (y > 0f ? nav.selectOnUp : nav.selectOnDown);
				if (next && next.IsActive() && next.interactable)
					next.Select();
			}
			selected = eventSystem.currentSelectedGameObject;
			if (SubmitAction != null && SubmitAction.WasPressed && selected)
				ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
		}

		/// <summary>True on the press, then after repeatDelay, then every repeat interval while held.</summary>
		bool Repeat()
		{
			if (MoveAction.WasPressed)
				m_repeatTimer = repeatDelay;
			else if ((m_repeatTimer -= Time.unscaledDeltaTime) > 0f)
				return false;
			else
				m_repeatTimer += c_repeatInterval;
			return true;
		}
	}
}
