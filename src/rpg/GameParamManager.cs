/*
 * Holds the game's parameter tables in static dictionaries and arrays, filled by Init from a
 * GameParamManager_Params object loaded from resources through its IParams view. Init indexes each
 * table by id. Weapons, hats, buildings and heroes become per-id arrays ordered by upgrade or
 * level, collected through Upgrades. Items, islands, enemies, HP rows and interactables keep one
 * entry per id. Drop rows are split into groups and drop items are filtered. The getters only read
 * these tables, so lookups find nothing until Init has filled them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using pellavel.unity;
using pellavel;
using rpg.gameitem;

namespace rpg
{
    public static class GameParamManager
    {
        /// <summary>
        /// Highest accepted upgrade slot once converted to zero-based, so an id can hold at most 17
        /// levels (slots 0 to 16); rows beyond that are ignored.
        /// </summary>
        private const int MAX_UPGRADE_INDEX = 16;

        /// <summary>
        /// Per-id arrays where element i is the row for upgrade or level slot i, contiguous from
        /// slot 0 with no gaps.
        /// </summary>
        private static Dictionary<string, xlsdata.Weapons.Params[]> m_weapons = new Dictionary<string, xlsdata.Weapons.Params[]>();
        private static Dictionary<string, xlsdata.Hats.Params[]> m_hats = new Dictionary<string, xlsdata.Hats.Params[]>();
        /// <summary>
        /// Tables with a single row per id; a later row with the same id replaces an earlier one.
        /// </summary>
        private static Dictionary<string, xlsdata.Items.Params> m_itemParams = new Dictionary<string, xlsdata.Items.Params>();
        private static Dictionary<string, Island> m_islands = new Dictionary<string, Island>();
        private static Dictionary<string, xlsdata.Buildings.Params[]> m_buildings = new Dictionary<string, xlsdata.Buildings.Params[]>();
        private static Dictionary<string, xlsdata.Heroes.Params[]> m_heroes = new Dictionary<string, xlsdata.Heroes.Params[]>();
        private static Dictionary<string, xlsdata.Enemies.Params> m_enemies = new Dictionary<string, xlsdata.Enemies.Params>();
        /// <summary>
        /// Each inner array is one drop group: its header row with an id first, then the id-less
        /// rows that followed it.
        /// </summary>
        private static xlsdata.Drops.Params[][] m_drops = new xlsdata.Drops.Params[0][];
        /// <summary>
        /// Drop item rows kept in table order, only those that name an item.
        /// </summary>
        private static xlsdata.DropItems.Params[] m_dropItems = new xlsdata.DropItems.Params[0];
        private static Dictionary<string, xlsdata.HP.Params> m_hps = new Dictionary<string, xlsdata.HP.Params>();
        private static Dictionary<string, xlsdata.Interactables.Params> m_interactables = new Dictionary<string, xlsdata.Interactables.Params>();

        /// <summary>
        /// Rebuilds every table from the loaded source. When no source is obtained, all tables keep
        /// their current contents (empty at startup).
        /// </summary>
        public static void Init()
        {
            IParams source = ResourceHelper.Load<GameParamManager_Params>("Core/GameParamManager", false);
            if (source == null)
                return;

            // Weapon and hat rows number upgrades from 1, so zeroBased is false and upgrade 1
            // lands in slot 0.
            LoadUpgrades<xlsdata.Weapons.Params>(source.weapons.data, p => p.id, p => p.upgrade, false, m_weapons);
            LoadUpgrades<xlsdata.Hats.Params>(source.hats.data, p => p.id, p => p.upgrade, false, m_hats);

            // Items, enemies, HP and interactables are stored as the rows themselves; islands are
            // wrapped in Island objects built from their row.
            LoadParams<xlsdata.Items.Params, xlsdata.Items.Params>(source.items.data, p => p.id, p => p, m_itemParams);
            LoadParams<xlsdata.Islands.Params, Island>(source.islands.data, p => p.id, p => new Island(p), m_islands);
            LoadParams<xlsdata.Enemies.Params, xlsdata.Enemies.Params>(source.enemies.data, p => p.id, p => p, m_enemies);
            LoadParams<xlsdata.HP.Params, xlsdata.HP.Params>(source.hp.data, p => p.id, p => p, m_hps);
            LoadParams<xlsdata.Interactables.Params, xlsdata.Interactables.Params>(source.interactables.data, p => p.id, p => p, m_interactables);

            // Building upgrades and hero levels are already zero-based, so level 0 lands in slot
            // 0.
            LoadUpgrades<xlsdata.Buildings.Params>(source.buildings.data, p => p.id, p => p.upgrade, true, m_buildings);
            LoadUpgrades<xlsdata.Heroes.Params>(source.heroes.data, p => p.id, p => p.level, true, m_heroes);

            // a row with an id starts a new drop group, rows without an id belong to the current group
            List<xlsdata.Drops.Params> group = new List<xlsdata.Drops.Params>(16);
            // Finished groups; the current group is only pushed here when the next header row
            // arrives or the loop ends.
            List<xlsdata.Drops.Params[]> groups = new List<xlsdata.Drops.Params[]>(64);
            foreach (xlsdata.Drops.Params drop in source.drops.data)
            {
                // A header row closes the previous group before it is tested, so even a rejected
                // header ends the group above it.
                if (!string.IsNullOrEmpty(drop.id))
                {
                    if (group.Count > 0)
                    {
                        groups.Add(group.ToArray());
                        group.Clear();
                    }
                    // A header with zero or negative prob is skipped while the group stays empty,
                    // so the id-less rows after it are discarded at the orphan check too. For
                    // example, rows g1 (prob 0.5, with an item), y, g2 (prob 0), z give the single
                    // group [g1, y]; z is dropped.
                    if (drop.prob <= 0f)
                        continue;
                }
                else if (group.Count == 0)
                {
                    // Id-less rows before any accepted header have no group to join and are
                    // skipped.
                    continue;
                }

                // Header and follow-up rows alike must name an item with a positive count, and
                // need either a positive sub_prob or a positive always. A header failing this is
                // not added, which leaves the group empty and turns the rows after it into
                // orphans.
                if ((drop.sub_prob <= 0f && drop.always <= 0) || string.IsNullOrEmpty(drop.item) || drop.count <= 0)
                    continue;

                group.Add(drop);
            }
            // Flushes the final group, which no later header row would close.
            if (group.Count > 0)
                groups.Add(group.ToArray());
            m_drops = groups.ToArray();

            // Rows with an empty item are dropped; the rest keep their table order.
            List<xlsdata.DropItems.Params> dropItems = new List<xlsdata.DropItems.Params>(source.dropItems.data.Count);
            foreach (xlsdata.DropItems.Params dropItem in source.dropItems.data)
            {
                if (!string.IsNullOrEmpty(dropItem.item))
                    dropItems.Add(dropItem);
            }
            m_dropItems = dropItems.ToArray();
        }

        /// <summary>
        /// Lookups by id go through GetParams, which logs an error and returns null for an empty or
        /// unknown id. The plural getters return a fresh array of all entries.
        /// </summary>
        public static xlsdata.Weapons.Params[] GetWeapon(string id)
        {
            return GetParams(id, m_weapons, "weapon");
        }
        public static xlsdata.Weapons.Params[][] GetWeapons()
        {
            return GetParams(m_weapons);
        }
        public static xlsdata.Hats.Params[] GetHat(string id)
        {
            return GetParams(id, m_hats, "hat");
        }
        public static xlsdata.Hats.Params[][] GetHats()
        {
            return GetParams(m_hats);
        }
        public static xlsdata.Items.Params GetItem(string id)
        {
            return GetParams(id, m_itemParams, "item");
        }
        public static xlsdata.Items.Params[] GetItems()
        {
            return GetParams(m_itemParams);
        }
        /// <summary>
        /// Unlike the other lookups, an empty or unknown island id returns null without logging.
        /// </summary>
        public static Island GetIsland(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            Island island;
            m_islands.TryGetValue(id, out island);
            return island;
        }
        public static xlsdata.Enemies.Params GetEnemy(string id)
        {
            return GetParams(id, m_enemies, "enemy");
        }
        public static xlsdata.Buildings.Params[] GetBuilding(string id)
        {
            return GetParams(id, m_buildings, "building");
        }
        public static xlsdata.Buildings.Params[][] GetBuildings()
        {
            return GetParams(m_buildings);
        }
        public static xlsdata.Heroes.Params[] GetHero(string id)
        {
            return GetParams(id, m_heroes, "hero");
        }
        public static xlsdata.Heroes.Params[][] GetHeroes()
        {
            return GetParams(m_heroes);
        }
        public static xlsdata.HP.Params GetHP(string id)
        {
            return GetParams(id, m_hps, "hp");
        }
        public static xlsdata.Interactables.Params GetInteractable(string id)
        {
            return GetParams(id, m_interactables, "interactables");
        }
        /// <summary>
        /// Returns the stored array itself, so changes made by a caller alter the shared table.
        /// </summary>
        public static xlsdata.Drops.Params[][] GetDrops()
        {
            return m_drops;
        }
        public static xlsdata.DropItems.Params[] GetDropItems()
        {
            return m_dropItems;
        }

        /// <summary>
        /// Groups rows by id into Upgrades collectors, dropping rows with an empty id. It then
        /// replaces the target's contents with each id's gapless array. Rows may arrive in any
        /// order; a repeated slot keeps the later row.
        /// </summary>
        private static void LoadUpgrades<T>(IEnumerable<T> data, Func<T, string> getID, Func<T, int> getIndex, bool zeroBased, Dictionary<string, T[]> target) where T : class
        {
            Dictionary<string, Upgrades<T>> grouped = new Dictionary<string, Upgrades<T>>();
            foreach (T p in data)
            {
                string id = getID(p);
                if (string.IsNullOrEmpty(id))
                    continue;

                Upgrades<T> upgrades;
                if (!grouped.TryGetValue(id, out upgrades))
                {
                    upgrades = new Upgrades<T>();
                    grouped.Add(id, upgrades);
                }
                upgrades.AddUpgrade(getIndex(p), p, zeroBased);
            }

            // The target is cleared only after all rows are grouped, and it receives only ids seen
            // in this data.
            target.Clear();
            foreach (KeyValuePair<string, Upgrades<T>> pair in grouped)
            {
                target.Add(pair.Key, pair.Value.GetUpgrades());
            }
        }
        /// <summary>
        /// Clears the target and stores create(row) under each non-empty id. Later duplicates
        /// overwrite earlier ones because the indexer is used rather than Add.
        /// </summary>
        private static void LoadParams<TSource, TValue>(IEnumerable<TSource> data, Func<TSource, string> getID, Func<TSource, TValue> create, Dictionary<string, TValue> target)
        {
            target.Clear();
            foreach (TSource p in data)
            {
                string id = getID(p);
                if (string.IsNullOrEmpty(id))
                    continue;

                target[id] = create(p);
            }
        }

        private static void AddParam<T>(List<T> list, int index, T p)
        {
            if (p == null || index < 0 || index > MAX_UPGRADE_INDEX || index != list.Count)
                return;

            list.Add(p);
        }
        /// <summary>
        /// Shared lookup. The id is checked for emptiness before the dictionary is touched, and
        /// itemName only labels the error text. When silent is true, no error is logged.
        /// </summary>
        private static T GetParams<T>(string id, Dictionary<string, T> d, string itemName, bool silent = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                if (!silent)
                    LOG.Error("empty " + itemName + " name");
                return default(T);
            }

            T result;
            if (!d.TryGetValue(id, out result))
            {
                if (!silent)
                    LOG.Error("no params for " + itemName + " " + id);
                return default(T);
            }
            return result;
        }
        /// <summary>
        /// Copies the values into a new array in the dictionary's enumeration order. An empty
        /// dictionary yields an empty array.
        /// </summary>
        private static T[] GetParams<T>(Dictionary<string, T> d)
        {
            T[] result = new T[d.Count];
            d.Values.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Collects the rows of one id by slot, with a null placeholder for each slot not yet seen.
        /// </summary>
        private class Upgrades<T> where T : class
        {
            private List<T> m_upgrades = new List<T>();

            public Upgrades()
            {
            }

            public void AddUpgrade(int index, T p, bool zeroBased = true)
            {
                // One-based rows are shifted down here, so upgrade 0 in a one-based table becomes
                // -1 and is rejected below.
                if (!zeroBased)
                    index--;

                if (p == null || index < 0 || index > MAX_UPGRADE_INDEX)
                    return;

                // Pads with nulls up to the slot so rows can arrive out of order. Indices 2, 0, 1
                // give [null, null, c], then [a, null, c], then [a, b, c].
                for (int i = m_upgrades.Count; i < index + 1; i++)
                {
                    m_upgrades.Add(null);
                }
                m_upgrades[index] = p;
            }
            /// <summary>
            /// Rows at slots 0, 1 and 3 leave [a, b, null, d], and this returns [a, b]. A list with
            /// no gap is returned whole.
            /// </summary>
            public T[] GetUpgrades()
            {
                // upgrades stop at the first missing level
                int firstMissing = m_upgrades.IndexOf(null);
                if (firstMissing == -1)
                    return m_upgrades.ToArray();
                return m_upgrades.GetRange(0, firstMissing).ToArray();
            }
        }

        /// <summary>
        /// Source of the raw tables; Init reads the data collection of each one.
        /// </summary>
        public interface IParams
        {
            xlsdata.Weapons weapons { get; }
            xlsdata.Hats hats { get; }
            xlsdata.Items items { get; }
            xlsdata.Buildings buildings { get; }
            xlsdata.Heroes heroes { get; }
            xlsdata.Enemies enemies { get; }
            xlsdata.Islands islands { get; }
            xlsdata.Drops drops { get; }
            xlsdata.DropItems dropItems { get; }
            xlsdata.Interactables interactables { get; }
            xlsdata.HP hp { get; }
        }
    }
}
