/*
 * A UI slot that holds one UIItem and limits what it accepts by slot type: hat and weapon slots
 * need matching item types, and quick-panel slots need usable items. Items arrive through SetItem
 * or a drag-and-drop. SetItem checks CanSet, then branches on type. Quick-panel and default slots
 * place the item. Inventory slots require DoSetItem's swap with the source slot to succeed. The
 * owner is told through onSetItem, onSwapItems and onPressItem. The selection highlight and the
 * equipped background apply only to inventory slots.
 */
namespace rpg.ui
{

    using pellavel.unity;
    using rpg.gameitem;
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class UISlot : MonoBehaviour, IDropHandler, ISelectHandler, IDeselectHandler
    {

        public enum SlotType
        {
            Hat,
            Weapon,
            Inventory,
            NonInteractable,
            Shop,
            QuickPanel
        }

        /// <summary>
        /// Used by Awake. Whichever of Awake or an outside Init call runs first fixes the type, and
        /// later Init calls return early.
        /// </summary>
        [SerializeField] private SlotType _SlotType;
        [SerializeField] private Button _Button;
        [SerializeField] private Image _Background;
        [SerializeField] private Sprite _BackgroundSprite;
        [SerializeField] private Sprite _EquippedBackgroundSprite;
        [SerializeField] private Image _SelectedImage;

        private GridLayoutGroup m_grid;
        private bool m_initialized;

        private SlotType m_slotType;
        public SlotType slotType { get { return m_slotType; } }

        public bool empty { get { return item == null; } }

        public UIItem item { get; private set; }

        public Button button { get { return _Button; } }
        /// <summary>
        /// Write-only for owners. The slot invokes these callbacks but never exposes them.
        /// </summary>
        public Action<UISlot> onSetItem { private get; set; }
        public Action<UISlot, UISlot> onSwapItems { private get; set; }
        public Action<UISlot> onPressItem { private get; set; }

        private void Awake()
        {
            Init(_SlotType);
        }

        public void Init(SlotType slotType)
        {
            if (m_initialized)
            {
                return;
            }

            m_grid = GetComponent<GridLayoutGroup>();

            SetSlotType(slotType);

            m_initialized = true;
        }

        public bool SetItem(UIItem newItem)
        {
            return SetItem(newItem, false);
        }

        private bool SetItem(UIItem newItem, bool drop)
        {
            if (!newItem || !CanSet(newItem))
            {
                return false;
            }

            var oldItem = item;
            var fromSlot = newItem.slot;

            switch (m_slotType)
            {
            // QuickPanel doesn't swap items - it can have many same items in one slot.
                case SlotType.QuickPanel:
                    // Without swap, an item that already sits in another slot is cloned here and
                    // the original stays in its source slot.
                    DoSetItem(newItem);
                    return true;
                case SlotType.Inventory:
                    // An occupied inventory slot accepts only items that come from another slot,
                    // so that it can swap with them. A loose item is refused.
                    if (oldItem && !fromSlot)
                    {
                        return false;
                    }
                    // DoSetItem returns null when the old item cannot go back into the source
                    // slot.
                    if (!DoSetItem(newItem, true))
                    {
                        return false;
                    }
                    // Only drops report a swap, passing this slot and the source slot.
                    if (drop && onSwapItems != null) { onSwapItems(this, fromSlot); }
                    return true;
                default:
                    // Hat, weapon, shop and non-interactable slots ignore DoSetItem's result and
                    // always report success.
                    DoSetItem(newItem);
                    if (drop && onSwapItems != null) { onSwapItems(this, fromSlot); }
                    return true;
            }
        }

        public void PressButton()
        {
            _Button.onClick.Invoke();
        }

        private UIItem DoSetItem(UIItem newItem, bool swap = false)
        {
            var inSlot = newItem.slot;

            // Item has no slot.
            if (!inSlot)
            {
                // A free item is taken over as it is and bound to this slot.
                item = newItem;
                newItem.SetSlot(this);
                if (onSetItem != null) { onSetItem(this); }
                return newItem;
            }

            var oldSlot = inSlot;
            var oldItem = item;

            // Non-swap path: the current item is destroyed and a clone of the incoming item
            // replaces it, so the source slot keeps its own item.
            if (!swap)
            {
                oldItem.DestroyImmediate();

                var instance = Instantiate(newItem);
                instance.Init(newItem);

                instance.SetSlot(this);
                item = instance;

                if (onSetItem != null) { onSetItem(this); }
                return instance;
            }

            // CanSet(null) is true, so an empty target always swaps. Moving a weapon from a weapon
            // slot onto an inventory slot that holds a hat fails, because the weapon slot refuses
            // a hat.
            if (oldSlot && !oldSlot.CanSet(oldItem))
            {
                return null;
            }

            // The slots exchange items, and each item's slot reference is updated to match. Only
            // this slot's onSetItem fires.
            item = newItem;
            if (newItem) { newItem.SetSlot(this); }

            oldSlot.item = oldItem;
            if (oldItem) { oldItem.SetSlot(oldSlot); }
            if (onSetItem != null) { onSetItem(this); }
            return newItem;
        }

        public void SetEquipped(bool equipped)
        {
            // The equipped look applies only to inventory slots.
            if (m_slotType != SlotType.Inventory)
            {
                return;
            }

            _Background.sprite = equipped ? _EquippedBackgroundSprite : _BackgroundSprite;
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (m_slotType != SlotType.Inventory)
            {
                return;
            }

            _SelectedImage.gameObject.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (m_slotType != SlotType.Inventory)
            {
                return;
            }

            _SelectedImage.gameObject.SetActive(false);
        }

        public void ClearSlot()
        {
            SetEquipped(false);

            // Resets the equipped look, destroys the held item and notifies the owner.
            item.DestroyImmediate();
            if (onSetItem != null) { onSetItem(this); }
        }

        public void EnableGrid(bool enable)
        {
            // The grid is optional. Init looks it up on the same object.
            if (m_grid) { m_grid.enabled = enable; }
        }

        public void OnPress()
        {
            if (onPressItem != null) { onPressItem(this); }
        }

        public void SetSlotType(SlotType slotType)
        {
            m_slotType = slotType;
            
            // Only inventory and quick-panel slots keep their button. Changing the type later
            // never re-enables a disabled button.
            if (_Button && m_slotType != SlotType.Inventory && m_slotType != SlotType.QuickPanel)
            {
                _Button.enabled = false;
            }
        }

        private bool CanSet(UIItem item)
        {
            // Null counts as allowed, which lets swaps into empty slots pass.
            if (!item)
            {
                return true;
            }

            var gi = item.gameItem;
            if (!gi)
            {
                return false;
            }

            var type = gi.type;
            switch (m_slotType)
            {
                case SlotType.Weapon:
                    return type == GameItem.Type.Weapon;
                case SlotType.Hat:
                    return type == GameItem.Type.Hat;
                case SlotType.QuickPanel:
                    // Quick-panel slots take only items that Shop.IsUsableItem accepts.
                    return Shop.IsUsableItem(gi);
                default:
                    return true;
            }
        }

        void IDropHandler.OnDrop(PointerEventData eventData)
        {
            // A drop with nothing being dragged is ignored.
            if (!eventData.pointerDrag)
            {
                return;
            }

            var dragItem = eventData.pointerDrag.GetComponent<UIItem>();
            // Drops onto quick-panel slots and non-draggable items are ignored. drop is true, so a
            // successful set also reports the swap.
            if (dragItem && dragItem.draggable && m_slotType != SlotType.QuickPanel)
            {
                SetItem(dragItem, true);
            }
        }

    }
}
