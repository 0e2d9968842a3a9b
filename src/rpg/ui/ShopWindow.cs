/*
 * Runs an NPC shop window with buy, sell and upgrade tabs, each a scroll list of ShopSlot rows
 * with its own keyboard/gamepad navigation and auto-scroll. Reset rebuilds every tab from the
 * shop's item list and the current hero's backpack. A slot's action only sends a server request
 * and remembers the slot as its tab's active slot; the matching S2S event handler then reads that
 * slot to refresh rows and launch icon-flight animations. Update advances those animations,
 * credits the currency panel as each icon lands, and drives selection, submit and tab switching.
 * Every created object goes into one destroy list that Clear empties on reset and on close.
 */
using UnityEngine;
using System.Collections.Generic;
using pellavel;
using pellavel.unity;
using pellavel.store;
using rpg.ui;
using rpg.game;
using rpg.gameitem;
using UnityEngine.UI;
using System.Linq;

namespace rpg.ui
{
    public class ShopWindow : Window
    {
        /// <summary>
        /// Inspector-tuned timing and shape of the icons that fly from a slot to the backpack or
        /// currency panel after a trade.
        /// </summary>
        [System.Serializable]
        public class ResourceAnimParams
        {
            public AudioSource _Sound;
            /// <summary>
            /// Upper bound of the random sideways wobble amplitude, in the fly-effect parent's
            /// local units.
            /// </summary>
            public float _Amp = 100.0f;
            /// <summary>
            /// Multiplier turning animation time into wobble phase, so it sets how fast icons sway.
            /// </summary>
            public float _TimeScale = 3.0f;
            /// <summary>
            /// Animation time an icon needs to land; progress k is t divided by this.
            /// </summary>
            public float _Time = 1.0f;
            /// <summary>
            /// Stagger between consecutive icons of one burst; icon i waits Delay * (iterations - i
            /// - 1).
            /// </summary>
            public float _Delay = 0.02f;
            /// <summary>
            /// Slowest fraction of real time an icon advances at; its speed swings between this and
            /// 1.
            /// </summary>
            public float _TimePhase = 0.2f;
            public float _TimePhaseScale = 1.5f;
            /// <summary>
            /// Duration passed to the currency panel when a landed icon adds its amount.
            /// </summary>
            public float _ResourceSpinTime = 0.5f;
        }

        [SerializeField]
        private ScrollRect _BuyScrollRect;
        [SerializeField]
        private RectTransform _BuySlots;
        [SerializeField]
        private Toggle _BuyToggle;
        [SerializeField]
        private ScrollRect _SellScrollRect;
        [SerializeField]
        private RectTransform _SellSlots;
        [SerializeField]
        private Toggle _SellToggle;
        [SerializeField]
        private ScrollRect _UpgradeScrollRect;
        [SerializeField]
        private RectTransform _UpgradeSlots;
        [SerializeField]
        private Toggle _UpgradeToggle;
        [SerializeField]
        private RectTransform _NPCIcon;
        [SerializeField]
        private Text _NPCName;
        [SerializeField]
        private ToggleGroup _SlotGroup;
        [SerializeField]
        private CurrencyPanel _CurrencyPanel;
        [SerializeField]
        private ResourceAnimParams _ResourceAnimParams;
        [SerializeField]
        private RectTransform _FlyEffectParent;
        [SerializeField]
        private RectTransform _BackpackFlyPoint;

        /// <summary>
        /// Shop name sent with sell requests and used to compute sell prices.
        /// </summary>
        private string m_shopName;
        /// <summary>
        /// Camera used to turn world positions into fly-effect local coordinates.
        /// </summary>
        private Camera m_camera;
        /// <summary>
        /// Tab toggles in left-to-right order; tab switching walks this array.
        /// </summary>
        private Toggle[] m_toggles;
        /// <summary>
        /// Slots, NPC icon and flying icons created since the last Clear, destroyed together by
        /// Clear.
        /// </summary>
        private List<Component> m_toDestroy = new List<Component>();

        /// <summary>
        /// Per-tab state; activeSlot is set when a request is sent and read by the matching server
        /// event handler.
        /// </summary>
        private class Tab
        {
            public ShopSlot activeSlot;
            public NavigationBuilder navigation;
            public AutoScroll autoScroll = new AutoScroll();
        }
        private Tab m_buy = new Tab();
        private Tab m_sell = new Tab();
        private Tab m_upgrade = new Tab();

