/*
 * Builds the store catalog from game items and maps between store product IDs and item IDs. Init
 * must run before lookups: it keeps only weapons, hats, items and heroes, hands them to the store
 * with no packs, and indexes them by ID. The currency constants pair generic names with
 * resource-specific aliases that share the same strings.
 */
using System.Collections.Generic;

using pellavel.store;
using pellavel.store.helpers;
using rpg.gameitem;

namespace rpg
{
    public static class Shop
    {
        public const string CURRENCY_SC_ID = "item_sc";
        public const string CURRENCY_HC_ID = "item_hc";
        public const string CURRENCY_R1_ID = "item_wood";
        public const string CURRENCY_R2_ID = "item_stone";
        public const string CURRENCY_COIN_ID = CURRENCY_SC_ID;
        public const string CURRENCY_CRYSTAL_ID = CURRENCY_HC_ID;
        public const string CURRENCY_WOOD_ID = CURRENCY_R1_ID;
        public const string CURRENCY_STONE_ID = CURRENCY_R2_ID;
        public const string TORCH_ID = "item_torch";
        public const string PRODUCT_PREFIX = "com.galrenex.quest_hunter.";

        private const string GENERATOR_ID = "shop";

        private static StoreItems m_storeItems = new StoreItems();
        private static Dictionary<string, GameItem> m_storeGameItems = new Dictionary<string, GameItem>();

        public static IStoreItems storeItems { get { return m_storeItems; } }

        /// <summary>
        /// Usable only when the item view is valid and has a non-empty item type.
        /// </summary>
        public static bool IsUsableItem(GameItem gi)
        {
            Item item = gi.asItem;
			return ((GameItem)item && !string.IsNullOrEmpty(item.itemType));
        }

        public static void Init()
        {
            GameItem[] allGameItems = GameItemManager.GetAllGameItems();
            List<IGood> goods = new List<IGood>(allGameItems.Length);
            foreach (var gi in allGameItems)
            {
                switch (gi.type)
                {
                    case GameItem.Type.Weapon:
                    case GameItem.Type.Hat:
                    case GameItem.Type.Item:
                    case GameItem.Type.Hero:
                        break;
                    default:
                        continue;
                }
                goods.Add(gi);
            }
            // The store receives the filtered goods and an empty pack list.
            m_storeItems.Set(goods.ToArray(), new IPack[] { });
            foreach (IGood good in goods)
            {
                // Later goods with the same ID replace earlier ones in the lookup.
                m_storeGameItems[good.id] = good as GameItem;
            }
        }

        public static GameItem GetStoreGameItem(string itemID)
        {
            GameItem gi;
            // TryGetValue leaves gi as null for an unknown ID, so null is returned.
            m_storeGameItems.TryGetValue(itemID, out gi);
            return gi;
        }

        /// <summary>
        /// A product ID made of PRODUCT_PREFIX followed by item_torch yields item_torch; one
        /// without the prefix yields an empty string.
        /// </summary>
        public static string GetItemIDFromProductID(string productID)
        {
            if (!productID.StartsWith(PRODUCT_PREFIX))
            {
                return string.Empty;
            }
            return productID.Substring(PRODUCT_PREFIX.Length);
        }
    }
}
