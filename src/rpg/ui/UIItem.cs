/*
 * Displays one game item inside a UISlot, showing its icon, stack amount, upgrade level and a
 * damage or armor figure, and lets backpack items be dragged. Init sets the data and SetSlot
 * attaches the view to a slot. UpdateItem then redraws from scratch, hiding every label first and
 * showing only what applies to the item type and the slot type. Dragging reparents the item to the
 * drag parent and turns off raycast blocking so pointer raycasts pass through it. The item returns
 * under its current slot when the drag ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using rpg.gameitem;

namespace rpg.ui
{
    public class UIItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private Image _Icon;

        /// <summary>
        /// Icon alpha used when the amount is zero.
        /// </summary>
        [SerializeField]
        private float _ZeroAmountAlpha;

        [SerializeField]
        private Text _Amount;

        [SerializeField]
        private Text _Damage;

        [SerializeField]
        private GameObject _DamageObject;

        [SerializeField]
        private Text _Armor;

        [SerializeField]
        private GameObject _ArmorObject;

        [SerializeField]
        private Color _AmountColor;

        [SerializeField]
        private Color _BetterColor;

        [SerializeField]
        private Color _WorseColor;

        [SerializeField]
        private Color _ParameterColor;

        [SerializeField]
        private Text _Upgrade;

        [SerializeField]
        private GameObject _UpgradeObject;

        private RectTransform m_rectTransform;
        private GameItem m_gameItem;
        private int m_amount;
        private RectTransform m_dragParent;
        private UISlot m_dragFromSlot;
        private UISlot m_currentSlot;

        public GameItem gameItem { get { return m_gameItem; } }
        public int amount { get { return m_amount; } }
        public UISlot slot { get { return m_currentSlot; } }
        public RectTransform dragParent { get { return m_dragParent; } }
        public Sprite icon { get { return _Icon.sprite; } }

        /// <summary>
        /// Only items in backpack slots can be dragged; equipment and shop items can't.
        /// </summary>
        public bool draggable
        {
            get
            {
                return m_currentSlot && m_currentSlot.slotType == UISlot.SlotType.Inventory;
            }
        }

        /// <summary>
        /// Copies another view's drag parent, item and amount, but not its slot.
        /// </summary>
        public void Init(UIItem item)
        {
            Init(item.m_dragParent, item.m_gameItem, item.m_amount);
        }

        public void Init(RectTransform dragParent, GameItem gi, int amount)
        {
            m_dragParent = dragParent;
            m_gameItem = gi;
            m_amount = amount;
            _Icon.sprite = gi ? gi.LoadIcon() : null;
            UpdateItem();
        }

        public void SetAmount(int amount)
        {
            m_amount = amount;
            UpdateItem();
        }

        /// <summary>
        /// A null slot is ignored. The item is centred in the slot and sized to match it. If either
        /// dimension is zero it falls back to 190x190, so a slot of size (0, 120) gets 190x190.
        /// </summary>
        public void SetSlot(UISlot slot)
        {
            if(!slot)
            {
                return;
            }

            m_currentSlot = slot;

            m_rectTransform.SetParent(slot.transform, false);
            m_rectTransform.localPosition = Vector3.zero;
            Vector2 size = slot.transform.AsRT().sizeDelta;
            if(size.x == 0 || size.y == 0)
                size = new Vector2(190, 190);
            m_rectTransform.sizeDelta = size;

            UpdateItem();
        }

        /// <summary>
        /// Caches the RectTransform that SetSlot and the drag methods rely on.
        /// </summary>
        private void Awake()
        {
            m_rectTransform = transform.GetComponent<RectTransform>();
        }

        public void UpdateItem()
        {
            _Amount.enabled = false;
            _DamageObject.SetActive(false);
            _ArmorObject.SetActive(false);
            _UpgradeObject.SetActive(false);

            if(!m_gameItem)
            {
                return;
            }

            UpgradableGameItem upItem = m_gameItem as UpgradableGameItem;
            bool upgradable = upItem;
            // Items that are not upgradable show a count only above 1, and their icon fades to
            // _ZeroAmountAlpha at 0. Amount 1 shows no text at full alpha.
            if(!upgradable)
            {
                _Amount.text = amount.ToString();
                _Amount.color = _AmountColor;
                _Amount.enabled = amount > 1;
                Color c = _Icon.color;
                c.a = amount == 0 ? _ZeroAmountAlpha : 1;
                _Icon.color = c;
                return;
            }

            // Upgradable items need a slot, because the slot type decides which figure is shown.
            if(!m_currentSlot)
            {
                return;
            }

            // For hats these variables hold armor values. Each value is compared with the matching
            // item the hero has equipped.
            int thisDamage = 0;
            int currentDamage = 0;
            Text damageOrArmor = null;
            GameObject damageOrArmorObject = null;

            switch(m_gameItem.type)
            {
                case GameItem.Type.Weapon:
                    thisDamage = (m_gameItem as Weapon).damage;
                    currentDamage = App.game.currentHero.weapon.damage;
                    damageOrArmor = _Damage;
                    damageOrArmorObject = _DamageObject;
                    break;
                case GameItem.Type.Hat:
                    thisDamage = (m_gameItem as Hat).armor;
                    currentDamage = App.game.currentHero.hat.armor;
                    damageOrArmor = _Armor;
                    damageOrArmorObject = _ArmorObject;
                    break;
                default:
                    return;
            }

            // upgradeIndex is shown plus one, so index 2 reads "3". Index 0 shows no badge.
            if(upItem.upgradeIndex > 0)
            {
                _Upgrade.text = (upItem.upgradeIndex + 1).ToString();
                _UpgradeObject.SetActive(true);
            }

            switch(m_currentSlot.slotType)
            {
                //hero
                case UISlot.SlotType.Weapon:
                    damageOrArmor.text = thisDamage.ToString();
                    damageOrArmor.color = _ParameterColor;
                    damageOrArmorObject.SetActive(true);
                    break;
                case UISlot.SlotType.Hat:
                    damageOrArmor.text = thisDamage.ToString();
                    damageOrArmor.color = _ParameterColor;
                    damageOrArmorObject.SetActive(true);
                    break;

                //inv
                case UISlot.SlotType.Inventory:
                    // Shows the difference from the equipped item. 15 against 10 gives "+5" in the
                    // better color, and 8 against 10 gives "-2" in the worse color. Equal values
                    // are hidden.
                    int diff = thisDamage - currentDamage;
                    damageOrArmor.text = (diff > 0 ? "+" : string.Empty) + diff;
                    damageOrArmor.color = diff > 0 ? _BetterColor : _WorseColor;
                    damageOrArmorObject.SetActive(diff != 0);
                    break;

                //shop
                case UISlot.SlotType.Shop:
                    damageOrArmor.text = thisDamage.ToString();
                    damageOrArmor.color = _ParameterColor;
                    damageOrArmorObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Disables the source slot's grid during a drag. When the drag ends, the item goes back
        /// under m_currentSlot rather than under s.
        /// </summary>
        private void SetDragMode(bool drag, UISlot s)
        {
            if(s)
            {
                s.EnableGrid(!drag);
            }

            GetComponent<CanvasGroup>().blocksRaycasts = !drag;

            if(drag)
            {
                m_rectTransform.SetParent(m_dragParent, false);
            }
            else
            {
                m_rectTransform.SetParent(m_currentSlot.transform, false);
            }
            m_rectTransform.localPosition = Vector3.zero;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if(!draggable)
            {
                return;
            }

            m_dragFromSlot = slot;
            SetDragMode(true, m_dragFromSlot);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if(!draggable)
            {
                return;
            }

            Vector3 worldPoint;
            // Projects the pointer's screen position onto the item's rect plane using the press
            // camera, so the item follows the pointer.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rectTransform, eventData.position, eventData.pressEventCamera, out worldPoint);
            transform.position = worldPoint;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if(!draggable)
            {
                return;
            }

            SetDragMode(false, m_dragFromSlot);
        }
    }
}
