/*
 * Shows one inventory item, its stats and its possible actions, and drives gamepad navigation
 * between those actions. SetItem must run first: it hides every widget, then turns on only those
 * that suit the item's type, and it stores the item for later quick-panel clicks. Display reads
 * which buttons SetItem left active to choose the first selection. ManualUpdate polls the
 * quick-panel keys only while the window is open. Clicking a quick-panel slot sends an event that
 * puts the item in that slot, or clears the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;
using UnityEngine.Serialization;
using rpg.game;
using pellavel.unity;

// Displays information of an item and its applicable actions (Equip/Unequip, Use, Drop, Quick panel)
namespace rpg.ui
{
	public class InventoryItemWindow : MonoBehaviour
	{
		/// <summary>
		/// SetItem sets this; OnUse acts only on Heal, and the other values only mark what kind of
		/// item is shown.
		/// </summary>
		public enum UseType
		{
			None,
			Heal,
			Poison,
			Explosion
		}

		#pragma warning disable 649
		[SerializeField] Image _ArmorIcon;
		[SerializeField] Text _ArmorValue;
		[SerializeField] Image _DamageIcon;
		[SerializeField] Text _DamageValue;
		[SerializeField] Image _ItemIcon;
		[SerializeField] Text _ItemName;
		[SerializeField] Text _ItemAmount;
		[SerializeField] Button _EquipButton;
		[SerializeField] Button _UnequipButton;
		[SerializeField] Button _DropButton;
		[SerializeField] Button _UseButton;
		[SerializeField] Text _UseValue;
		[SerializeField] GameObject _Heal;
		[SerializeField] Slider _HealthBar;
		[SerializeField] Text _HealthValue;
		[SerializeField] AutoEffect _HealEffectPrefab;
		[SerializeField] AudioSource _OpenSound;
		[SerializeField] AudioSource _CloseSound;
		[SerializeField] AudioSource _SetItemSound;
		[SerializeField] Animator _Animator;
		[SerializeField] QuickPanel _QuickPanel;
		#pragma warning restore 649

		public UseType useType {get;private set;}
		/// <summary>
		/// Reads layer 0's current state, so this turns true only once the "On" state is current,
		/// not as soon as Display(true) sets the flag.
		/// </summary>
		public bool active {get{return _Animator.GetCurrentAnimatorStateInfo(0).IsName("On");}}

		/// <summary>
		/// Set by SetItem and read by OnQuickPanelSlot, which needs SetItem to have run first.
		/// </summary>
		UIItem m_item;

		// Unity

		void Awake()
		{
			// Routes every quick-panel slot press to OnQuickPanelSlot.
			_QuickPanel.onPressItem = OnQuickPanelSlot;
			_QuickPanel.Init();
		}
		
		/// <summary>
		/// On open, selection goes to the first active button in the order Equip, Unequip, Use,
		/// Drop, so the choice follows the last SetItem call.
		/// </summary>
		public void Display(bool display)
		{
			_Animator.SetBool("display", display);
			if (display)
			{
				_OpenSound.Play();

				if (_EquipButton.gameObject.activeSelf)
				{
					NavigationBuilder.Select(_EquipButton.gameObject);
				}
				else if (_UnequipButton.gameObject.activeSelf)
				{
					NavigationBuilder.Select(_UnequipButton.gameObject);
				}
				else if (_UseButton.gameObject.activeSelf)
				{
					NavigationBuilder.Select(_UseButton.gameObject);
				}
				else
				{
					NavigationBuilder.Select(_DropButton.gameObject);
				}
			}
			else
			{
				_CloseSound.Play();
			}
		}

		public void OnUse()
		{
			switch (useType)
			{
			case UseType.Heal:
				// The effect is spawned under the window and then detached with its world position
				// kept, so it no longer moves with the window's hierarchy.
				AutoEffect e = AutoEffect.Create(_HealEffectPrefab, null, transform);
				if (e)
				{
					e.transform.SetParent(null);
				}
				break;
			}
		}

		public void SetItem(UIItem item)
		{
			m_item = item;
			// Item types with no use keep None.
			useType = UseType.None;

			bool isEquippable = item.gameItem.type == GameItem.Type.Weapon || item.gameItem.type == GameItem.Type.Hat;
			bool isQuestItem = Game.IsQuestItem(item.gameItem);

			_ItemIcon.sprite = item.icon;
			// Everything starts hidden and the type switch below turns widgets back on; Equip and
			// Unequip both start shown for equippables, and the switch then leaves only one of
			// them.
			_ArmorIcon.gameObject.SetActive(false);
			_ArmorValue.gameObject.SetActive(false);
			_DamageIcon.gameObject.SetActive(false);
			_DamageValue.gameObject.SetActive(false);
			_Heal.SetActive(false);
			_UseButton.gameObject.SetActive(false);
			_UseValue.gameObject.SetActive(false);
			_EquipButton.gameObject.SetActive(isEquippable);
			_UnequipButton.gameObject.SetActive(isEquippable);
			// Quest items can't be dropped.
			_DropButton.gameObject.SetActive(!isQuestItem);
			_QuickPanel.gameObject.SetActive(false);

			_ItemName.text = item.gameItem.title;
			// The amount label shows only for stacks of two or more.
			_ItemAmount.gameObject.SetActive(item.amount > 1);
			_ItemAmount.text = item.amount.ToString();

			switch (item.gameItem.type)
			{
			case GameItem.Type.Weapon:
				_DamageIcon.gameObject.SetActive(true);
				_DamageValue.gameObject.SetActive(true);
				_DamageValue.text = item.gameItem.asWeapon.weaponParams.damage.ToString();
				
				// Reference comparison with the hero's equipped weapon: equipped shows Unequip,
				// otherwise Equip.
				bool isWeaponEquipped = App.game.currentHero.weapon == item.gameItem.asWeapon;
				_EquipButton.gameObject.SetActive(!isWeaponEquipped);
				_UnequipButton.gameObject.SetActive(isWeaponEquipped);
				break;

			case GameItem.Type.Hat:
				_ArmorIcon.gameObject.SetActive(true);
				_ArmorValue.gameObject.SetActive(true);
				_ArmorValue.text = item.gameItem.asHat.armor.ToString();
				
				bool isHatEquipped = App.game.currentHero.hat == item.gameItem.asHat;
				_EquipButton.gameObject.SetActive(!isHatEquipped);
				_UnequipButton.gameObject.SetActive(isHatEquipped);
				break;

			case GameItem.Type.Item:
				Item gameItem = item.gameItem.asItem;
				// An itemType that matches neither case leaves useType None and the Use button and
				// quick panel hidden.
				switch (gameItem.itemType)
				{
					case "heal":
						ShowHeal(gameItem.itemValue);
						// Example: itemValue 25 gives Heal; -10 or 0 gives Poison.
						useType = gameItem.itemValue > 0 ? UseType.Heal : UseType.Poison;
						_QuickPanel.gameObject.SetActive(true);
						break;

					case "explode":
						useType = UseType.Explosion;
						_UseButton.gameObject.SetActive(true);
						_QuickPanel.gameObject.SetActive(true);
						break;
				}
				break;
			}

			// Priority Use, then Equip, then Unequip; this button is the left end of the top row.
			Button firstInRow; // used to navigate from right to left with down stick/key
			if (_UseButton.gameObject.activeSelf)
			{
				firstInRow = _UseButton;
			}
			else if (_EquipButton.gameObject.activeSelf)
			{
				firstInRow = _EquipButton;
			}
			else
			{
				firstInRow = _UnequipButton;
			}

			// Stays null for non-items, so pressing down from the top row goes nowhere.
			Button quickPanelSlot1 = null;
			if (item.gameItem.type == GameItem.Type.Item) // show quick item panel only for items
			{
				// Needs the quick panel to have at least four slots.
				quickPanelSlot1 = _QuickPanel.slots[0].button;
				Button quickPanelSlot2 = _QuickPanel.slots[1].button;
				Button quickPanelSlot3 = _QuickPanel.slots[2].button;
				Button quickPanelSlot4 = _QuickPanel.slots[3].button;

				// Up from any slot returns to firstInRow; left and right chain slots 1 to 4 and
				// stop at the ends.
				quickPanelSlot1.navigation = new Navigation() {mode = Navigation.Mode.Explicit, selectOnUp = firstInRow, selectOnRight = quickPanelSlot2};
	            quickPanelSlot2.navigation = new Navigation() {mode = Navigation.Mode.Explicit, selectOnUp = firstInRow, selectOnLeft = quickPanelSlot1, selectOnRight = quickPanelSlot3};
	            quickPanelSlot3.navigation = new Navigation() {mode = Navigation.Mode.Explicit, selectOnUp = firstInRow, selectOnLeft = quickPanelSlot2, selectOnRight = quickPanelSlot4};
	            quickPanelSlot4.navigation = new Navigation() {mode = Navigation.Mode.Explicit, selectOnUp = firstInRow, selectOnLeft = quickPanelSlot3};
			}

			firstInRow.navigation = new Navigation() {mode = Navigation.Mode.Explicit, selectOnDown = quickPanelSlot1, selectOnRight = _DropButton};
			_DropButton.navigation = new Navigation() {mode = Navigation.Mode.Explicit, selectOnDown = quickPanelSlot1, selectOnLeft = firstInRow};
		}

		public void ManualUpdate()
		{
			// Keys 1 to 4 press slots 0 to 3, and several can fire in the same call.
			if (active && _QuickPanel.gameObject.activeSelf)
			{
				if (GameInput.quickPanel1.down)
				{
					_QuickPanel.slots[0].PressButton();
				}
				if (GameInput.quickPanel2.down)
				{
					_QuickPanel.slots[1].PressButton();
				}
				if (GameInput.quickPanel3.down)
				{
					_QuickPanel.slots[2].PressButton();
				}
				if (GameInput.quickPanel4.down)
				{
					_QuickPanel.slots[3].PressButton();
				}
			}
		}

		// Private

		void ShowHeal(int healValue)
		{
			bool isPoison = healValue < 0;
			// Example: 500 shows its number; 999999 or -1000 hides it.
			bool showValue = Mathf.Abs(healValue) < 1000; // don't show 999999

			_UseButton.gameObject.SetActive(true);
			_UseValue.text = healValue.ToString();
			_UseValue.gameObject.SetActive(showValue);
			// Zero counts as healing here, so the heal panel shows.
			_Heal.SetActive(!isPoison);
			_HealthBar.minValue = 0;
			// The bar and label show the hero's uiHealth against maxHealth.
			_HealthBar.maxValue = App.game.currentHero.maxHealth;
			_HealthBar.value = App.game.currentHero.uiHealth;
			_HealthValue.text = App.game.currentHero.uiHealth.ToString();
		}

		void OnQuickPanelSlot(UISlot slot)
		{
			if (_SetItemSound)
			{
				_SetItemSound.Play();
			}
			int slotIndex = _QuickPanel.GetSlotIndex(slot);
			string itemID = m_item.gameItem.instanceID;
			// Pressing the slot that already holds this item clears it, because a null ID is sent.
			if (App.game.currentHero.quickPanel.GetItem(slotIndex) == itemID) // if slot already has the item, remove it from slot
			{
				itemID = null;
			}
			// The slot change is sent as an event and not written to the quick panel here.
			QHEvents.SendS2S_SetQuickPanelItem(App.game.currentHeroID, new QHEvents.SetQuickPanelItemParams(){slot=slotIndex,enityID=itemID});
		}
	}
}