        /// <summary>
        /// One flying icon; t is animation time, negative while it waits for its stagger delay.
        /// </summary>
        private class ResourceAnim
        {
            public Transform obj;
            public Vector3 fromPos;
            public Vector3 to;
            public Vector3 ampDir;
            public float t;
            public float phase;
            public float timePhase;
            public float amp;
            public string resourceID;
            public int resourceAmount;
        }
        private List<ResourceAnim> m_anims = new List<ResourceAnim>();

        /// <summary>
        /// Subscribes to the three server results; each handler ignores events for other heroes or
        /// while the window is closed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GameEvents.SubscribeForEvent(QHEventType.S2S_ItemBought, this, (me, e) => me.OnItemBought(e));
            GameEvents.SubscribeForEvent(QHEventType.S2S_ItemSold, this, (me, e) => me.OnItemSold(e));
            GameEvents.SubscribeForEvent(QHEventType.S2S_ItemUpgraded, this, (me, e) => me.OnItemUpgraded(e));
        }

        /// <summary>
        /// Clear runs first so slots and icons from a previous shop are destroyed before new ones
        /// are built.
        /// </summary>
        public void Reset(string shopName, string[] items, string npcName, string npcIcon, bool allowUpgrade, bool allowSell, Camera camera)
        {
            m_shopName = shopName;
            m_camera = camera;
            Clear();

            // Order matters: tabLeft/tabRight step through this array by index.
            m_toggles = new Toggle[] { _BuyToggle, _SellToggle, _UpgradeToggle };

            npcIcon = "UI/Icons/" + npcIcon + "_full";
            m_toDestroy.Add(GameHelpers.LoadUIIcon(npcIcon, _NPCIcon));
            _NPCName.text = npcName;

            // If a tab about to be hidden is the active one, the buy tab is switched on first so
            // some visible tab stays selected.
            if (!allowUpgrade && _UpgradeToggle.isOn)
                _BuyToggle.isOn = true;
            _UpgradeToggle.gameObject.SetActive(allowUpgrade);
            if (!allowSell && _SellToggle.isOn)
                _BuyToggle.isOn = true;
            _SellToggle.gameObject.SetActive(allowSell);

            // Upgradable items whose minHeroLevel exceeds the hero's level are left out of the buy
            // list.
            int heroLevel = App.game.currentHero.level;
            foreach (var item in items)
            {
                var g = Shop.GetStoreGameItem(item) as UpgradableGameItem;
                if (g != null && g.minHeroLevel > heroLevel)
                    continue;
                CreateShopSlot(item, ShopSlot.Mode.Buy, BuyItem, _BuySlots);
            }
            _BuyScrollRect.verticalNormalizedPosition = 1;
            m_buy.navigation = new NavigationBuilder(_BuySlots.gameObject);
            m_buy.navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Vertical);
            m_buy.navigation.BuildNavigation();
            if (_BuyToggle.isOn)
                m_buy.navigation.SelectFirst();
            m_buy.autoScroll.Init(_BuyScrollRect, 0.2f, 0.8f, true);

