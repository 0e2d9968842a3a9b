/*
 * Holds a location's objects keyed by loid, the list of deleted loids and the behaviours that need
 * per-frame updates. The serialized objects are the authored content. Init overlays a saved
 * LocationState on them, then initializes every object and registers its updatable behaviour.
 * GetState builds the reverse: deleted loids plus per-object changes compared with a reference
 * Location. At run time AddObject and DeleteObject keep the dictionary, deleted list and update
 * list in step, and Update ticks the registered behaviours.
 */
using rpg.game;
using rpg.gameitem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using pellavel;
using pellavel.math;
using pellavel.utils;
using UnityEngine;

namespace rpg.location
{
    /// <summary>
    /// Saved difference from the authored location: the deleted loids, plus changed or runtime
    /// objects keyed by loid.
    /// </summary>
    public class LocationState
    {
        public string[] deletedObjects;
        public Dictionary<string, LocationObject> objects;
    }

    [DataContract]
    public class Location : ILocation
    {
        private string m_locationID;
        /// <summary>
        /// Authored objects from serialization; runtime additions join this dictionary too.
        /// </summary>
        [DataMember] private Dictionary<string, LocationObject> objects = new Dictionary<string, LocationObject>(128);
        /// <summary>
        /// Only loids removed at run time are listed here; re-adding a loid removes it again.
        /// </summary>
        private List<string> m_deletedObjects = new List<string>(128);
        /// <summary>
        /// Filled when an object is initialized, based on needUpdate at that moment, and not
        /// re-checked later.
        /// </summary>
        private List<IUpdatable> m_updatables = new List<IUpdatable>(128);

        [DataMember]
        public Transformation startPosition { get; set; }

        /// <summary>
        /// Expects objects to be filled by deserialization already; state may be null for a fresh
        /// location.
        /// </summary>
        public void Init(string locationID, LocationState state)
        {
            m_locationID = locationID;

            if (state != null)
            {
                // When state is given, deletedObjects must not be null, because AddRange throws on
                // null.
                m_deletedObjects.AddRange(state.deletedObjects);
                foreach(var d in state.deletedObjects)
                {
                    if (objects.ContainsKey(d)) objects.Remove(d);
                }

                foreach (var pair in state.objects)
                {
                    var newItem = pair.Value;
                    var loid = pair.Key;
                    LocationObject item;
                    if (!objects.TryGetValue(loid, out item))
                    {
                        // Saved objects with no authored counterpart are restored only if they are
                        // runtime objects; other entries are dropped.
                        if (newItem.runtime) objects[loid] = newItem;
                    }
                    else
                    {
                        // Existing objects merge the saved changes.
                        item.ApplyChanges(newItem);
                    }
                }
            }
            // Every object, restored runtime ones included, is initialized with null params, so
            // behaviours keep their deserialized values.
            foreach (var pair in objects)
            {
                InitObject(pair.Value, pair.Key, null);
            }
        }

        public LocationState GetState(Location initialState)
        {
            // Returns null instead of a state when there is nothing to compare against.
            if (initialState == null) return null;
            var state = new LocationState();
            state.deletedObjects = m_deletedObjects.ToArray();
            var objs = new Dictionary<string, LocationObject>();
            foreach (var pair in objects)
            {
                var item = pair.Value;
                // Runtime objects have no counterpart in the reference, so the lookup passes null;
                // objects whose changes are null are left out.
                var changes = item.GetChanges(initialState.GetObjectInt(pair.Key));
                if (changes != null) objs.Add(pair.Key, changes);
            }
            state.objects = objs;
            return state;
        }

        public ILocationObject GetObject(string loid)
        {
            return GetObjectInt(loid);
        }

        public bool Exist(string loid)
        {
            return objects.ContainsKey(loid);
        }

        public T GetBehavior<T>(string loid) where T : class
        {
            var item = GetObjectInt(loid);
            if (item == null) return null;
            return item.behavior as T;
        }

        public T GetGameItem<T>(string loid) where T : GameItem
        {
            var item = GetObjectInt(loid);
            if (item == null) return null;
            return item.gameItem as T;
        }

