/*
 * Prefixes an item ID to form a product ID and points the one serialized market price at it,
 * returning that same shared instance each call.
 */
using UnityEngine;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg
{
    [System.Serializable]
    public class IAPPrice
    {
        [SerializeField]
        private MarketPrice _IAPPrice = null;

        public IPrice GetPrice(string id)
        {
            string prefix = "com.galrenex.quest_hunter.";
            string iapID = prefix + id;
            _IAPPrice.SetMarketID(iapID);
            return _IAPPrice;
        }
    }
}