            // Sell rows come from the backpack, skipping empty slots, quest items and the equipped
            // weapon and hat.
            if (allowSell)
            {
                foreach (var slot in App.game.currentHero.backpack.slots)
                {
                    if (slot.empty || Game.IsQuestItem(slot.item))
                        continue;
                    if (App.game.currentHero.weapon == slot.item || App.game.currentHero.hat == slot.item)
                        continue;
                    CreateShopSlot(slot.item, ShopSlot.Mode.Sell, SellItem, _SellSlots);
                }
                m_sell.navigation = new NavigationBuilder(_SellSlots.gameObject);
                m_sell.navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Vertical);
                m_sell.navigation.BuildNavigation();
                if (_SellToggle.isOn)
                    m_sell.navigation.SelectFirst();
                m_sell.autoScroll.Init(_SellScrollRect, 0.2f, 0.8f, true);
            }
            if (allowUpgrade)
            {
                foreach (var slot in App.game.currentHero.backpack.slots)
                {
                    // An item gets an upgrade row only if it is upgradable and its itemID appears
                    // in this shop's item list.
                    if (slot.empty || System.Array.IndexOf(items, slot.item.itemID) == -1 || !(slot.item is UpgradableGameItem))
                        continue;
                    CreateShopSlot(slot.item, ShopSlot.Mode.Upgrade, UpgradeItem, _UpgradeSlots);
                }
                m_upgrade.navigation = new NavigationBuilder(_UpgradeSlots.gameObject);
                m_upgrade.navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Vertical);
                m_upgrade.navigation.BuildNavigation();
                if (_UpgradeToggle.isOn)
                    m_upgrade.navigation.SelectFirst();
                m_upgrade.autoScroll.Init(_UpgradeScrollRect, 0.2f, 0.8f, true);
            }

            // Records the selection that SelectFirst made on the visible tab.
            lastSelected = NavigationBuilder.selectedGameObject;
            _CurrencyPanel.ForceUpdatePanel_Backpack();
        }

        protected override void OnCloseWindow()
        {
            Clear();
        }

        /// <summary>
        /// Resolves the store item for an ID and builds its slot.
        /// </summary>
        private ShopSlot CreateShopSlot(string itemID, ShopSlot.Mode mode, System.Action<ShopSlot> action, RectTransform parent)
        {
            return CreateShopSlot(Shop.GetStoreGameItem(itemID), mode, action, parent);
        }

        /// <summary>
        /// Returns null and creates nothing when the item has no price for this mode or the price
        /// fails IsPriceValid, so such items never get a row; for example a fully upgraded item has
        /// no next upgrade price.
        /// </summary>
        private ShopSlot CreateShopSlot(GameItem item, ShopSlot.Mode mode, System.Action<ShopSlot> action, RectTransform parent)
        {
            var c = GetPrice(item, mode);
            if (c == null || !IsPriceValid(c))
                return null;
            var slot = ObjectCreator.CreateShopSlot();
            slot.Init(item, action, _SlotGroup, c, mode);
            // Registered for destruction so the next Clear removes the slot.
            m_toDestroy.Add(slot);
            slot.transform.SetParent(parent, false);
            return slot;
        }

        /// <summary>
        /// Only sends the request; the list and animations change in OnItemBought when the server
        /// answers.
        /// </summary>
        private void BuyItem(ShopSlot slot)
        {
            m_buy.activeSlot = slot;
            QHEvents.SendS2S_BuyItem(App.game.currentHeroID, slot.gameItem.itemID);
        }

        /// <summary>
        /// Sells by instance ID, so the server knows which backpack entry is sold.
        /// </summary>
        private void SellItem(ShopSlot slot)
        {
            m_sell.activeSlot = slot;
            QHEvents.SendS2S_SellItem(App.game.currentHeroID, new QHEvents.SendSellItemParams {
                entityID = slot.gameItem.instanceID,
                shopName = m_shopName
            });
        }

        private void UpgradeItem(ShopSlot slot)
        {
            m_upgrade.activeSlot = slot;
            QHEvents.SendS2S_UpgradeItem(App.game.currentHeroID, slot.gameItem.instanceID);
        }

        /// <summary>
        /// Refreshes every ShopSlot child under the given container, skipping children without one.
        /// </summary>
        private void UpdateSlots(RectTransform slots)
        {
            foreach (RectTransform t in slots)
            {
                var slot = t.GetComponent<ShopSlot>();
                if (slot)
                    slot.UpdateSlot();
            }
        }

        /// <summary>
        /// Adds a sell row for a newly bought item unless a row for that exact item object already
        /// exists, then rebuilds navigation so the new row can be reached.
        /// </summary>
        private void CheckCreateSellSlots(GameItem gi)
        {
            foreach (RectTransform t in _SellSlots)
            {
                var slot = t.GetComponent<ShopSlot>();
                if (!slot)
                    continue;
                if (slot.gameItem == gi)
                    return;
            }

            CreateShopSlot(gi, ShopSlot.Mode.Sell, SellItem, _SellSlots);
            if (m_sell.navigation != null)
                m_sell.navigation.BuildNavigation();
        }

        /// <summary>
        /// Removes upgrade rows whose item is no longer in the backpack, rebuilding navigation
        /// after each removal.
        /// </summary>
        private void CheckDeleteUpgradeSlots()
        {
            var backpack = App.game.currentHero.backpack;
            foreach (RectTransform t in _UpgradeSlots)
            {
                var slot = t.GetComponent<ShopSlot>();
                if (!slot)
                    continue;
                if (!backpack.HasItem(slot.gameItem))
                {
                    ObjectHelper.DestroyImmediate(slot);
                    m_upgrade.navigation.BuildNavigation();
                }
            }
        }

        /// <summary>
        /// Animations run on real delta time, so they keep going regardless of game time scaling.
        /// </summary>
        private void Update()
        {
            if (!open) return;
            float dt = GameTime.realDeltaTime;

            bool playSound = false;
            // Iterates backwards so RemoveAt does not skip the next animation.
            for (int i = m_anims.Count - 1; i >= 0; i--)
            {
                var anim = m_anims[i];
                // Sampled before advancing, so a delayed icon is still flagged on the frame its t
                // crosses zero and gets shown then.
                bool firstTime = anim.t <= 0;
                anim.timePhase += dt * _ResourceAnimParams._TimePhaseScale;
                // Speed factor is TimePhase + |sin(timePhase)| * (1 - TimePhase); with TimePhase
                // 0.2 it ranges 0.2 to 1, giving a pulsing pace.
                anim.t += dt * (_ResourceAnimParams._TimePhase + Mathf.Abs(Mathf.Sin(anim.timePhase)) * (1.0f - _ResourceAnimParams._TimePhase));
                if (anim.t < 0)
                    continue;
                if (anim.t >= _ResourceAnimParams._Time)
                {
                    ObjectHelper.Destroy(anim.obj);
                    m_anims.RemoveAt(i);

                    // The currency panel is credited only when each icon lands, so its numbers
                    // climb in steps matching the burst.
                    _CurrencyPanel.UpdateCurrency(anim.resourceID, anim.resourceAmount, _ResourceAnimParams._ResourceSpinTime);
                    playSound = true;
                } else
                {
                    if (firstTime)
                        anim.obj.gameObject.SetActive(true);
                    float k = anim.t / _ResourceAnimParams._Time;
                    var wp = Vector3.Lerp(anim.fromPos, anim.to, k);
                    // Sideways amplitude scales with sin(k*pi), so the wobble is zero at start and
                    // end and the icon leaves and lands exactly on its points.
                    float amp = anim.amp * Mathf.Sin(k * Mathf.PI);
                    float phase = (anim.t + anim.phase) * _ResourceAnimParams._TimeScale;
                    wp += anim.ampDir * Mathf.Sin(phase) * amp;
                    anim.obj.localPosition = wp;
                }
            }

            if (playSound)
                _ResourceAnimParams._Sound.Play();
            // With no icons in flight, the panel is resynced to the backpack each frame.
            if (m_anims.Count == 0)
                _CurrencyPanel.ForceUpdatePanel_Backpack();

            // Keeps the selection inside the visible tab's list; if it is elsewhere or nothing is
            // selected, the first row of that tab is picked.
            if (_BuyToggle.isOn)
            {
                if (!NavigationBuilder.selected || NavigationBuilder.selected.GetComponentInParent<ScrollRect>() != _BuyScrollRect)
                    m_buy.navigation.SelectFirst();
                m_buy.autoScroll.Update(dt);
            } else if (_SellToggle.isOn)
            {
                if (!NavigationBuilder.selected || NavigationBuilder.selected.GetComponentInParent<ScrollRect>() != _SellScrollRect)
                    m_sell.navigation.SelectFirst();
                m_sell.autoScroll.Update(dt);
            }  else
            {
                if (!NavigationBuilder.selected || NavigationBuilder.selected.GetComponentInParent<ScrollRect>() != _UpgradeScrollRect)
                    m_upgrade.navigation.SelectFirst();
                m_upgrade.autoScroll.Update(dt);
            }

            // Selecting a slot also turns on its toggle, and submit runs the action of the
            // ShopSlot containing the selection.
            if (NavigationBuilder.selected)
            {
                var toggle = NavigationBuilder.selected.GetComponent<Toggle>();
                if (toggle && !toggle.isOn)
                    toggle.isOn = true;
                if (GameInput.submit.down)
                {
                    var slot = NavigationBuilder.selected.GetComponentInParent<ShopSlot>();
                    if (slot)
                        slot.DoAction();
                }
            }
            // Moves to the nearest active toggle to the left, skipping hidden tabs; at the
            // leftmost visible tab nothing happens.
            if (GameInput.tabLeft.down)
            {
                int i = System.Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
                for (i = i - 1; i >= 0; i--)
                {
                    var t = m_toggles[i];
                    if (t.gameObject.activeSelf)
                    {
                        t.isOn = true;
                        break;
                    }
                }
            }
            // Same walk to the right, without wrapping past the last tab.
            if (GameInput.tabRight.down)
            {
                int i = System.Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
                for (i = i + 1; i < m_toggles.Length; i++)
                {
                    var t = m_toggles[i];
                    if (t.gameObject.activeSelf)
                    {
                        t.isOn = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored unless a buy was started from this window, since the active slot supplies the
        /// item and start point.
        /// </summary>
        private void OnItemBought(IEvent e)
        {
            if (e.receiver != App.game.currentHeroID || !open)
                return;
            var slot = m_buy.activeSlot;
            if (!slot)
                return;
            // A single icon of the bought item flies from the slot toward the backpack point.
            AddResourceAnim(slot.gameItem, 1,  slot.GetItemPos(), _BackpackFlyPoint.position);
            var p = e.As<QHEvents.ItemBoughtParams>();
            // Uses the event's item if present, otherwise looks the item up in the backpack by
            // entity ID, and ensures it has a sell row.
            CheckCreateSellSlots(p.gameItem ? p.gameItem : App.game.currentHero.backpack.GetSlot(p.entityID).item);
            UpdateSlots(_BuySlots);
            UpdateSlots(_SellSlots);
            UpdateSlots(_UpgradeSlots);
            m_buy.activeSlot = null;
        }

        /// <summary>
        /// Flies one burst per price entry, from that currency's spot on the slot to the same
        /// currency on the panel.
        /// </summary>
        private void OnItemSold(IEvent e)
        {
            if (e.receiver != App.game.currentHeroID || !open)
                return;
            var slot = m_sell.activeSlot;
            if (!slot)
                return;
            foreach (var ip in slot.price.prices)
            {
                var gi = Shop.GetStoreGameItem(ip.itemID);
                AddResourceAnim(gi, ip.amount, slot.GetCurrencyPos(ip.itemID),  _CurrencyPanel.GetCurrencyPos(ip.itemID));
            }
            UpdateSlots(_BuySlots);
            UpdateSlots(_UpgradeSlots);
            // Upgradable items, or items no longer in the backpack, lose their sell row; anything
            // else remains sold in part and its row is just refreshed.
            if (slot.gameItem is UpgradableGameItem || !App.game.currentHero.backpack.HasItem(slot.gameItem))
            {
                // Neighbour is picked before the row is destroyed, preferring the one above, so
                // focus stays in the list.
                var newSelected = slot.navigation.selectOnUp ? slot.navigation.selectOnUp : slot.navigation.selectOnDown;
                ObjectHelper.DestroyImmediate(slot);
                m_sell.navigation.BuildNavigation();
                NavigationBuilder.Select(newSelected);
                CheckDeleteUpgradeSlots();
            } else
            {
                // Returns before clearing activeSlot, so this row stays the active sell slot.
                slot.UpdateSlot();
                return;
            }
            m_sell.activeSlot = null;
        }

        /// <summary>
        /// Recomputes the price for the next upgrade level, refreshes the row and plays its upgrade
        /// effect.
        /// </summary>
        private void OnItemUpgraded(IEvent e)
        {
            if (e.receiver != App.game.currentHeroID || !open)
                return;
            var slot = m_upgrade.activeSlot;
            if (!slot)
                return;
            slot.UpdatePrice(GetPrice(slot.gameItem, slot.mode));
            slot.UpdateSlot();
            slot.CreateUpgradeEffect();
            UpdateSlots(_BuySlots);
            UpdateSlots(_SellSlots);
            m_upgrade.activeSlot = null;
        }

        /// <summary>
        /// Does nothing if the item has no icon; otherwise splits amount across several staggered
        /// flying icons whose amounts sum to amount.
        /// </summary>
        private void AddResourceAnim(GameItem gi, int amount,  Vector3 startPos3, Vector3 endPos3)
        {
            var icon = gi.LoadIcon();
            if (!icon)
                return;

            // World points go to screen space and then into the fly-effect parent's local space,
            // where the animation positions are applied.
            Vector2 startPos = m_camera.WorldToScreenPoint(startPos3);
            Vector2 endPos = m_camera.WorldToScreenPoint(endPos3);

            var p = _FlyEffectParent;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(p, startPos, m_camera, out startPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(p, endPos, m_camera, out endPos);

            // Small amounts get one icon per unit; larger ones grow logarithmically: amount 10
            // gives 4 + floor(log1.7(7)) = 4 + 3 = 7 icons. Amount 0 gives no icons.
            int iterations;
            if (amount < 4)
                iterations = amount;
            else
                iterations = 4 + Mathf.FloorToInt(Mathf.Log(amount - 3, 1.7f));

            float amountPerIteration = (float) amount / iterations;

            // Rotating the travel direction 90 degrees about Z gives the perpendicular used for
            // the sideways wobble.
            var dirRot = Quaternion.AngleAxis(90, Vector3.forward);

            int resourceAmount = amount;
            float f = 0;
            for (int i = 0; i < iterations; i++)
            {
                var iconImage = ObjectCreator.CreateHUDSpriteResource();
                iconImage.sprite = icon;
                iconImage.gameObject.SetActive(false);
                iconImage.transform.SetParent(p, true);
                iconImage.transform.localScale = Vector3.one;

                var anim = new ResourceAnim();
                anim.obj = iconImage.transform;
                anim.fromPos = startPos;
                anim.to = endPos;
                anim.ampDir = dirRot * (anim.to - anim.fromPos).normalized;
                // Later icons start sooner: with 7 icons and Delay 0.02, icon 0 starts at t =
                // -0.12 and icon 6 at 0.
                anim.t = - _ResourceAnimParams._Delay * (iterations - i - 1);
                anim.phase = pellavel.math.Random.Default.nextFloat * Mathf.PI * 2;
                anim.timePhase = pellavel.math.Random.Default.nextFloat * Mathf.PI * 2;
                anim.amp = pellavel.math.Random.Default.nextFloat * _ResourceAnimParams._Amp;
                anim.resourceID = gi.itemID;

                // The last icon takes whatever remains, so rounding never loses units.
                if (i >= iterations - 1)
                    anim.resourceAmount = resourceAmount;
                else
                {
                    // Fractional shares carry over in f; for amount 10 over 7 icons (about 1.43
                    // each) the shares are 1,1,2,1,2,1 and the last gets the remaining 2.
                    f += amountPerIteration;
                    if (i == 0 && f < 1)
                        f = 1;
                    anim.resourceAmount = Mathf.Min((int) f, resourceAmount);
                    if (anim.resourceAmount < 0)
                        anim.resourceAmount = 0;
                    f -= anim.resourceAmount;
                }

                // Remaining amount is clamped at zero so the last icon never receives a negative
                // amount.
                resourceAmount -= anim.resourceAmount;
                if (resourceAmount < 0)
                    resourceAmount = 0;

                m_anims.Add(anim);
                m_toDestroy.Add(anim.obj);
            }
        }

        /// <summary>
        /// Dropping the animation list is enough for in-flight icons, since their objects are also
        /// in the destroy list.
        /// </summary>
        private void Clear()
        {
            m_anims.Clear();
            m_toDestroy.ForEach(o => ObjectHelper.Destroy(o));
            m_toDestroy.Clear();
        }

        private bool IsShopItem(GameItem g)
        {
            // True for weapons, hats and plain items.
            return g is Weapon || g is Hat || g is rpg.gameitem.Item;
        }

        /// <summary>
        /// Returns null when the mode has no price, which CreateShopSlot treats as no row.
        /// </summary>
        private IStorePrice GetPrice(GameItem gi, ShopSlot.Mode mode)
        {
            switch(mode)
            {
                case ShopSlot.Mode.Buy:
                    return gi.price as IStorePrice;
                case ShopSlot.Mode.Sell:
                    return rpg.game.Shop.CreateSellPrice(gi, m_shopName);
                case ShopSlot.Mode.Upgrade:
                    // Upgrade price comes from the next level of the item's upgrade parameter;
                    // null when that level does not exist.
                    var ug = gi as UpgradableGameItem;
                    var upgradeParam = ug.GetParameter(ug.upgradeParameterName);
                    var uprade = upgradeParam.GetUpgrade(ug.GetUpgradeIndex(ug.upgradeParameterName) + 1);
                    if (uprade == null)
                        return null;
                    return uprade.price;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Counts only positive amounts; the two special currency IDs are tracked apart from all
        /// others.
        /// </summary>
        private bool IsPriceValid(IStorePrice price)
        {
            bool sc = false, hc = false, other = false;
            foreach (var ip in price.prices)
            {
                if (ip.amount <= 0)
                    continue;
                switch(ip.itemID)
                {
                    case "item_sc":
                        sc = true;
                        break;
                    case "item_hc":
                        hc = true;
                        break;
                    default:
                        other = true;
                        break;
                }
            }
            // Valid when any other currency is charged, or when exactly one of the two special
            // currencies is; a price using both special currencies and nothing else, or charging
            // nothing, is rejected.
            return other || (sc || hc) && !(sc & hc);
        }
    }
}
