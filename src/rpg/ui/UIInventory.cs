/*
 * Shows the current hero's inventory window: stats, equipped hat and weapon, backpack slots, quest
 * items and up to four tasks. Init builds the slot objects once and subscribes to game events.
 * UpdateInventory then re-syncs every slot with the hero's data each time the window opens, or
 * when a matching event arrives while it is open, and keeps a slot's item view whenever it still
 * shows the same game item. Player actions such as drag swaps, drop, equip, unequip and use only
 * send S2S events carrying the hero ID and either an item instance ID or a backpack slot index.
 * The view refreshes when the resulting events come back. m_currentSlot, set when a backpack slot
 * is pressed, is what the item window and those actions act on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;
using rpg.game;
using static rpg.ui.HUD;
using pellavel.unity;

namespace rpg.ui
{
	public class UIInventory : Window
	{
		[SerializeField]
		private Text _LocationName;
        [SerializeField]
        private Image _HeroIcon;

        [SerializeField]
		private Text _Health;

		[SerializeField]
		private Text _Damage;

		[SerializeField]
		private Text _Armor;

		[SerializeField]
		private Slider _ExperienceProgress;

		[SerializeField]
		private Text _Experience;

		[SerializeField]
		private Text _HeroLevel;

		[SerializeField]
		private UISlot _HatSlot;

		[SerializeField]
		private UISlot _WeaponSlot;

		[SerializeField]
		private RectTransform _BackpackSlots;

		[SerializeField]
		private RectTransform _QuestSlots;

		[SerializeField]
		private RectTransform _SlotDragParent;

		[SerializeField]
		private ScrollRect _ScrollRect;

		[SerializeField]
		private TaskSlot _TaskSlotPrefab;

		[SerializeField]
		private RectTransform _TaskSlots;

		[SerializeField]
		private InventoryItemWindow _InventoryItemWindow;

		[SerializeField]
		private GameObject _InventoryItemWindowBack;

		[SerializeField]
		private QuickPanel _QuickPanel;

		[SerializeField]
		private AudioSource _ItemSlotDropSound;

		/// <summary>
		/// Fixed number of quest slots. UpdateInventory clears the slots beyond the quest item
		/// count and shows at most this many quest items.
		/// </summary>
		private const int QUEST_SLOT_COUNT = 6;
		/// <summary>
		/// Backpack slot views in creation order. A slot's index in this list is the backpack slot
		/// index sent with swap and use events, so the order must line up with hero.backpack.slots.
		/// </summary>
		private List<UISlot> m_inventorySlots = new List<UISlot>();
		private List<UISlot> m_questSlots = new List<UISlot>();
		private List<TaskSlot> m_taskSlots = new List<TaskSlot>();
		/// <summary>
		/// Backpack slot that was pressed last. It stays set after the item window closes, so Drop,
		/// Equip, Unequip and Use still target it.
		/// </summary>
		private UISlot m_currentSlot;
		/// <summary>
		/// True while the item window is shown. OnCancel and ManualUpdate route input to the window
		/// while it is set.
		/// </summary>
		private bool m_onItemWindow;
		/// <summary>
		/// Selected backpack slot object. HideInventoryItemWindow restores the selection to it, and
		/// ManualUpdate compares it with the current selection to detect moves.
		/// </summary>
		private GameObject m_focusedItem;
		private AutoScroll m_autoScroll;
		private NavigationBuilder m_navigation;

		/// <summary>
		/// Only readable inside the class; UpdateInventory shows at most the first four entries.
		/// </summary>
		public Task[] tasks { private get; set; }

		/// <summary>
		/// Must run before the window first opens, because OnOpenWindow uses m_navigation and
		/// UpdateInventory indexes the slot lists built here. Calling it again appends another set
		/// of backpack and quest slots and subscriptions.
		/// </summary>
		public void Init()
		{
			_LocationName.text = Localization.GetSubstitution(App.game.currentLocationID);
            // The hero icon is replaced only in coop; otherwise the sprite set on the Image is
            // kept.
            if (App.isCoop)
            {
                _HeroIcon.sprite = GameHelpers.LoadHeroFullIcon(App.coop.player.coopID);
            }

            Hero hero = App.game.currentHero;
			_HatSlot.Init (UISlot.SlotType.Hat);
			_HatSlot.SetItem (CreateItem (hero.hat));
			_WeaponSlot.Init (UISlot.SlotType.Weapon);
			_WeaponSlot.SetItem (CreateItem (hero.weapon));
			_HatSlot.onSwapItems = OnSwapItems;
			_WeaponSlot.onSwapItems = OnSwapItems;

			// One UI slot per backpack slot. These slots accept swaps and open the item window
			// when pressed.
			for(int i = 0; i < hero.backpack.slotCount; i++)
			{
				UISlot slot = ObjectCreator.CreateSlot();
				slot.name += i.ToString();
				slot.transform.SetParent(_BackpackSlots, false);
				slot.onSwapItems = OnSwapItems;
				slot.onPressItem = ShowInventoryItemWindow;
				m_inventorySlots.Add(slot);
			}

			for(int i = 0; i < QUEST_SLOT_COUNT; i++)
			{
				UISlot slot = ObjectCreator.CreateSlot();
				slot.name += i.ToString();
				slot.transform.SetParent(_QuestSlots, false);
				// Quest slots get no swap callback, and ShowInventoryItemWindow returns early for
				// them because they are not in m_inventorySlots.
				slot.onPressItem = ShowInventoryItemWindow;
				m_questSlots.Add(slot);
			}

			if(_ScrollRect)
			{
				m_autoScroll = new AutoScroll();
				m_autoScroll.Init(_ScrollRect, 0.2f, 0.8f, false);
			}

			m_navigation = new NavigationBuilder(_BackpackSlots.gameObject);
			// Matrix navigation uses the grid layout's constraint count as the row width, so
			// directional input moves through the backpack grid.
			m_navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Matrix, _BackpackSlots.GetComponent<GridLayoutGroup>().constraintCount);

			// Events addressed to the current hero go to OnGameEvent. The two type-based
			// subscriptions below filter on the receiver themselves and refresh only while the
			// window is open.
			GameEvents.SubscribeForReceiver(App.game.currentHeroID, this, (me, e) => me.OnGameEvent(e));
			GameEvents.SubscribeForEvent(QHEventType.S2S_BackpackSlotsSwapped, this, (me, e) => 
			{
				if(e.receiver == App.game.currentHeroID && me.open)
					me.UpdateInventory();
			});
			GameEvents.SubscribeForEvent(QHEventType.S2S_ItemModified, this, (me, e) =>
			{
				if(e.receiver == App.game.currentHeroID && me.open)
					me.UpdateInventory();
			});
		}

		/// <summary>
		/// Re-reads the current hero on every call. Task slots are destroyed and rebuilt each time,
		/// while equipment, backpack and quest slots keep their item views when the game item is
		/// unchanged.
		/// </summary>
		private void UpdateInventory()
		{
			Hero hero = App.game.currentHero;

			_Health.text = hero.maxHealth.ToString();
			_Damage.text = hero.fullDamage.ToString();
			_Armor.text = hero.fullArmor.ToString();

			int exp = hero.levelExperience;
            int maxExp = hero.GetNextLevelExperience();

            _ExperienceProgress.maxValue = maxExp;
			// The slider is clamped to its maximum while the text shows the raw value. For
			// example, 120 experience of 100 gives a full bar and the text "120/100".
			_ExperienceProgress.value = Mathf.Min(exp, maxExp);

            _Experience.text = exp + "/" + maxExp;

			_HeroLevel.text = hero.level.ToString();

			// Old task slots are removed first so that repeated refreshes don't pile them up.
			m_taskSlots.ForEach(s => ObjectHelper.Destroy(s, 0f));
			m_taskSlots.Clear();

			if (tasks != null)
			{
				// Shows at most four tasks: 6 tasks give 4 slots, and 2 tasks give 2.
				for (int i = 0; i < 4 && i < tasks.Length; i++)
				{
					Task task = tasks[i];
					TaskSlot s = Instantiate(_TaskSlotPrefab);
					string description = Localization.GetLocationText(task.descriptionID);
					s.SetText(description);
					s.SetProgress(task.progress);
					s.gameObject.SetActive(true);
					s.transform.SetParent(_TaskSlots, false);
					m_taskSlots.Add(s);
				}
			}

            // Three cases apply. With no hat the slot is cleared. A different hat replaces the
            // item view. The same hat only redraws its figures.
            if(!hero.hat)
			    _HatSlot.ClearSlot();
            else if(!_HatSlot.item || _HatSlot.item.gameItem != hero.hat)
            {
                _HatSlot.ClearSlot();
                _HatSlot.SetItem (CreateItem (hero.hat));
            }
            else
            {
                _HatSlot.item.UpdateItem();
            }

            if(!hero.weapon)
			    _WeaponSlot.ClearSlot();
            else if(!_WeaponSlot.item || _WeaponSlot.item.gameItem != hero.weapon)
            {
                _WeaponSlot.ClearSlot();
                _WeaponSlot.SetItem (CreateItem (hero.weapon));
            }
            else
            {
                _WeaponSlot.item.UpdateItem();
            }

            IBackpack backpack = hero.backpack;
            // The loop bound is the smaller of the two counts. With 12 backpack slots and 10 UI
            // slots, only the first 10 are synced.
            for(int i = 0, n = Mathf.Min(backpack.slots.Length, m_inventorySlots.Count); i < n; i++)
            {
                IBackpackSlot slot = backpack.slots[i];
                UISlot ui = m_inventorySlots[i];

                if(slot.empty)
                {
                    ui.ClearSlot();
                }
                else
                {
                    GameItem gi = slot.item;
                    if(!gi)
                    {
                        ui.ClearSlot();
                    }
                    else if(!ui.empty && ui.item.gameItem == gi)
                    {
                        ui.item.SetAmount(slot.amount);
                        UpdateSlotEquipment(ui);
                    }
                    else
                    {
                        ui.ClearSlot();
                        
                         UIItem item = CreateItem(gi, slot.amount);
                         ui.SetItem(item);
                        UpdateSlotEquipment(ui);
                    }
                }
            }

            // Quest items are item ID strings. A slot already showing that ID is skipped;
            // otherwise a fresh game item is created from the ID with amount 1. With 2 quest
            // items, slots 2 to 5 are cleared.
            string[] questItems = App.game.questGameItems;
            for(int i = 0; i < QUEST_SLOT_COUNT; i++)
            {
                UISlot slot = m_questSlots[i];
                if(i >= questItems.Length)
                {
                    slot.ClearSlot();
                }
                else
                {
                    string item = questItems[i];
                    if(!slot.empty && slot.item.gameItem.itemID == item)
                    {
                        continue;
                    }

                    slot.ClearSlot();
                    slot.SetItem(CreateItem(GameItemManager.CreateGameItem(item), 1));
                }
            }

            _QuickPanel.UpdateSlots();

            // If nothing is remembered yet and the event system has a backpack slot selected, that
            // slot becomes the focus for HideInventoryItemWindow to restore.
            if(!m_focusedItem && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
            {
                UISlot focusThis = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UISlot>();
                if(focusThis && m_inventorySlots.Contains(focusThis))
                {
                    m_focusedItem = focusThis.gameObject;
                }
            }
		}

        /// <summary>
        /// Opens only for non-empty slots of this window's backpack. It saves the current
        /// selection, then clears it so navigation input doesn't move between slots while the
        /// window is shown, and places the window at the slot.
        /// </summary>
        private void ShowInventoryItemWindow(UISlot slot)
        {
            if(slot.slotType != UISlot.SlotType.Inventory || slot.empty || !m_inventorySlots.Contains(slot))
            {
                return;
            }

            m_currentSlot = slot;

            SnapToSlot(slot);
            m_focusedItem = NavigationBuilder.selectedGameObject;
            NavigationBuilder.ClearSelection();
            _InventoryItemWindowBack.SetActive(true);
            _InventoryItemWindow.transform.AsRT().position = slot.transform.AsRT().position;
            _InventoryItemWindow.SetItem(slot.item);
            _InventoryItemWindow.Display(true);
            m_onItemWindow = true;
        }

        /// <summary>
        /// Also runs from OnCloseWindow and the event handlers when the window isn't shown; in
        /// every case it re-selects m_focusedItem.
        /// </summary>
        public void HideInventoryItemWindow()
        {
            _InventoryItemWindowBack.SetActive(false);
            _InventoryItemWindow.Display(false);
            m_onItemWindow = false;
            NavigationBuilder.Select(m_focusedItem);
        }

        /// <summary>
        /// Refreshes the content, then rebuilds navigation over the backpack grid and selects its
        /// first element.
        /// </summary>
        protected override void OnOpenWindow()
        {
            UpdateInventory();
            m_navigation.BuildNavigation(false);
            m_navigation.SelectFirst();
        }

        protected override void OnCloseWindow()
        {
            HideInventoryItemWindow();
        }

        /// <summary>
        /// The first cancel closes the item window and reports it as handled. Later cancels fall
        /// through to the base window.
        /// </summary>
        public override bool OnCancel()
        {
            if(m_onItemWindow)
            {
                HideInventoryItemWindow();
                return true;
            }

            return base.OnCancel();
        }

		/// <summary>
		/// Applies scroll input every frame, clamped to 0..1; for example, a position of 0.9 plus
		/// 0.3 gives 1. When no item window is active, a selection that moves to another backpack
		/// slot is remembered and scrolled into view.
		/// </summary>
		public override void ManualUpdate(float dt)
		{
			if(_ScrollRect)
            {
                float vScroll = GameInput.verticalScroll.value * _ScrollRect.scrollSensitivity;
                _ScrollRect.verticalNormalizedPosition = Mathf.Clamp01(_ScrollRect.verticalNormalizedPosition + vScroll);
            }

            if(m_onItemWindow)
            {
                _InventoryItemWindow.ManualUpdate();
            }
            else if(!_InventoryItemWindow.active)
            {
                if(NavigationBuilder.selectedGameObject && m_focusedItem != NavigationBuilder.selectedGameObject)
                {
                    UISlot selected = NavigationBuilder.selectedGameObject.GetComponent<UISlot>();
                    if(selected && m_inventorySlots.Contains(selected))
                    {
                        m_focusedItem = NavigationBuilder.selectedGameObject;
                        SnapToSlot(selected);
                    }
                }

                if(m_autoScroll != null)
                {
                    m_autoScroll.Update(dt);
                }
            }
        }

        /// <summary>
        /// Acts only on backpack slots and identifies the item by its instance ID.
        /// </summary>
        public void Drop()
        {
            if(!m_currentSlot || m_currentSlot.empty || m_currentSlot.slotType != UISlot.SlotType.Inventory)
            {
                return;
            }

            QHEvents.SendS2S_DropFromBackpack(App.game.currentHeroID, m_currentSlot.item.gameItem.instanceID);
        }

        public void Equip()
        {
            if(m_currentSlot && !m_currentSlot.empty)
            {
                QHEvents.SendS2S_EquipItem(App.game.currentHeroID, m_currentSlot.item.gameItem.instanceID);
            }
        }

        public void Unequip()
        {
            if(m_currentSlot && !m_currentSlot.empty)
            {
                QHEvents.SendS2S_UnequipItem(App.game.currentHeroID, m_currentSlot.item.gameItem.instanceID);
            }
        }

        /// <summary>
        /// Unlike Drop and Equip, Use identifies the item by its backpack slot index, flagged with
        /// backpack = true.
        /// </summary>
        public void Use()
        {
            if(!m_currentSlot || m_currentSlot.empty)
            {
                return;
            }

            QHEvents.SendS2S_UseItem(App.game.currentHeroID, new QHEvents.UseItemParams(){slot = GetSlotIndex(m_currentSlot), backpack = true});
        }

        //NETWORK
		private void OnGameEvent(IEvent e)
		{
			// Events are ignored while the window is closed, and OnOpenWindow refreshes everything
			// anyway.
			if(!open)
				return;
			
			switch(e.eventType)
			{
				// After equipping, the view is refreshed and the item window is closed.
				case QHEventType.S2S_ItemEquipped:
                    UpdateInventory();
                    HideInventoryItemWindow();
					break;
				// Refreshes the view and the window's item, then runs the window's use handling.
				// An open window closes if the hero is dead or HasItem is false for the event's
				// string payload. An Explosion use type closes the whole inventory.
				case QHEventType.S2S_ItemUsed:
				{
					UpdateInventory();
                    if(m_onItemWindow && m_currentSlot.item)
					    _InventoryItemWindow.SetItem(m_currentSlot.item);
                    
                    _InventoryItemWindow.OnUse();
                    if(m_onItemWindow)
                    {
                        if(!App.game.currentHero.backpack.HasItem(e.asString) || !App.game.currentHero.alive)
                        {
                            HideInventoryItemWindow();
                            break;
                        }
                        switch(_InventoryItemWindow.useType)
                        {
                            case InventoryItemWindow.UseType.Explosion:
                                HideInventoryItemWindow();
                                CloseWindow();
                                break;
                        }
                    }
					break;
				}
				case QHEventType.S2S_BackpackSlotsSwapped:
				    UpdateInventory();
					break;
                // Reacts only when the taken instance is the item in m_currentSlot. The window
                // closes once the backpack no longer holds that instance.
                case QHEventType.S2S_TakenFromBackpack:
                {
                    if(!m_currentSlot || m_currentSlot.empty || m_currentSlot.item.gameItem.instanceID != e.As<QHEvents.TakeFromBackpackParams>().entityID)
                        break;

                    UpdateInventory();
                    var bpItemEvent = e.As<QHEvents.TakeFromBackpackParams>();
                    if(!App.game.currentHero.backpack.HasItem(bpItemEvent.entityID))
                        HideInventoryItemWindow();

                    break;
                }
			}
		}

        /// <summary>
        /// Equipment is shown with an amount of 1.
        /// </summary>
        private UIItem CreateItem(GameItem gi)
        {
            return CreateItem(gi, 1);
        }

        /// <summary>
        /// Returns null when there is no item. Otherwise it returns a new view whose drag parent is
        /// _SlotDragParent.
        /// </summary>
        private UIItem CreateItem(GameItem gi, int amount)
        {
            if(!gi)
            {
                return null;
            }

            UIItem item = ObjectCreator.CreateSlotItem();
            item.Init(_SlotDragParent, gi, amount);
            return item;
        }

        /// <summary>
        /// A missing slot only triggers a refresh that redraws the old state. A drop between two
        /// equipment slots is ignored. Two backpack slots send a swap by index. A backpack and an
        /// equipment slot send an equip request for the backpack item.
        /// </summary>
        private void OnSwapItems(UISlot slot1, UISlot slot2)
        {
            if(!slot1 || !slot2)
            {
                UpdateInventory();
                return;
            }

            if(slot1.slotType != UISlot.SlotType.Inventory && slot2.slotType != UISlot.SlotType.Inventory)
            {
                return;
            }

            if(slot1.slotType == UISlot.SlotType.Inventory && slot2.slotType == UISlot.SlotType.Inventory)
            {
                QHEvents.SendS2S_SwapBackpackSlots(App.game.currentHeroID, new QHEvents.SwapBackpackSlotsParams()
                    {
                        slot1 = GetSlotIndex(slot1),
                        slot2 = GetSlotIndex(slot2)
                    });
                _ItemSlotDropSound.Play();
            }
            else
            {
                UISlot inventorySlot = slot1.slotType == UISlot.SlotType.Inventory ? slot1 : slot2;
                UISlot equipmentSlot = slot1.slotType != UISlot.SlotType.Inventory ? slot1 : slot2;
                // The weapon and hat cases send the same equip event; the event itself does not
                // name the target slot.
                switch(equipmentSlot.slotType)
                {
                    case UISlot.SlotType.Weapon:
                        QHEvents.SendS2S_EquipItem(App.game.currentHeroID, inventorySlot.item.gameItem.instanceID);
                        _ItemSlotDropSound.Play();
                        break;
                    case UISlot.SlotType.Hat:
                        QHEvents.SendS2S_EquipItem(App.game.currentHeroID, inventorySlot.item.gameItem.instanceID);
                        _ItemSlotDropSound.Play();
                        break;
                }
            }
        }

        /// <summary>
        /// Marks a backpack slot as equipped when its game item is the very object the hero has as
        /// weapon or hat. All other item types are never marked.
        /// </summary>
        private void UpdateSlotEquipment(UISlot slot)
        {
            if(slot.empty)
            {
                return;
            }

            GameItem gi = slot.item.gameItem;
            switch(gi.type)
            {
                case GameItem.Type.Weapon:
                    slot.SetEquipped(App.game.currentHero.weapon == gi);
                    break;
                case GameItem.Type.Hat:
                    slot.SetEquipped(App.game.currentHero.hat == gi);
                    break;
                default:
                    slot.SetEquipped(false);
                    break;
            }
        }

        private void SnapToSlot(UISlot slot)
        {
            if(m_autoScroll != null)
            {
                m_autoScroll.ScrollTo(slot.transform);
            }
        }

        /// <summary>
        /// Returns -1 for slots outside the backpack list.
        /// </summary>
        private int GetSlotIndex(UISlot slot)
        {
            return m_inventorySlots.IndexOf(slot);
        }
	}
}
