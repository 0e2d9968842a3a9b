/*
 * Draws a minimap for the current location. Init turns the level's render bounds into a uniform
 * scale and centring offset for the map image. It then clones hidden template markers for exits,
 * treasures, doors, gates and torches at their world positions. Opening the window can render the
 * map texture through a supplied callback, and each ManualUpdate calls UpdateMap. UpdateMap finds
 * NPCs, switches markers by object state, moves the hero and task markers, and hides markers that
 * fall outside the map rect. On DunGen levels a location marker also stays hidden until a tile
 * under it has been visited.
 */
using DunGen;
using rpg.game;
using rpg.gameobject;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using pellavel;

namespace rpg.ui
{
    public class UIMap : Window
    {
        /// <summary>
        /// The marker fields below are templates in the scene. Init hides them, and CreateMarker
        /// clones them next to the template, so the templates themselves are never shown on the
        /// map.
        /// </summary>
        [SerializeField]
        private RawImage _Map;
        [SerializeField]
        private Text _LevelName;

        [SerializeField]
        private RectTransform _HeroMarker;
        [SerializeField]
        private RectTransform[] _HeroCoopMarkers;
        [SerializeField]
        private RectTransform _TreasureMarker;
        [SerializeField]
        private RectTransform _NPCMarker;
        [SerializeField]
        private RectTransform _NPCNewQuestMarker;
        [SerializeField]
        private RectTransform _TaskMarker;
        [SerializeField]
        private RectTransform _ExitMarker;
        [SerializeField]
        private RectTransform _DungeonMarker;
        [SerializeField]
        private RectTransform _DoorMarker;
        [SerializeField]
        private RectTransform _KeyMarker;
        [SerializeField]
        private RectTransform _TorchMarker;
        [SerializeField]
        private RectTransform _UsedTorchMarker;

        /// <summary>
        /// Bounds used by GetMapPos and GetWorldPos. World positions are measured from its min
        /// corner.
        /// </summary>
        private Bounds m_levelBounds;
        /// <summary>
        /// Null when the level is not a DunGen level. Visited and GetTiles both treat that case as
        /// "no tile restriction".
        /// </summary>
        private Level_DunGen m_dungenLevel;
        
        /// <summary>
        /// Optional callback that draws the map into the texture made in OnOpenWindow. It stays
        /// null when the map is initialised with a ready texture.
        /// </summary>
        private System.Action<Texture2D> m_renderMap;
        public delegate bool GetTaskPoint(out Vector3 taskPos);
        /// <summary>
        /// Optional source of a world point for the task marker. A false return hides that marker.
        /// </summary>
        private GetTaskPoint m_getTaskPoint;
        private Texture2D m_texture;

        /// <summary>
        /// World-to-map factor and map-space position of the bounds' min corner. They are set in
        /// Init and used by GetMapPos and its inverse.
        /// </summary>
        private Vector2 m_scale;
        private Vector2 m_offset;
        private float m_markerScale;
        /// <summary>
        /// Set only after Init(level) has finished. Until then UpdateMap does nothing, so opening
        /// or updating the window early shows no markers.
        /// </summary>
        private bool m_initialized;

        private List<NPC> m_npcs = new List<NPC>();
        private List<Marker> m_exits = new List<Marker>();
        private List<Marker> m_treasures = new List<Marker>();
        private List<Marker> m_doors = new List<Marker>();
        private List<Marker> m_torches = new List<Marker>();
        private List<Marker> m_usedTorches = new List<Marker>();

