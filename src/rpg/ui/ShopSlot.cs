/*
 * One shop row showing an item, its level requirement, its prices and a buy, sell or upgrade
 * button. Init stores the item, mode and callback, creates the item's UI slot, then builds the
 * price entries and refreshes the display. UpdatePrice and UpdateSlot can be called again later to
 * rebuild prices or refresh state. Buy, Sell, Upgrade and DoAction all invoke the same callback
 * with this slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using pellavel.store;
using rpg.game;
using rpg.gameitem;

namespace rpg.ui
{
	public class ShopSlot : MonoBehaviour
	{
		[Serializable]
		class Currency
		{
			public string _ResourceID;
			public RectTransform _Panel;
			public Text _Price;
			public Image _Icon;
		}

		[SerializeField]
		private Text _Name;
		[SerializeField]
		private Text _HeroLevel;
		[SerializeField]
		private RectTransform _Prices;
		[SerializeField]
		private RectTransform _ItemSlot;
		[SerializeField]
		private Text _ItemAmount;
		[SerializeField]
		private Toggle _SelectionToggle; 
		[SerializeField]
		private Button _BuyButton;  
		[SerializeField]
		private Button _SellButton;
		[SerializeField]
		private Button _UpgradeButton;
		[SerializeField]
		private Color _EnoughColor;
		[SerializeField]
		private Color _InsufficientColor;
		[SerializeField]
		private GameObject _MaxUpgradeLevel;
		[SerializeField]
		private AutoEffect _UpgradeEffect;
		[SerializeField]
		private Transform _UpgradeEffectPoint;

		public enum Mode
		{
			Buy,
			Sell,
			Upgrade
		}

		Action<ShopSlot> m_action;
		UISlot m_slot;
		/// <summary>
		/// Price entries currently shown under _Prices; UpdatePrice rebuilds them.
		/// </summary>
		List<UIItemPrice> m_prices = new List<UIItemPrice>();


		public GameItem gameItem
		{
			get; private set;
		}

		public IStorePrice price
		{
			get; private set;
		}

		public Mode mode
		{
			get; private set;
		}

		public UnityEngine.UI.Navigation navigation
		{
			get { return _SelectionToggle.navigation; }
		}


		public void Init(GameItem g, Action<ShopSlot> action, ToggleGroup group, IPrice price, Mode mode)
		{
			gameItem = g;
			m_action = action;
			_SelectionToggle.group = group;
			this.mode = mode;

			var item = ObjectCreator.CreateSlotItem();
			item.Init(null, gameItem, 1);

			m_slot = ObjectCreator.CreateSlot();
			m_slot.SetSlotType(UISlot.SlotType.Shop);
			m_slot.SetItem(item);
			m_slot.transform.SetParent(_ItemSlot, false);

			UpdatePrice(price);
			UpdateSlot();
		}

		public void UpdatePrice(IPrice _price)
		{
			// A price that is not an IStorePrice counts as no price. The row then has no entries,
			// so UpdateSlot leaves buy and upgrade disabled.
			price = _price as IStorePrice;
			// Old entries are destroyed before new ones are built, so repeated calls do not stack
			// prices.
			m_prices.ForEach(p => ObjectHelper.Destroy(p, 0));
			m_prices.Clear();
			if(price == null)
			{
				return;
			}

			var sellMode = mode == Mode.Sell;
			foreach(var p in price.prices)
			{
				var ip = ObjectCreator.CreateItemPrice();
				var g = GameItemManager.CreateGameItem(p.itemID);
				// Price items whose ID yields no game item are skipped.
				if(!g)
				{
					continue;
				}
				ip.Init(g, p.amount, sellMode);
				ip.transform.SetParent(_Prices, false);
				m_prices.Add(ip);
			}
		}

		public void UpdateSlot()
		{
			_BuyButton.interactable = false;
			_BuyButton.gameObject.SetActive(mode == Mode.Buy);
			_SellButton.gameObject.SetActive(mode == Mode.Sell);
			_UpgradeButton.gameObject.SetActive(mode == Mode.Upgrade);

			if(m_slot)
			{
				m_slot.item.UpdateItem();
			}
			_Name.text = gameItem.title;
			_HeroLevel.text = gameItem.minHeroLevel.ToString();
			var upgradable = gameItem is UpgradableGameItem;
			// The owned amount shows only in sell mode and never for upgradable items.
			_ItemAmount.gameObject.SetActive(mode == Mode.Sell && !upgradable);
			if(!upgradable)
			{
				_ItemAmount.text = App.game.currentHero.backpack.GetAmount(gameItem).ToString();
			}

			m_prices.ForEach(p => p.UpdatePrice());
			// An action is allowed only when there is at least one price and every price is
			// affordable. For example, two prices with one of them short disables buy and upgrade.
			var valid = m_prices.Count > 0 && m_prices.All(p => p.enough);
			_BuyButton.interactable = valid;
			_UpgradeButton.interactable = valid;

			var upItem = gameItem as UpgradableGameItem;
			// The max-level marker shows when the upgrade index is the last one, for example index
			// 2 with a count of 3.
			_MaxUpgradeLevel.SetActive(upItem && upItem.upgradeIndex + 1 == upItem.upgradeCount);
		}

		public void CreateUpgradeEffect()
		{
			AutoEffect.Create(_UpgradeEffect, _UpgradeEffectPoint, _UpgradeEffectPoint);
		}

		public void Buy()
		{
			if(m_action != null) m_action(this);
		}

		public void Sell()
		{
			if(m_action != null) m_action(this);
		}

		public void Upgrade()
		{
			if(m_action != null) m_action(this);
		}

		public void DoAction()
		{
			if(m_action != null) m_action(this);
		}

		public Vector3 GetItemPos()
		{
			return _ItemSlot.position;
		}

		/// <summary>
		/// Maps the four known currency IDs to indexes 0 to 3 in m_prices, counted in the order
		/// UpdatePrice added the entries. Unknown IDs, or too few entries, return Vector3.zero. For
		/// example, item_wood with only two prices gives zero.
		/// </summary>
		public Vector3 GetCurrencyPos(string currencyID)
		{
			int i;
			switch(currencyID)
			{
				case "item_sc":
					i = 0;
					break;
				
				case "item_hc":
					i = 1;
					break;

				case "item_wood":
					i = 2;
					break;

				case "item_stone":
					i = 3;
					break;

				default:
					return Vector3.zero;
			}

			if(i >= m_prices.Count)
			{
				return Vector3.zero;
			}
			return m_prices[i].currencyPos;
		}
	}
}
