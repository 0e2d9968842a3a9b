/*
 * Base for objects a hero can interact with. At initialization it builds a world sign of the
 * chosen kind at the UI point, then shows it while the object is selected or an interaction is
 * under way. An interacted event runs the inspector's interaction events, hides the sign once the
 * object is no longer available, and tells the sign the interaction finished. Objects already
 * marked as interacted get their interacted events at initialization. The sign is a separate
 * object: it is hidden on disable, shown again on enable if it was showing, and destroyed with
 * this object.
 */
using UnityEngine;
using pellavel;
using System;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HeroInteractionObject : GameItemObject
	{
		public enum UIType
		{
			None,
			Action,
			Talk,
			Heal
		}

		[SerializeField]
		private UIType _UIType;

		[SerializeField]
		private Transform _UIPoint;

		[SerializeField]
		private Events _OnInteracionEvents;

		[SerializeField]
		private Events _SetInteractedEvents;

		public virtual bool availableForInteraction
		{
			// Before Init runs, interactable is unset, so the initialized check comes first.
			get { return initialized && interactable.availableForInteraction; }
		}

		private RectTransform m_ui;
		private bool m_uiShown;
		private bool m_selected;

		private bool m_selectable = true;

		public bool selectable
		{
			get { return m_selectable; }
		}

		public UIType uiType
		{
			get { return _UIType; }
		}

		public Interactable interactable
		{ get; private set; }
		protected RectTransform ui
		{
			get { return m_ui; }
		}
		protected Transform uiPoint
		{
			get { return _UIPoint; }
		}
		protected bool selected
		{
			get { return m_selected; }
		}
		protected bool uiShown
		{
			get { return m_uiShown; }
		}

		public void ShowUI(bool show)
		{
			// The flag is kept even without a sign, so OnEnable can restore visibility after a
			// disable.
			m_uiShown = show;
			if (m_ui)
			{
				m_ui.gameObject.SetActive(show);
			}
		}

		public override void UpdatePosition()
		{
			base.UpdatePosition();
			if (m_ui)
			{
				// The sign follows the UI point only when the position is refreshed, not every
				// frame.
				m_ui.position = _UIPoint.position;
			}
		}

		public void SetSelectable(bool selectable)
		{
			m_selectable = selectable;
		}

		public virtual void SelectForInteraction(bool select)
		{
			m_selected = select;
			ShowUI(select);
		}

		protected override void OnGameEvent(IEvent e)
		{
			base.OnGameEvent(e);

			switch (e.eventType)
			{
				case QHEventType.S2S_OnInteraction:
					ShowUI(true);
					break;
				case QHEventType.S2S_InteractionStopped:
					ShowUI(false);
					break;
				case QHEventType.M2A_Interacted:
					// Subclass handling runs first and may hide the sign; the sign is then told
					// that the interaction finished.
					OnInteraction(e.asString);
					if (m_ui)
					{
						var actionSign = m_ui.GetComponent<ActionSign>();
						if (actionSign)
						{
							actionSign.OnFinishInteraction();
						}
					}
					break;
			}
		}

		protected virtual void OnInteraction(string actorID)
		{
			_OnInteracionEvents.Invoke();
			if (!availableForInteraction)
			{
				ShowUI(false);
			}
		}

		protected override void Init()
		{
			// The cast result is what availableForInteraction and the interacted check below read.
			interactable = behavior as Interactable;
			
			if (_UIPoint)
			{
				ActionSign actionSign = null;
				// UIType.None creates no sign, so m_ui stays null and every sign call becomes a
				// no-op.
				switch (_UIType)
				{
					case UIType.Action:
						actionSign = ObjectCreator.CreateActionSign();
						break;
					case UIType.Talk:
						actionSign = ObjectCreator.CreateTalkSign();
						break;
					case UIType.Heal:
						actionSign = ObjectCreator.CreateHealSign();
						break;
				}
				if (actionSign)
				{
					m_ui = actionSign.GetComponent<RectTransform>();
					m_ui.position = _UIPoint.position;
					InitWorldUI(m_ui);
					actionSign.SetHIO(this);
				}
			}

			// Saved progress is replayed here so scene objects reflect an interaction that
			// happened before this object loaded.
			if (interactable.interacted)
			{
				_SetInteractedEvents.Invoke();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_uiShown)
			{
				// The GameObject of the sign was switched off in OnDisable, so it is switched back
				// on only if it was meant to be visible.
				ShowUI(m_uiShown);
			}
		}

		// при вызове SetActive (false) вызывается OnDisable
		protected virtual void OnDisable()
		{
			if (m_ui)
			{
				m_ui.gameObject.SetActive(false);
			}
		}

		// при вызове Destroy вызывается сначала OnDisable, а потом - OnDestroy
		protected override void OnDestroy()
		{
			// The sign is destroyed before the base cleanup runs.
			DestroyUI();
			base.OnDestroy();
		}

		protected void InitWorldUI(RectTransform ui)
		{
			if (ui)
			{
				// The sign may be destroyed before this action runs, so it is checked again
				// inside.
				Gameplay.PerformGameAction((gameplay) =>
				   {
					   if (!ui)
					   {
						   return;
					   }
					   gameplay.InitWorldUI(ui);
					   // принудительно меняем сортировку, т.к. родительский канвас может глобально ставить другой сортоприоритет
					   var c = ui.GetComponentInChildren<Canvas>();
					   if (c)
					   {
						   // Raising the order by one and overriding sorting draws the sign above
						   // siblings that the parent canvas would otherwise sort with it.
						   ++c.sortingOrder;
						   c.overrideSorting = true;
					   }

					   // Signs start hidden and appear only through ShowUI.
					   ui.gameObject.SetActive(false);
				   });
			}
		}

		protected void DestroyUI()
		{
			if (m_ui)
			{
				Destroy(m_ui.gameObject);
			}
		}
	}
}