        /// <summary>
        /// Uses a texture that is already drawn. This overload sets no render callback, so
        /// OnOpenWindow only refreshes markers.
        /// </summary>
        public void Init(Texture2D texture, LevelBase level)
        {
            try
            {
                _Map.texture = texture;
                Init(level);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the render callback and the task-point getter, then builds the markers. The
        /// texture is drawn later, when the window opens.
        /// </summary>
        public void Init(System.Action<Texture2D> renderMapTexture, GetTaskPoint getTaskPoint, LevelBase level)
        {
            try
            {
                m_renderMap = renderMapTexture;
                m_getTaskPoint = getTaskPoint;
                Init(level);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Computes the world-to-map mapping and creates one marker per active location object of a
        /// mapped kind. This must run before any marker work, because CreateMarker already uses
        /// m_scale and m_offset to place clones.
        /// </summary>
        private void Init(LevelBase level)
        {
            m_levelBounds = level.mapRenderBounds;
            m_dungenLevel = level as Level_DunGen;
            
            var isDungeon = Game.IsDungeonLevel(App.game.currentLocationID);
            _NPCMarker.gameObject.SetActive(false);
            _NPCNewQuestMarker.gameObject.SetActive(false);
            _TaskMarker.gameObject.SetActive(false);
            _ExitMarker.gameObject.SetActive(false);
            _DungeonMarker.gameObject.SetActive(false);
            _TreasureMarker.gameObject.SetActive(false);
            _DoorMarker.gameObject.SetActive(false);
            _KeyMarker.gameObject.SetActive(false);
            _TorchMarker.gameObject.SetActive(false);
            _UsedTorchMarker.gameObject.SetActive(false);
            // The current location ID doubles as the localization key for the level title.
            _LevelName.text = Localization.GetSubstitution(App.game.currentLocationID);

            var mapSize = _Map.rectTransform.rect;
            var levelSize = m_levelBounds.size.To2D() + Vector2.zero;
            // Both axes use the larger level side, so the map keeps the level's aspect ratio and
            // the longer side fills the image.
            float maxSize = Mathf.Max(levelSize.x, levelSize.y);
            var s = 1f / maxSize;
            var scale = new Vector2(s, s);
            m_scale = Vector2.Scale(mapSize.size, scale);
            m_offset = mapSize.min;
            // Centres the shorter side. Example: a 512x512 map with min (-256,-256) and a 100x50
            // level gives s = 0.01 and m_scale = (5.12, 5.12). The unused fraction is (0, 0.5),
            // which gives a shift of (0, 128), so m_offset = (-256, -128). The level's far corner
            // (100, 50) then lands at (256, 128).
            m_offset += Vector2.Scale(Vector2.Scale(mapSize.size,
                Vector2.one - Vector2.Scale(levelSize, scale)), new Vector2(0.5f, 0.5f));

            m_markerScale = Mathf.Max(Mathf.Clamp01(120/maxSize), 0.7f);
            m_markerScale = 1f;

            var locationObjects = App.game.GetCurrentLocation().GetAllLocationObjects();
            foreach (var lo in locationObjects)
            {
                // Objects that are inactive when the map is built get no marker at all. Later
                // activation does not add one.
                if (!lo.active)
                    continue;
                switch (lo.behaviorType)
                {
                    case rpg.location.BehaviorType.iExit:
                        // Exits use the dungeon icon when either the current location or the
                        // exit's target location is a dungeon.
                        var exitMarkerPrefab = (isDungeon || Game.IsDungeonLevel(lo.behavior.asExit.location)) ? _DungeonMarker : _ExitMarker;
                        m_exits.Add(CreateMarker(exitMarkerPrefab, lo));
                        break;
                    case rpg.location.BehaviorType.iTreasure:
                        m_treasures.Add(CreateMarker(_TreasureMarker, lo));
                        break;
                    case rpg.location.BehaviorType.iDoor:
                        m_doors.Add(CreateMarker(_DoorMarker, lo));
                        break;
                    case rpg.location.BehaviorType.iGate:
                        m_doors.Add(CreateMarker(_DoorMarker, lo));
                        break;
                    case rpg.location.BehaviorType.iTorch:
                        m_torches.Add(CreateMarker(_TorchMarker, lo));
                        // Each torch gets two markers at the same spot. UpdateMap shows the unlit
                        // one until the torch has been interacted with, then the used one.
                        m_usedTorches.Add(CreateMarker(_UsedTorchMarker, lo));
                        break;
                }
            }

            var markerScale = new Vector3(m_markerScale, m_markerScale, m_markerScale);
            // Single player uses the one hero marker. Coop hides it and uses the per-player
            // markers, which UpdateMap switches on for heroes it finds.
            if (!App.isCoop)
            {
                _HeroMarker.transform.localScale = markerScale;
                _HeroCoopMarkers.ForEach(m => m.gameObject.SetActive(false));
            }
            else
            {
                _HeroMarker.gameObject.SetActive(false);
                _HeroCoopMarkers.ForEach(m => m.transform.localScale = markerScale);
            }

            m_initialized = true;
        }

        /// <summary>
        /// The 1024x1024 texture is created once and reused. The callback redraws into it every
        /// time the window opens, and the markers are refreshed straight away instead of waiting
        /// for the next update.
        /// </summary>
        protected override void OnOpenWindow()
        {
            try
            {
                if (m_renderMap != null)
                {
                    if (!m_texture)
                    {
                        m_texture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
                        m_texture.wrapMode = TextureWrapMode.Clamp;
                        _Map.texture = m_texture;
                    }
                    m_renderMap(m_texture); 
                }
                UpdateMap();
            }
            catch (Exception)
            {
            }
        }

        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);
            UpdateMap();
        }
        
        protected override void OnCloseWindow()
        {
        }

        public void TeleportToPoint(UnityEngine.EventSystems.BaseEventData e)
        {
        }

        /// <summary>
        /// NPCs are added only once, matched by reference. Their markers are placed from the
        /// location object's position at creation and are not moved afterwards.
        /// </summary>
        private void AddNPC(HIO_NPC npc)
        {
            if (!npc)
                return;
            var _npc = m_npcs.Find(_n => _n.npc == npc);
            if (_npc != null)
                return;

            var lo = App.game.location.GetObject(npc.loid);
            _npc = new NPC();
            _npc.npc = npc;
            _npc.marker = CreateMarker(_NPCMarker, lo);
            _npc.needInteractionMarker = CreateMarker(_NPCNewQuestMarker, lo);
            // The nested NPC class has no access to this window, so it is given the Marker
            // overload of SetActive to show or hide its markers.
            _npc.setActive = SetActive;
            m_npcs.Add(_npc);
            _npc.Hide();
        }

        private void UpdateMap()
        {
            if (!m_initialized)
                return;

            // This scene search runs on every update, so NPCs that spawn after Init still get
            // markers.
            foreach (var npc in FindObjectsOfType<HIO_NPC>())
            {
                AddNPC(npc);
            }

            m_exits.ForEach(e => SetActive(e, e.lo.active));
            m_doors.ForEach(e => SetActive(e, e.lo.active));
            // Torch state comes from the Interactable behaviour. An interacted torch hides this
            // marker and shows its twin in m_usedTorches.
            m_torches.ForEach(e => SetActive(e, e.lo.active && !e.lo.behavior.As<rpg.location.Interactable>().interacted));
            m_usedTorches.ForEach(e => SetActive(e, e.lo.active && e.lo.behavior.As<rpg.location.Interactable>().interacted));
            m_treasures.ForEach(t =>
            {
                // A treasure stays on the map only while it is active, not yet dug up and not
                // hidden.
                var active = t.lo.active && !t.lo.behavior.As<rpg.location.Interactable_Treasure>().digged && !t.lo.behavior.hidden;
                SetActive(t, active);
            });

            // All coop markers are hidden first, so a player without a location object this frame
            // leaves no stale marker behind.
            _HeroCoopMarkers.ForEach(m => m.gameObject.SetActive(false));
            foreach (var hero in App.game.heroes)
            {
                var lo = App.game.location.GetObject(hero.instanceID);
                if (lo == null)
                    continue;
                RectTransform marker;
                if(!App.isCoop)
                    marker = _HeroMarker;
                else
                    marker = _HeroCoopMarkers[App.coop.GetPlayer(hero.instanceID).coopID];
                marker.gameObject.SetActive(true);
                // Hero markers skip SetActive, so they are shown even when their position falls
                // outside the map rect.
                SetPos(marker, lo.transform.position.asVector);
            }

            foreach(var npc in m_npcs)
            {
                // A destroyed NPC, or one whose GameObject is inactive, hides both of its markers.
                // Otherwise Show picks one of them.
                if (!npc.npc || !npc.npc.gameObject.activeSelf)
                {
                    npc.Hide();
                    continue;
                }
                else
                {
                    npc.Show();
                }
            }

            if (m_getTaskPoint != null && m_getTaskPoint.Invoke(out Vector3 taskPos))
            {
                _TaskMarker.gameObject.SetActive(true);
                SetPos(_TaskMarker, taskPos);
            }
            else
            {
                _TaskMarker.gameObject.SetActive(false);
            }
        }
        
        private Vector2 GetMapPos(Vector3 pos)
        {
            // Subtracts the bounds' min, projects to 2D, then applies the scale and the centring
            // offset computed in Init.
            var worldPos = (pos - m_levelBounds.min).To2D();
            var mapPos = Vector2.Scale(worldPos, m_scale) + m_offset;
            return mapPos;
        }

        private Vector3 GetWorldPos(Vector2 pos)
        {
            // Inverse of GetMapPos. It removes the offset and divides by the scale per axis, then
            // shifts back by the bounds' min.
            var mapPos = Vector2.Scale(pos - m_offset, new Vector2(1f / m_scale.x, 1f / m_scale.y));
            var worldPos = mapPos.To3D() + m_levelBounds.min;
            return worldPos;
        }

        private void SetPos(RectTransform marker, Vector3 pos)
        {
            marker.localPosition = GetMapPos(pos);
        }

        private void SetPos(RectTransform marker, Transform obj)
        {
            SetPos(marker, obj.position);
        }

        private void SetActive(Marker m, bool active)
        {
            // A location marker needs both its object state and a visited tile (or no tile
            // restriction) to be shown.
            SetActive(m.marker, active && Visited(m));
        }

        private void SetActive(RectTransform m, bool active)
        {
            // Any marker whose local position lies outside the map image rect is hidden, even when
            // it should be active.
            m.gameObject.SetActive(active && _Map.rectTransform.rect.Contains(m.localPosition));
        }

        private bool Visited(Marker m)
        {
            // True when the level is not DunGen, when no tile overlapped the object, or when at
            // least one overlapping tile has been visited.
            return !m_dungenLevel || m.tiles == null || m.tiles.Length == 0 || m.tiles.Any(t => m_dungenLevel.IsTileVisited(t));
        }

        private class Marker
        {
            public rpg.location.ILocationObject lo;
            public RectTransform marker;
            public Tile[] tiles;
        }

        private class NPC
        {
            public HIO_NPC npc;
            public Marker marker;
            public Marker needInteractionMarker;
            public System.Action<Marker, bool> setActive;

            public void Show()
            {
                // Exactly one of the two markers is shown, depending on whether the NPC currently
                // needs interaction.
                setActive(marker, !npc.needInteraction);
                setActive(needInteractionMarker, npc.needInteraction);
            }

            public void Hide()
            {
                setActive(marker, false);
                setActive(needInteractionMarker, false);
            }
        }

        private Marker CreateMarker(RectTransform prefab, rpg.location.ILocationObject lo)
        {
            var marker = Instantiate(prefab);
            marker.gameObject.SetActive(true);
            // Passing false keeps the clone's local values, so the clone is placed in the
            // template's parent space, the same space GetMapPos produces.
            marker.SetParent(prefab.parent, false);
            marker.localScale = new Vector3(m_markerScale, m_markerScale, m_markerScale);
            marker.localPosition = GetMapPos(lo.transform.position.asVector);
            return new Marker() { lo = lo, marker = marker, tiles = GetTiles(lo) };
        }

        private Tile[] GetTiles(rpg.location.ILocationObject lo)
        {
            if (!m_dungenLevel)
                return null;

            // Treats the object as a 1x1x1 box at its position and collects every DunGen tile
            // whose placement bounds overlap it. An object on a tile border can therefore belong
            // to several tiles.
            var objectBounds = new Bounds(lo.transform.position.asVector, Vector3.one);
            return m_dungenLevel.allTiles.Where(t => t.Placement.Bounds.Intersects(objectBounds)).ToArray();
        }
    }
}
