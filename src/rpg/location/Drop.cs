/*
 * A location behavior that holds a dropped item and its amount, and saves them compactly. When
 * saving, an item that needs its own state saved is stored whole; otherwise only its item id is
 * kept and the item is recreated through GameItemManager when loading. The amount is stored as one
 * less than its value.
 */
using UnityEngine;
using System.Runtime.Serialization;
using pellavel.unity;
using rpg.gameitem;
using pellavel;
using rpg.location;

namespace rpg.location
{
    // location object controll behavior for dropped items

    public class Drop : Behavior
    {
        [DataMember]
        private GameItem dgi;
        [DataMember]
        private string dgid;
        [DataMember]
        private int da;

        public Drop()
        {
        }

        public override BehaviorType type { get { return BehaviorType.Drop; } }
        /// <summary>
        /// Saved only while it holds an item with a positive amount.
        /// </summary>
        public override bool needSave { get { return dropItem && dropAmount > 0; } }

        public GameItem dropItem { get; private set; }
        public int dropAmount { get; private set; }

        public void SetDrop(GameItem gameItem, int amount)
        {
            dropItem = gameItem;
            dropAmount = amount;
        }

        [OnDeserialized]
        private void _OnDeserialized(StreamingContext context)
        {
            // A stored item takes precedence; otherwise the item is rebuilt from its id.
            if (dgi)
                dropItem = dgi;
            else
                dropItem = GameItemManager.CreateGameItem(dgid);

            // The amount is saved minus one, so a stored 0 restores as 1.
            dropAmount = da + 1;
        }
        [OnSerializing]
        private void _OnSerializing(StreamingContext context)
        {
            // Fields are cleared first so values from an earlier save do not leak into this one
            // when there is no item.
            dgi = null;
            dgid = null;
            da = 0;

            if (dropItem)
            {
                if (dropItem.needSave)
                    dgi = dropItem;
                else
                    dgid = dropItem.itemID;
                da = dropAmount - 1;
            }
        }
    }
}
