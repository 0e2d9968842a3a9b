/*
 * Builds and refreshes the current hero's quick panel of item slots and skill slots. Init creates
 * the slots and subscribes to quick-panel change events. Those events and UpdateSlots only set a
 * flag, and Update acts on it at most once per frame through DoUpdateSlots. Items placed in slots
 * are sent back as SetQuickPanelItem events. Presses go to a set callback or, for items, become a
 * use request.
 */
using System;
using UnityEngine;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;

namespace rpg.ui
{
	public class QuickPanel : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _Slots;
		[SerializeField]
		private RectTransform _SkillSlots;
		[SerializeField]
		private RectTransform _DragParent;

		UISlot[] m_slots;
		UISkillSlot[] m_skillSlots;
		/// <summary>
		/// Dirty flag set by UpdateSlots and cleared by Update, so several change events in one
		/// frame cause a single refresh.
		/// </summary>
		bool m_updateSlots;


		public UISlot[] slots
		{
			get { return m_slots; }
		}

		public UISkillSlot[] skillSlots
		{
			get { return m_skillSlots; }
		}

		public Action<UISlot> onPressItem
		{
			private get; set;
		}

		public Action<int> onPressSkill
		{
			private get; set;
		}


		public void Init()
		{
			var hero = App.game.currentHero;
			if(_Slots)
			{
				// On-screen slot i matches quick panel index i, and GetSlotIndex and DoUpdateSlots
				// rely on that order.
				m_slots = new UISlot[hero.quickPanel.slotCount];
				for(var i = 0; i < hero.quickPanel.slotCount; ++i)
				{
					var slot = ObjectCreator.CreateSlot();
					slot.SetSlotType(UISlot.SlotType.QuickPanel);
					slot.onSetItem = OnSlotSetItem;
					slot.onPressItem = OnPressItem;
					slot.transform.SetParent(_Slots, false);
					m_slots[i] = slot;
				}
			}
			if(_SkillSlots)
			{
				m_skillSlots = new UISkillSlot[Hero.QUICK_SKILL_SLOT_COUNT];
				for(var i = 0; i < Hero.QUICK_SKILL_SLOT_COUNT; ++i)
				{
					var slot = ObjectCreator.CreateSkillSlot();
					slot.onPress = OnPressSkillSlot;
					slot.transform.SetParent(_SkillSlots, false);
					m_skillSlots[i] = slot;
				}
			}

			GameEvents.SubscribeForEvent<QuickPanel>(QHEventType.S2S_QuickPanelItemSet, this, (me, e) => 
			{
				if(e.receiver == App.game.currentHeroID)
				{
					me.UpdateSlots();
				}
			});
			GameEvents.SubscribeForEvent<QuickPanel>(QHEventType.S2S_QuickPanelSkillSet, this, (me, e) => 
			{
				if(e.receiver == App.game.currentHeroID)
				{
					me.UpdateSlots();
				}
			});
			UpdateSlots();
		}

		public void UpdateSlots()
		{
			m_updateSlots = true;
		}

		public int GetSlotIndex(UISlot slot)
		{
			return Array.IndexOf(m_slots, slot);
		}


		void DoUpdateSlots()
		{
			var qp = App.game.currentHero.quickPanel;
			if(m_slots != null)
			{
				for(var i = 0; i < m_slots.Length; ++i)
				{
					var entity = qp.GetItem(i);
					var qpSlot = m_slots[i];
					if(string.IsNullOrEmpty(entity))
					{
						qpSlot.ClearSlot();
					}
					else
					{
						var amount = App.game.currentHero.backpack.GetAmount(entity);
						// A new slot item is built only when the slot is empty or holds a
						// different instance. Otherwise only the amount is refreshed and the
						// existing UI object is kept.
						if(qpSlot.empty || qpSlot.item.gameItem.instanceID != entity)
						{
							var item = ObjectCreator.CreateSlotItem();
							item.Init(_DragParent, GameItemManager.CreateGameItem(entity), amount);
							qpSlot.ClearSlot();
							// If the slot rejects the new item, that item is destroyed instead of
							// kept.
							if(!qpSlot.SetItem(item))
							{
								ObjectHelper.Destroy(item, 0);
							}
						}
						else
						{
							qpSlot.item.SetAmount(amount);
						}
					}
				}
			}
			if(m_skillSlots != null)
			{
				var hero = App.game.currentHero;
				for(var i = 0; i < m_skillSlots.Length; ++i)
				{
					var slot = m_skillSlots[i];
					var skill = hero.GetQuickSkill(i);
					if(slot.empty || slot.skillType != skill)
					{
						slot.SetSkillType(skill);
					}
				}
			}
		}

		void Update()
		{
			if(m_updateSlots)
			{
				m_updateSlots = false;
				DoUpdateSlots();
			}
		}

		void OnSlotSetItem(UISlot slot)
		{
			// Missing or cleared slots send nothing. Otherwise the slot's index and item instance
			// ID are sent for the current hero.
			if(!slot || slot.empty) return;
			var i = GetSlotIndex(slot);
			QHEvents.SendS2S_SetQuickPanelItem(App.game.currentHeroID, new QHEvents.SetQuickPanelItemParams() {
				slot = i,
				enityID = slot.item.gameItem.instanceID
			});
		}

		void OnPressItem(UISlot slot)
		{
			if(onPressItem != null)
			{
				onPressItem(slot);
				return;
			}

			// Without a callback, pressing a filled slot sends a use request for that quick panel
			// index, with backpack false.
			if(slot.empty) return;
			var i = GetSlotIndex(slot);
			QHEvents.SendS2S_UseItem(App.game.currentHeroID, new QHEvents.UseItemParams()
			{
				slot = i,
				backpack = false
			});
		}

		void OnPressSkillSlot(UISkillSlot slot)
		{
			if(onPressSkill != null)
			{
				// Skill presses do nothing unless onPressSkill is set; the callback receives the
				// slot's index.
				var slotIndex = Array.IndexOf(m_skillSlots, slot);
				onPressSkill(slotIndex);
				return;
			}
		}
	}
}
