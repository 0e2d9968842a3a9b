/*
 * Turns a game item's buy price into a coin-only sell price for a named shop: the price is
 * converted to coins, scaled by 0.3 when the shop's registered list holds the item and by 0.2
 * otherwise, then rounded; shops must be registered through SetShopItems first, or the result is
 * null.
 */
using System.Collections.Generic;
using rpg.gameitem;

namespace rpg.game
{
	public static class Shop
	{
		#pragma warning disable 0414
		const string coinID = "item_sc";

		static Dictionary<string,string[]> m_shopItems = new Dictionary<string,string[]>(); //string - shop ID, string[] - items sold by this shop

		public static void SetShopItems( string shopName, string[] shopItems )
		{
			m_shopItems[shopName] = shopItems;
		}

		public static pellavel.store.IStorePrice CreateSellPrice( GameItem gi, string shopName )
		{
			if( !gi || string.IsNullOrEmpty(shopName) )
				return null;

			string[] items;
			if( !m_shopItems.TryGetValue(shopName,out items) )
				return null;
			
			var ugi = gi as UpgradableGameItem;
			if( !ugi )
			{
				var p = gi.price as Price;
				if( p == null )
					return null;

				return CreateSellPrice(p, System.Linq.Enumerable.Any(items, v=>{ return v==gi.itemID; }) ? /*bonus*/0.3f : /*default*/0.2f );
			}
			else
			{
				Price p = new Price();
				var up = ugi.GetParameter(ugi.upgradeParameterName);
				// An upgradable item's price is the sum of its upgrade prices from index 0 up to
				// and including the current upgrade index.
				for( int i = 0 ; i <= ugi.upgradeIndex ; ++i )
				{
					var u = up.GetUpgrade(i);
					p += u.price as Price;
				}

				return CreateSellPrice(p, System.Linq.Enumerable.Any(items, v=>{ return v==gi.itemID; }) ? /*bonus*/0.3f : /*default*/0.2f );
			}
		}

		//price should be calculated so, that you must sell at most 5 items to buy the most expensive one
		static Price CreateSellPrice( Price price, float multiplier )
		{
			if( price == null )
				return null;

			int coinCount = GetCostInCoins(price,true); 
			// Rounds half up by truncation: 17 coins at 0.3 is 5.1, plus 0.5 gives 5.6, truncated
			// to 5; 15 coins at 0.2 gives 3.
			coinCount = (int)(coinCount * multiplier + 0.5f);

			if( coinCount <= 0 )
				return null;

			Price sellPrice = new Price();
			sellPrice.AddPrice(coinID,coinCount);
			return sellPrice;
		}

		static int GetCostInCoins( Price price, bool subprices )
		{
			if( price == null )
				return 0;

			int coinCount = 0;
			foreach( var ip in price.prices )
			{
				switch( ip.itemID )
				{
				case coinID:
					coinCount += ip.amount;
					break;

				default:
					// Non-coin components are priced by the coin cost of that item's own price,
					// one level deep only, because the recursive call passes false and so non-coin
					// parts of that price count as nothing.
					if( subprices )
					{
						var gi = GameItemManager.CreateGameItem(ip.itemID);
						if( gi )
							coinCount += GetCostInCoins(gi.price as Price,false) * ip.amount;
					}
					break;
				}
			}
			return coinCount;
		}
	}
}
