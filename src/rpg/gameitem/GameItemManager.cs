/*
 * Creates game items from their IDs. Item and location-object IDs map to one cached, shared object
 * each. Other kinds are built anew on every call, and weapons, hats and heroes also take an
 * instance ID from the generator given to Init. GetAllGameItems builds one item per parameter row
 * from GameParamManager, while the generator temporarily returns empty strings.
 */
using System;
using System.Collections.Generic;

using pellavel;

namespace rpg.gameitem
{
	public static class GameItemManager
	{
		static Dictionary<string, GameItem> m_items = new Dictionary<
			string,
			GameItem
		> ();

		/// <summary>
		/// Must be set by Init before a weapon, hat or hero is created; otherwise invoking it
		/// throws.
		/// </summary>
		static Func<string> m_generateInstanceID;	//	@invariant m_generateInstanceID != null
		
		public static void Init (Func<string> generateInstanceID)
		{
			m_generateInstanceID = generateInstanceID;
		}
		
		/// <summary>
		/// Decided by ID prefix alone, independent of GetGameItemType. An ID beginning with "hat_"
		/// is an instance item; null or empty is not.
		/// </summary>
		public static bool IsInstanceItem (string itemID)
		{
			if (string.IsNullOrEmpty (itemID)) {
				return false;
			}
			
			return itemID.StartsWith ("weapon_") || itemID.StartsWith ("hat_") || itemID.StartsWith ("hero_");
		}

		public static T CreateGameItem <T>(string itemID) where T : GameItem
		{
			// Yields null when the created item is not a T.
			return CreateGameItem(itemID) as T;
		}

		public static GameItem CreateGameItem (string itemID)
		{
			if (string.IsNullOrEmpty (itemID)) {
				return null;
			}
			
			// Two calls with the same Item or LocObject ID return the same object. Enemy, HP and
			// Interactable get a new object each call, and unknown types return null.
			switch (GameItem.GetGameItemType (itemID)) {
			case GameItem.Type.Item:
				return GetCreate <Item>(itemID);
				
			case GameItem.Type.LocObject:
				return GetCreate <LocObject>(itemID);
				
			case GameItem.Type.Weapon:
				return new Weapon (itemID, GenerateInstanceID(itemID));
				
			case GameItem.Type.Hat:
				return new Hat (itemID, GenerateInstanceID(itemID));
				
			case GameItem.Type.Hero:
				return new Hero (itemID, GenerateInstanceID(itemID));
				
			case GameItem.Type.Enemy:
				return new Enemy (itemID);
				
			case GameItem.Type.HP:
				return new HP (itemID);
				
			case GameItem.Type.Interactable:
				return new Interactable(itemID);

			default:
				return null;
			}
		}

		private static GameItem GetCreate<T>(string itemID) where T : GameItem 
		{
			GameItem item;
			if (m_items.TryGetValue(itemID, out item)) {
				return item;
			}

			// Reflection needs a public constructor of T that takes the ID string.
			item = Activator.CreateInstance(typeof(T), (object)itemID) as GameItem;
			// The cache is never emptied here, so entries live for the rest of the program.
			m_items.Add(itemID, item);
			return item;
		}

        public static GameItem[] GetAllGameItems()
        {
            // The ID generator is swapped for one returning an empty string while listing all
            // items, so the catalogue does not use up real instance IDs; it is put back
            // afterwards, even when an exception is thrown in between.
            var generateInstanceID = m_generateInstanceID;
            m_generateInstanceID = () => string.Empty;
            List< GameItem > items = new List<GameItem>();
            try {
                AddGameItem(items, GameParamManager.GetWeapons());
                AddGameItem(items, GameParamManager.GetHats());
                AddGameItem(items, GameParamManager.GetHeroes());
                AddGameItem(items, GameParamManager.GetItems());
                AddGameItem(items, GameParamManager.GetBuildings());
            } finally {
                m_generateInstanceID = generateInstanceID;
            }

            return items.ToArray();
        }


		/// <summary>
		/// The item ID is ignored; every instance ID comes from the generator alone.
		/// </summary>
		private static string GenerateInstanceID (string itemID)
		{                  
			return m_generateInstanceID();
		}
        private static void AddGameItem(List<GameItem> gameItems, xlsdata.XLSDataParam[][] param)
        {
            foreach (var p in param) {
                // Only the first row of each group decides the item, so each non-empty group adds
                // one item.
                if (p == null || p.Length == 0) {
                    continue;
                }
                GameItem gameItem = GameItemManager.CreateGameItem<rpg.gameitem.GameItem>(p[0].gameItemType);
                if (!gameItem) {
                    continue;
                }
                gameItems.Add(gameItem);
            }
        }

        private static void AddGameItem(List<GameItem> gameItems, xlsdata.XLSDataParam[] param)
        {
            foreach (var p in param) {
                GameItem gameItem = GameItemManager.CreateGameItem<rpg.gameitem.GameItem>(p.gameItemType);
                if (!gameItem) {
                    continue;
                }
                gameItems.Add(gameItem);
            }
        }
	}
}
