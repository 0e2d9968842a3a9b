/*
 * A dialog that lists received items: each AddItem places a non-interactable slot holding the item
 * and its amount under _Slots, and registers it so the base Dialog's Clear destroys it.
 */
using rpg.gameitem;
using UnityEngine;

namespace rpg.ui
{
    public class GotItemsWindow : Dialog
    {
        [SerializeField] private Transform _Slots;

        public void AddItem(GameItem gameItem, int amount)
        {
            var item = ObjectCreator.CreateSlotItem();
            item.Init(null, gameItem, amount);

            var slot = ObjectCreator.CreateSlot();
            slot.transform.SetParent(_Slots, false);

            slot.SetSlotType(UISlot.SlotType.NonInteractable);
            slot.SetItem(item);

            m_toDestroy.Add(slot);
        }
    }
}
