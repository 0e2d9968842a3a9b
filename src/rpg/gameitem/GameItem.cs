/*
 * Base for serializable game items identified by a string ID whose prefix decides the item kind.
 * The ID is the only data stored here; derived classes supply the kind, price, level and save
 * state by overriding properties. Two items are equal when their instance IDs match. The kind and
 * ID together build a Resources path, and upgrade variants add a suffix to it. That path is used
 * to load icons and to instantiate prefabs, falling back to the default prefab when an upgrade
 * variant is absent.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using pellavel;
using pellavel.store;
using rpg.gameobject;

namespace rpg.gameitem
{
    /// <summary>
    /// Only fields marked DataMember are serialized, so here only the ID survives a round trip;
    /// subclasses rebuild anything else in the OnDeserialized hook.
    /// </summary>
    [DataContract]
    public abstract class GameItem : IGood, IItem
    {
        /// <summary>
        /// None marks an ID with no known prefix; GetPrefabPath yields an empty path for it.
        /// </summary>
        public enum Type
        {
            None         = 0,
            Weapon       = 1,
            Hat          = 2,
            Item         = 3,
            Hero         = 4,
            Enemy        = 5,
            Interactable = 6,
            HP           = 7,
            LocObject    = 8
        };

        /// <summary>
        /// Item ID backing itemID; the parameterless constructor leaves it null until
        /// deserialization sets it.
        /// </summary>
        [DataMember] private string ii;

        public abstract Type    type { get; }

        protected               GameItem(string itemID) { ii = itemID; }
        protected               GameItem()              {}

        string IItem.           id
        {
            get { return itemID; }
        }

        public virtual bool     lifetime    { get { return false; } }
        public virtual IPrice   price       { get { return null; } }
        public virtual IStorePrice  sellPrice  { get { return null; } }

        public string           itemID      { get { return ii; } }
        /// <summary>
        /// Defaults to itemID, so two non-instance items with the same ID are equal and hash alike;
        /// instance subclasses override it to tell copies apart.
        /// </summary>
        public virtual string   instanceID  { get { return itemID; } }
        public virtual bool     instance    { get { return false; } }
        public virtual int      minHeroLevel{ get { return 0; } }

        /// <summary>
        /// Unless overridden, an item needs saving exactly when it reports a change.
        /// </summary>
        public virtual bool     needSave    { get { return changed; } }
        public virtual bool     changed     { get { return false; } }

        /// <summary>
        /// Each cast returns null when the item is not of that subclass, so callers can test the
        /// result with the bool conversion.
        /// </summary>
        public Hero             asHero          { get { return this as Hero; } }
        public Weapon           asWeapon        { get { return this as Weapon; } }
        public Hat              asHat           { get { return this as Hat; } }
        public HP               asHP            { get { return this as HP; } }
        public Item             asItem          { get { return this as Item; } }
        public Enemy            asEnemy         { get { return this as Enemy; } }
        public Interactable     asInteractable  { get { return this as Interactable; } }

        /// <summary>
        /// File name inside the type folder; defaults to the ID, and subclasses can point several
        /// IDs at one asset.
        /// </summary>
        protected virtual string prefabPath     { get { return itemID; } }

        /// <summary>
        /// Called by the serializer once the object is filled; forwards to the virtual hook so
        /// subclasses need no attribute of their own.
        /// </summary>
        [OnDeserialized]
        private void            _OnDeserialized(StreamingContext context)   { OnDeserialized(); }
        protected virtual void  OnDeserialized()                            {}

        public static bool      IsGameItemID(string itemID)                 { return GetGameItemType(itemID) != Type.None; }
        /// <summary>
        /// Null or empty IDs give None; otherwise the first matching prefix wins, and the check is
        /// case-sensitive, e.g. "hat_red" gives Hat but "Hat_red" gives None.
        /// </summary>
        public static Type      GetGameItemType(string itemID)
        {
            if (!string.IsNullOrEmpty(itemID))
            {
                     if (itemID.StartsWith("weapon_"))      return Type.Weapon;
                else if (itemID.StartsWith("hat_"))         return Type.Hat;
                else if (itemID.StartsWith("hero_"))        return Type.Hero;
                else if (itemID.StartsWith("item_"))        return Type.Item;
                else if (itemID.StartsWith("locobj_"))      return Type.LocObject;
                else if (itemID.StartsWith("enemy_"))       return Type.Enemy;
                else if (itemID.StartsWith("hp_"))          return Type.HP;
                else if (itemID.StartsWith("inter_"))       return Type.Interactable;
            }
            return Type.None;
        }

        /// <summary>
        /// Casting to object avoids calling this operator again. Two nulls are equal, and a single
        /// null is unequal to any item; otherwise the result is an instanceID string comparison.
        /// </summary>
        public static bool      operator == (GameItem r1, GameItem r2)      { return ((object)r1 == null || (object)r2 == null) ? (object)r1 == null && (object)r2 == null : r1.instanceID == r2.instanceID; }
        public static bool      operator != (GameItem r1, GameItem r2)      { return !(r1 == r2); }

        /// <summary>
        /// Non-GameItem objects are never equal; everything else defers to the == operator so both
        /// stay consistent.
        /// </summary>
        public override bool    Equals(object obj)
        {
            if (obj == null) return false;
            var gi = obj as GameItem;
            if (gi == null) return false;
            return this == gi;
        }

        /// <summary>
        /// Hashes the same key the equality uses, so equal items land in the same dictionary
        /// bucket.
        /// </summary>
        public override int GetHashCode()                                   { return instanceID.GetHashCode(); }
        /// <summary>
        /// Only a null check; lets code write `if (item)` or `upgradable ? ... : ...` as in
        /// InstantiateGIObject.
        /// </summary>
        public static implicit operator bool(GameItem r)                    { return (object)r != null; }

        /// <summary>
        /// Both texts come from the localization table: the ID is the title key, and the ID plus
        /// "_desc" is the description key.
        /// </summary>
        public string title         { get { return Localization.GetSubstitution(itemID); } }
        public string description   { get { return Localization.GetSubstitution(itemID + "_desc"); } }

        public Sprite           LoadIcon()                  { return LoadIcon(-1); }
        /// <summary>
        /// An index of -1 means no upgrade suffix. A missing asset is logged and the null result is
        /// returned to the caller.
        /// </summary>
        public Sprite           LoadIcon(int upgradeIndex)
        {
            var icon = Resources.Load<Sprite>(GetIconPath(upgradeIndex));
            if (!icon)  LOG.Error("unable to load icon for game item '" + itemID + "'");
            return icon;
        }

        public Texture          LoadIconTexture()                           { return LoadIconTexture(-1); }
        public Texture          LoadIconTexture(int upgradeIndex)
        {
            var iconTexture = Resources.Load<Texture>(GetIconPath(upgradeIndex));
            if (!iconTexture)   LOG.Error("unable to load icon texture for game item '" + itemID + "'");
            return iconTexture;
        }

        public T                LoadGameObjectPrefab<T>(int upgradeIndex)   where T : GameItemObject   { return LoadGameObjectPrefab<T>(upgradeIndex, false); }
        public GameItemObject   InstantiateGIObject(string loid, bool initialize = true)                { return InstantiateGIObject<GameItemObject>(loid, -1, initialize); }
        /// <summary>
        /// Upgradable items use their current upgrade index; other items use -1, the default
        /// prefab.
        /// </summary>
        public T                InstantiateGIObject<T>(string loid, bool initialize = true) where T : GameItemObject
        {
            var upgradable = this as UpgradableGameItem;
            return InstantiateGIObject<T>(loid, upgradable ? upgradable.upgradeIndex : -1, initialize);
        }
        /// <summary>
        /// The upgrade variant is tried silently, then the default prefab with error logging. If
        /// both are missing, the method returns null. Example: index 2 on "weapon_sword" tries
        /// "Weapons/weapon_sword_2", then "Weapons/weapon_sword".
        /// </summary>
        public T                InstantiateGIObject<T>(string loid, int upgradeIndex, bool initialize = true) where T : GameItemObject
        {
            var prefab = LoadGameObjectPrefab<T>(upgradeIndex, true);
            if (!prefab)
            {
                prefab = LoadGameObjectPrefab<T>(-1, false);        // if upgrade object was not loaded then try to load default one
                if (!prefab) return null;
            }

            var go  = UnityEngine.Object.Instantiate<T>(prefab);
            // With initialize set, the clone is bound to this item and the loid; otherwise only
            // the loid is stored.
            var gio = go.GetComponent<GameItemObject>();

            if (initialize) gio.InitGameItemObject(this, loid);
            else            gio.SetLOID(loid);

            return go;
        }

        /// <summary>
        /// When silent is set, the error log is skipped, so a missing upgrade variant can fall back
        /// without noise.
        /// </summary>
        private T       LoadGameObjectPrefab<T>(int upgradeIndex, bool silent) where T : GameItemObject
        {
            var path = GetPrefabPath(upgradeIndex);
            var go   = Resources.Load<T>(path);
            if (!go && !silent)
            {
                LOG.Error("unable to load prefab for game item '" + itemID + "' path=" + path);
            }
            return go;
        }

        /// <summary>
        /// The path is the type folder, then prefabPath, then "_" and the index when the index is
        /// not -1, e.g. Hat, "hat_red" and index 1 give "Hats/hat_red_1".
        /// </summary>
        private string  GetPrefabPath(int upgradeIndex)
        {
            string typeFolder, upgradeSuffix;
            switch (type)
            {
                case Type.Hero:         typeFolder = "Heroes/";         break;
                case Type.Weapon:       typeFolder = "Weapons/";        break;
                case Type.Hat:          typeFolder = "Hats/";           break;
                case Type.Item:         typeFolder = "Items/";          break;
                case Type.Interactable: typeFolder = "Interactables/";  break;
                case Type.HP:           typeFolder = "HPs/";            break;
                case Type.Enemy:        typeFolder = "Enemies/";        break;
                case Type.LocObject:    typeFolder = "LocObjects/";     break;
                default:                return string.Empty;
            }
                 if (upgradeIndex != -1)    upgradeSuffix = "_" + upgradeIndex;
            else                            upgradeSuffix = string.Empty;

            return typeFolder + prefabPath + upgradeSuffix;
        }

        /// <summary>
        /// Icons mirror the prefab tree under "Icons/", e.g. "Icons/Hats/hat_red_1".
        /// </summary>
        private string  GetIconPath(int upgradeIndex) { return "Icons/" + GetPrefabPath(upgradeIndex); }
    }
}