        public ILocationObject[] GetRuntimeObjects()
        {
            return objects.Values.Where(lo => lo.runtime).ToArray();
        }

        public bool IsDeleted(string loid)
        {
            return m_deletedObjects.Contains(loid);
        }

        public ILocationObject AddRuntimeObject(GameItem gameItem, ITransformation transform, LocationObjectParams param = null, string loid = null)
        {
            return AddObject(gameItem, transform, param, loid);
        }

        private LocationObject AddObject(GameItem gameItem, ITransformation transform, LocationObjectParams param, string loid)
        {
            if (!gameItem) return null;
            // The loid is chosen in this order: the explicit one, then the item's instanceID for
            // instance items, then a generated ID.
            if (string.IsNullOrEmpty(loid)) loid = gameItem.instance ? gameItem.instanceID : UniqueIDGenerator.GenerateID();
            LocationObject lo = GetObjectInt(loid);
            if (lo != null)
            {
                // Adding the same item under its loid again returns the existing object; a
                // different item under that loid logs an error and returns null.
                if (lo.gameItem == gameItem) return lo;
                Error("already contains loid=", loid, " with different object " + lo.gameItem.itemID + ". new object " + gameItem.itemID);
                return null;
            }
            lo = new LocationObject
            {
                transform = transform.asTransformation,
                runtime = true,
            };
            lo.SetGameItem(gameItem);

            // Initialized before insertion, which also registers its updatable behaviour.
            InitObject(lo, loid, param);

            objects.Add(loid, lo);
            var i = m_deletedObjects.IndexOf(loid);
            // Re-adding a deleted loid cancels its deletion in the saved state.
            if (i != -1) m_deletedObjects.RemoveAt(i);

            return lo;
        }

        public void DeleteObject(string loid)
        {
            var lo = GetObjectInt(loid);
            // An unknown loid logs an error and changes nothing.
            if (!lo)
            {
                Error("location does not contain object with loid ", loid);
                return;
            }
            // Keeps the deleted list free of duplicates.
            if (!m_deletedObjects.Contains(loid)) m_deletedObjects.Add(loid);
            objects.Remove(loid);

            var updatable = lo.behavior as IUpdatable;
            // Unregistered so a deleted behaviour is no longer ticked.
            if (updatable != null) m_updatables.Remove(updatable);

            DeinitObject(lo);
        }

        public void Update(float dt)
        {
            foreach (var u in m_updatables)
            {
                u.Update(dt);
            }
        }

        public void SetObjectState_Active(string loid, bool active)
        {
            var lo = GetObjectInt(loid);
            // Unknown loids are ignored silently, as they are in both transform setters.
            if (lo) lo.active = active;
        }

        public void SetObjectState_Transform(string loid, Transformation t)
        {
            var lo = GetObjectInt(loid);
            if (lo) lo.UpdateState_Transformation(t);
        }

        public void SetObjectState_Transform(string loid, Transform t)
        {
            var lo = GetObjectInt(loid);
            // A Unity Transform is converted into a Transformation before it is applied.
            if (lo) lo.UpdateState_Transformation(new Transformation(t));
        }

        public ILocationObject[] GetAllLocationObjects()
        {
            return objects.Values.ToArray();
        }

        private void InitObject(LocationObject lo, string loid, LocationObjectParams param)
        {
            lo.Init(loid, param);
            var updatable = lo.behavior as IUpdatable;
            // A base Interactable with zero duration is not registered, and it never gets an
            // Update call from here.
            if (updatable != null && updatable.needUpdate) m_updatables.Add(updatable);
        }

        private void DeinitObject(LocationObject lo)
        {
        }

        private LocationObject GetObjectInt(string loid)
        {
            // A null or empty loid returns null without a lookup.
            if (string.IsNullOrEmpty(loid)) return null;
            LocationObject o;
            objects.TryGetValue(loid, out o);
            return o;
        }

        private void Error(params object[] p)
        {
            // Prefixes the message with the location ID.
            LOG.Error(p.AddToBegin("Location ", m_locationID, ":"));
        }
    }
}
