/*
 * Builds weighted random spawn tables from deserialized data and picks an item ID for a spawn type
 * and hero level. The constructor copies each spawn's levels, in file order, into per-level random
 * generators; CalculateSpawn then selects a level by hero level and draws one item from it.
 */
using System.Collections.Generic;

namespace rpg.game
{
	public class SpawnsData //deserialized from json file
	{
		//------------------------------ NESTED CLASSES --------------------------------

		public class Spawn
		{
			public SpawnsData.SpawnLevel[] spawnLevels;
		}

		
		public class SpawnLevel
		{
			public int heroLevel;
			public Item[] items;

			public class Item : pellavel.IRandomItemGeneratorItem
			{
				public string itemID;
				public string itemIDDun;

				public float prob;
				/// <summary>
				/// The generator reads each item's weight through this explicit implementation,
				/// which returns prob.
				/// </summary>
				float pellavel.IRandomItemGeneratorItem.probability { get{ return prob; } }
			}
		}

		//------------------------------------------------------------------------------

		public Dictionary<string,Spawn> spawns;
	}


	public class SpawnManager
	{
		//------------------------------ NESTED CLASSES --------------------------------

		class Spawn
		{
			public SpawnLevel[] spawnLevels;
		}

		
		class SpawnLevel
		{
			public int heroLevel;
			public pellavel.RandomItemGenerator<SpawnsData.SpawnLevel.Item> spawns = new pellavel.RandomItemGenerator<SpawnsData.SpawnLevel.Item>();
		}

		//--------------------------------- FIELDS ------------------------------------

		Dictionary<string,Spawn> m_spawns = new Dictionary<string, Spawn>();

		//------------------------------- PUBLIC METHODS ------------------------------

		public SpawnManager( SpawnsData data )
		{
			var spawnLevels = new List<SpawnLevel>();
			foreach( var spawn in data.spawns )
			{
				// One list is reused for every spawn type; clearing it here and copying it with
				// ToArray keeps each type's levels separate.
				spawnLevels.Clear();
				foreach( var sl in spawn.Value.spawnLevels )
				{
					var spawnLevel = new SpawnLevel();
					spawnLevel.heroLevel = sl.heroLevel;
					foreach( var item in sl.items )
						spawnLevel.spawns.Add(item);
					// Called once all of the level's items are added, before any draw.
					spawnLevel.spawns.Recalculate();
					spawnLevels.Add(spawnLevel);
				}
				m_spawns.Add( spawn.Key, new Spawn(){ spawnLevels = spawnLevels.ToArray() } );
			}
		}

		public string CalculateSpawn( string spawnType, int heroLevel, bool dungeon )
		{
			if( string.IsNullOrEmpty(spawnType) )
				return null;

			Spawn spawn;
			if( !m_spawns.TryGetValue(spawnType,out spawn) )
				return null;

			SpawnLevel spawnLevel = null;

			// Takes the first level, in array order, whose heroLevel is at least the hero's level;
			// with levels 5, 10 and 20, hero level 7 picks 10, while 25 falls back to the last,
			// 20.
			foreach( var sl in spawn.spawnLevels )
			{
				if( heroLevel <= sl.heroLevel )
				{
					spawnLevel = sl;
					break;
				}
			}
			if( spawnLevel == null )
				spawnLevel = spawn.spawnLevels[spawn.spawnLevels.Length-1];

			var item = spawnLevel.spawns.GetItem();
			if( item == null )
				return null;

			return dungeon && !string.IsNullOrEmpty(item.itemIDDun) ? item.itemIDDun : item.itemID;
		}

		//-----------------------------------------------------------------------------
	}
}
