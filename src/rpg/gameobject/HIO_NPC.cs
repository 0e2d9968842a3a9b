/*
 * Makes an NPC start a dialog when a hero interacts with it, and shows a quest sign while the game
 * reports that it needs to be talked to. Dialog events store the sending dialog node, set that
 * flag, and turn the NPC back to its initial facing when a dialog ends. Turning happens gradually
 * in Update. UpdateQuestUI hides the sign while the NPC is selected or inactive, and it runs again
 * after each change to selection, activity or the flag.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HIO_NPC : HeroInteractionObject
	{
		public	bool	needInteraction
		{ get; private set; }

		[SerializeField]
		private bool _Turn = true;

		[SerializeField]
		private string _NPCName;

		[SerializeField]
		private string _NPCIcon;

		private string m_senderID;

		private Vector3	m_forwardDirection;

		private Vector3 m_faceTo;
		private bool	m_onFaceTo;

		private RectTransform m_questUI;

		protected override void Init()
		{
			base.Init();
			// The facing at initialization is what the NPC turns back to after each dialog.
			m_forwardDirection = transform.forward;

			m_questUI = ObjectCreator.CreateNewQuestSign();
			if (m_questUI)
			{
				m_questUI.Set(uiPoint);
				InitWorldUI(m_questUI);
				UpdateQuestUI();
			}
		}

		protected override void OnGameEvent(IEvent e)
		{
			switch (e.eventType)
			{
				case QHEventType.M2A_DialogAvailable:
					{
						var p = e.As<QHEvents.DialogAvailableParams>();
						m_senderID = p.nodeID;
						break;
					}
				case QHEventType.M2A_DialogNeedTalk:
					// The event's data is expected to be a bool; it sets whether the quest sign is
					// wanted.
					needInteraction = (bool)e.data;
					UpdateQuestUI();
					break;
				case QHEventType.M2A_DialogEnd:
					Face(m_forwardDirection);
					break;
			}
			
			base.OnGameEvent(e);
		}

		public void Face(Vector3 dir)
		{
			// With _Turn off, requests to face a direction are ignored and the NPC keeps its
			// rotation.
			if (_Turn)
			{
				m_faceTo = dir;
				m_onFaceTo = true;
			}
		}

		protected override void OnInteraction(string actorID)
		{
			base.OnInteraction(actorID);
			// An interaction clears the need to talk at once, so the quest sign goes away before
			// the dialog starts.
			needInteraction = false;
			UpdateQuestUI();
			ShowUI(false);

			// If no dialog-available event has arrived yet, senderID is sent as null.
			QHEvents.SendM2M_StartDialog(new QHEvents.StartDialogParams {
				heroID = actorID,
				senderID = m_senderID,
				npcIcon = "UI/Icons/" + _NPCIcon,
				npcID = loid,
				npcName = Localization.GetNPCName(_NPCName)
			});
		}

		public override void SelectForInteraction(bool select)
		{
			base.SelectForInteraction(select);
			UpdateQuestUI();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateQuestUI();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_questUI)
			{
				m_questUI.gameObject.SetActive(false);
			}
		}
		
		private void Update()
		{
			if (m_onFaceTo)
			{
				// The NPC turns at up to 8 radians per second of game time and keeps the length of
				// its current forward vector.
				var dir = Vector3.RotateTowards(transform.forward, m_faceTo,
					8f * GameTime.gameDeltaTime, 0f);
				transform.forward = dir;
				// Vector3 equality is approximate, so turning stops once the facing is close
				// enough to the target.
				if (dir == m_faceTo)
				{
					m_onFaceTo = false;
				}
			}
			UpdateDebugInfo();
		}

		private void UpdateQuestUI()
		{
			if (!m_questUI)
			{
				return;
			}
			if (selected)
			{
				m_questUI.gameObject.SetActive(false);
			}
			else
			{
				// activeSelf is checked because this also runs from OnEnable and Init, when the
				// object may be switched off.
				m_questUI.gameObject.SetActive(needInteraction && gameObject.activeSelf);
			}
		}

		private void UpdateDebugInfo()
		{
		}
	}
}
