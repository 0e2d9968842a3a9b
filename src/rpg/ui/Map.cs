/*
 * Runs the world map: it turns the open levels and the roads between them into a graph, moves the
 * hero along shortest paths over that graph, and starts random road encounters or treasures as the
 * hero passes marked curve points. Init is called once. It restores the saved MapParams, builds
 * the Crossroad and Road graph, places the hero and calls BuildMap, which cuts revealed areas out
 * of a darkness mask and a terrain splat map. Each frame, ManualUpdate turns the current UI
 * selection into a MoveToCrossroad call and steps the active Path. The map curves raise
 * Road_onUnexpectedPoint for points along a road. LoadLevel saves MapParams under "world_map"
 * before it switches scenes. In coop, only the master (m_owner) drives movement; other players
 * mirror the hero's position and treasures through coop map events.
 */
using System.Collections.Generic;
using BansheeGz.BGSpline.Curve;
using rpg.game;
using Newtonsoft.Json;
using pellavel;
using pellavel.ui;
using pellavel.unity;
using pellavel.math;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization;
using System.Linq;
using System;
using UnityEngine.EventSystems;
using Random = pellavel.math.Random;
using Type = System.Type;
using Time = UnityEngine.Time;
using Touch = pellavel.ui.Touch;
using Event = rpg.PUNServer.Event;

namespace rpg.ui
{
    public class Map : MonoBehaviour
    {
        const string ROAD_POINT_FIELD_NAME = "roadPoint";
        /// <summary>
        /// Offset of the alpha byte inside one 4-byte RGBA32 pixel; the mask loops start at this
        /// offset and step by 4.
        /// </summary>
        const int ALPHA_BYTE = 3;
        const int R_BYTE = 0;
        const TextureFormat TEXTURE_FORMAT = TextureFormat.RGBA32;
        /// <summary>
        /// Side length in pixels of the square darkness mask. The splat map must have the same
        /// size, or the blend step stops in BuildMap.
        /// </summary>
        const int MASK_SIZE = 1024;

        [SerializeField]
        LocalTouchProvider _TouchEvents;
        [SerializeField]
        float _YScrollShift;
        [SerializeField]
        GameObject _EncounterUI;

        Level_Map m_level;
        Camera m_camera;
        /// <summary>
        /// Crossroad the map treats as the selected destination. ManualUpdate compares the UI
        /// selection against it, so a new path starts only when the selection changes.
        /// </summary>
        Crossroad m_focusedLevel;
        /// <summary>
        /// Road the hero stands on, partway along, after returning from a road event; it is null
        /// while the hero is at a crossroad.
        /// </summary>
        Road m_roadPointRoad;
        /// <summary>
        /// Active journey; null when the hero is idle.
        /// </summary>
        Path m_currentPath;
        /// <summary>
        /// Crossroad the hero rests at; it is null while travelling or while standing on a road
        /// point.
        /// </summary>
        Crossroad m_currentCrossroad;
        /// <summary>
        /// Scene chosen for a pending encounter.
        /// </summary>
        string m_roadEventScene;
        MapParams m_mapParams;
        /// <summary>
        /// Rolled once per Init; when false, Road_onUnexpectedPoint never starts events during this
        /// map visit.
        /// </summary>
        bool m_roadPointsAllowed;
        /// <summary>
        /// Set when an encounter opens. While it is true, ManualUpdate ignores selection changes
        /// but still advances the path.
        /// </summary>
        bool m_blockInteraction;
        /// <summary>
        /// Non-owner coop flag: becomes true once the hero's transform net view registers, which
        /// also stops the per-frame retry.
        /// </summary>
        bool m_heroNetViewAdded;
        /// <summary>
        /// True on the coop master (or in single player). Only the owner starts movement and road
        /// events.
        /// </summary>
        bool m_owner;

        CameraMoveData m_cameraMoveData = new CameraMoveData();
        /// <summary>
        /// Graph nodes keyed by level ID. Both regular levels and treasure road points are stored
        /// here, and Dijkstra runs over all values.
        /// </summary>
        Dictionary<string,Crossroad> m_crossroads = new Dictionary<string,Crossroad>();
        MapAutoScroll m_autoscroll = new MapAutoScroll();

        public void Init(Level_Map level)
        {
            // Order matters: the owner registers the hero's net view and marks the level ready at
            // once, while a non-owner becomes ready only after Map_SetHeroPos arrives in
            // OnMultiplayerEvent.
            Localization.LocalizeUI(gameObject);

            m_level = level;

            m_owner = App.isMaster;
            if(App.isCoop && m_owner)
                App.coop.AddNetView_Transform(
                    "hero",level.hero.gameObject,5);

            if(m_owner)
                m_level.ready = true;

            // One roll per map load decides whether road events can happen at all on this visit.
            m_roadPointsAllowed = Random.Default.NextProbability(
                GlobalParams.wordlMap.roadEventProb);

            // Missing save data starts a fresh MapParams, so every level state begins as None.
            m_mapParams = App.CurrentSave_LoadCustomData<MapParams>(
                "world_map");
            if(m_mapParams == null)
                m_mapParams = new MapParams();

            m_autoscroll.Init(level.mapScrollRect);
            m_autoscroll.yScrollShift = _YScrollShift;

            _TouchEvents.OnTouchEvent += OnTouch;

            m_camera = level.mapCamera;

            var last_level_id = App.game.previousLocationID;
            var bAllLevelsAreOpen_isTutorial = false;

            var gv = App.game.gameVariables;
            // Every level gets its press callback, but only open levels (plus the tutorial level)
            // become crossroads. While bAllLevelsAreOpen_isTutorial stays false, the open effect
            // plays for newly seen levels.
            foreach (var ml in level.levels)
            {
                ml.Init(OnLevelPressed, m_owner);
                if (!gv.IsLevelOpen(ml.levelID) && ml.levelID != "level_tutorial_v2" && !bAllLevelsAreOpen_isTutorial)
                    continue;

                var cr = new Crossroad(ml);
                // Add throws on a repeated level ID, so each levelID in level.levels has to be
                // unique.
                m_crossroads.Add(ml.levelID, cr);

                ml.SetOpen();

                var levelState = m_mapParams.GetLevelState(ml.levelID);
                // GetLevelState creates a None entry for a level seen for the first time. That
                // case shows the open effect once, selects the level and records it as Open, so
                // later loads skip it.
                switch (levelState.state)
                {
                    case LevelState.None:
                        if (!bAllLevelsAreOpen_isTutorial)
                            ml.ShowOpenEffect();
                        levelState.state = LevelState.Open;
                        ml.Select();
                        break;
                }
            }

            var roads = new List<Road>();

            // A road becomes a graph edge only when both of its end levels are open crossroads.
            // The unexpected-point handler is attached to every road, hidden ones included, and
            // the handler then rejects curves that are not the current road.
            foreach (MapRoad mr in m_level.GetRoads())
            {
                var visible = m_crossroads.ContainsKey(
                    mr.level1.levelID) && m_crossroads.ContainsKey(
                    mr.level2.levelID);

                mr.SetVisible(visible);
                mr.onUnexpectedPoint += Road_onUnexpectedPoint;

                if (!visible)
                    continue;

                var r = new Road(mr,
                    m_crossroads[mr.level1.levelID],
                    m_crossroads[mr.level2.levelID]);
                // Each edge is registered at both ends, which makes the graph undirected for
                // Dijkstra and BuildPath.
                r.crossroad1.roads.Add(r);
                r.crossroad2.roads.Add(r);

                roads.Add(r);
            }

            // Rebuilds treasure points opened on earlier visits: each saved point index is
            // resolved to its curve point's MapRoadPoint and becomes a crossroad with proxy roads.
            // Entries whose road or MapLevel no longer exists are skipped.
            foreach (var rl in m_mapParams.roadLevels)
            {
                var r = GetRoad(rl.level1,rl.level2);
                if (r == null)
                    continue;
                    
                var roadPoint = GetRoadPoint(
                    r.mapRoad.GetPoint(rl.pointIndex));
                if (roadPoint == null || 
                    roadPoint.mapLevel == null)
                    continue;
                roadPoint.mapLevel.Init(OnLevelPressed, m_owner);
                roadPoint.mapLevel.SetLevelID(rl.levelID);
                roadPoint.mapLevel.SetOpen();
                AddRoadPointCrossroad(
                    roadPoint.mapLevel,r,rl.pointIndex);
            }

            // Start crossroad selection: the previous location, then the camp, then the tutorial
            // level. Because of short-circuiting, an empty previous ID performs no lookup at all
            // and leaves m_currentCrossroad null, so the hero is not placed.
            if (!string.IsNullOrEmpty(last_level_id) &&
                !m_crossroads.TryGetValue(last_level_id,out m_currentCrossroad) &&
                !m_crossroads.TryGetValue("level_camp",out m_currentCrossroad))
            {
                m_currentCrossroad = m_crossroads["level_tutorial_v2"];
            }

            if(m_currentCrossroad != null)
            {
                if(App.isMaster)
                    m_currentCrossroad.level.Select();

                m_focusedLevel = m_currentCrossroad;

                // Resetting the first road from this crossroad and stopping it puts the curve at
                // its start, so r.position is where the crossroad sits on the road.
                if(m_currentCrossroad.roads.Count > 0)
                {
                    var r = m_currentCrossroad.roads[0];
                    r.Reset(m_currentCrossroad);
                    r.Stop();
                    
                    m_level.hero.transform.position = r.position;
                }
            }
            // Writes the camera's own position back, as a baseline for touch dragging.
            SetCameraPos(m_camera.transform.position);

            if(m_focusedLevel != null)
            {
                m_autoscroll.ScrollTo(m_focusedLevel.level.mapObject.transform);
                // Jumps straight to the focused level instead of animating the scroll.
                m_autoscroll.ScrollImmediately();
            }

            // The hero left the map from a road point (an encounter, or a treasure that has been
            // played). It is put back at that curve point on the saved road, and its crossroad
            // state is cleared, so the next selection moves it via m_roadPointRoad in
            // MoveToCrossroad.
            if(m_mapParams.onRoadPoint != null)
            {
                var rp = m_mapParams.onRoadPoint;
                var road = GetRoad(rp.level1,rp.level2);
                if(road != null)
                {
                    m_level.hero.transform.position = road.GetPosition(
                        rp.pointIndex);
                    m_roadPointRoad = road;

                    // Clearing the selection, together with a null m_focusedLevel, keeps
                    // ManualUpdate from re-selecting or moving until the player picks a level.
                    EventSystem.current.SetSelectedGameObject(null);
                    m_focusedLevel = null;
                    m_currentCrossroad = null;
                }
            }

            if(App.isCoop)
                App.coop.onMapEvent += OnMultiplayerEvent;

            // Runs last, after the open levels are known, to build the darkness mask and blended
            // splat map.
            BuildMap();
        }

        void OnDestroy()
        {
            // Mirrors the subscription made in Init so a destroyed map stops receiving coop
            // events.
            if(App.isCoop)
                App.coop.onMapEvent -= OnMultiplayerEvent;
        }

        public void LoadRoadEventLocation()
        {
            // Loads the encounter scene chosen in Road_onUnexpectedPoint; it does nothing if no
            // encounter has been picked.
            if(!string.IsNullOrEmpty(m_roadEventScene))
                LoadLevel(m_roadEventScene);
        }

        /// <summary>
        /// Per-frame driver; the caller supplies dt.
        /// </summary>
        public void ManualUpdate(float dt)
        {
            var scroll = m_level.mapScrollRect;
            // Axis input scrolls the map: value × sensitivity × dt × 0.5, clamped to the 0..1
            // normalized range. For example, value 1, sensitivity 10 and dt 0.02 move the position
            // by 0.1.
            var yScroll = GameInput.verticalScroll.value *  scroll.scrollSensitivity * dt * 0.5f;
            var xScroll = GameInput.horizontalScroll.value * scroll.scrollSensitivity * dt * 0.5f;

            scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + yScroll);
            scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition + xScroll);

            // Non-owners retry the net view registration every frame until it succeeds, then ask
            // the master for the hero's position once. They never process selection or movement.
            if(App.isCoop && !m_owner)
            {
                if(!m_heroNetViewAdded)
                {
                    m_heroNetViewAdded = App.coop.AddNetView_Transform(
                        "hero",m_level.hero.gameObject,5);
                    if(m_heroNetViewAdded)
                        App.coop.SendMap_GetHeroPos();
                }

                return;
            }

            if(!m_blockInteraction)
            {
                var focused_go = EventSystem.current.currentSelectedGameObject;
                if(EventSystem.current.currentSelectedGameObject)
                {
                    // Maps the selected UI object back to the crossroad whose level owns it; a
                    // selection that is not a level yields a null Value and is ignored.
                    var fc = m_crossroads.FirstOrDefault(c=>
                        c.Value.level.IsLevel(focused_go));
                    if(fc.Value != null && fc.Value != m_focusedLevel)
                    {
                        // A new destination is accepted only when the hero is idle or has just
                        // arrived. Arriving leaves the road point, so its saved state is cleared
                        // before pathing.
                        if(m_currentPath == null || m_currentPath.onRoad.arrived)
                        {
                            if(m_currentPath != null && m_currentPath.onRoad.arrived)
                            {
                                m_roadPointRoad = null;
                                m_mapParams.onRoadPoint = null;
                            }

                            MoveToCrossroad(fc.Value);
                        }
                    }
                }
                else if(m_focusedLevel != null)
                    m_focusedLevel.level.Select();
            }

            // Runs even while interaction is blocked, so a hero already moving finishes its step.
            if(m_currentPath != null)
                MoveAlongPath();
        }

        private void OnMultiplayerEvent(Event e)
        {
            switch((Coop.Events)e.eventCode)
            {
                // Master side: replies only to the sender with the hero's local position.
                case Coop.Events.Map_GetHeroPos:
                {
                    App.coop.SendMap_SetHeroPos(new Position(
                        m_level.hero.transform.localPosition),e.senderID);
                    break;
                }

                // Client side: applies the master's position and only now marks the level ready.
                case Coop.Events.Map_SetHeroPos:
                {
                    var position = (Position)e.obj;
                    m_level.hero.transform.localPosition = position.asVector;
                    m_level.ready = true;

                    m_autoscroll.ScrollTo(m_level.hero.transform);
                    m_autoscroll.ScrollImmediately();
                    break;
                }

                // Mirrors a treasure opened on the master. The level gets no press callback here,
                // so pressing it does nothing on this side.
                case Coop.Events.Map_OpenTreasure:
                {
                    var levelUID = (string)e.obj;
                    var ml = m_level.levels.FirstOrDefault(l => l.uid == levelUID);
                    if(ml != null)
                    {
                        ml.Init(null,m_owner);
                        ml.SetOpen();
                        ml.Select();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the curve position to the hero each frame. On arrival it either ends the journey
        /// at the reached crossroad or pops the next road and restarts it from there.
        /// </summary>
        private void MoveAlongPath()
        {
            m_level.hero.transform.position = m_currentPath.onRoad.position;
            if(!m_currentPath.onRoad.arrived)
                return;

            m_roadPointRoad = null;
            // Any movement away from a road point makes the saved road-point resume position
            // obsolete.
            m_mapParams.onRoadPoint = null;

            var from = m_currentPath.onRoad.currentDestination;
            if(m_currentPath.path.Count == 0)
            {
                m_currentCrossroad = from;
                m_currentPath = null;
            }
            else
            {
                // Roads are consumed from the front; the crossroad just reached becomes the start
                // of the next road, and the hero is turned toward that road's far end.
                m_currentPath.onRoad = m_currentPath.path[0];
                m_currentPath.path.RemoveAt(0);
                m_currentPath.onRoad.Reset(from);

                SetHeroRot(from,
                    m_currentPath.onRoad.currentDestination);
            }
        }

        /// <summary>
        /// Chooses the start node: the destination of the road being travelled, an end of the road
        /// the hero stands on, or the current crossroad. With none of these, the hero cannot move.
        /// </summary>
        private void MoveToCrossroad(Crossroad target)
        {
            Crossroad from;
            if(m_currentPath != null)
                from = m_currentPath.onRoad.currentDestination;
            else if(m_roadPointRoad != null)
                from = (target != m_roadPointRoad.crossroad1) ? 
                    m_roadPointRoad.crossroad1 : m_roadPointRoad.crossroad2;
            else if(m_currentCrossroad != null)
                from = m_currentCrossroad;
            else
                return;

            var path = Dijkstra(m_crossroads.Values.ToList(),
                from,target);
            // Null means the target is unreachable; an empty list means the hero already stands at
            // the target.
            if(path == null || path.Count == 0)
                return;

            m_focusedLevel = target;
            m_autoscroll.ScrollTo(target.level.transform);

            // The hero is mid-road, so that road is travelled first. Resetting it from crossroad2
            // at the saved point index sends the hero toward crossroad1, the node the Dijkstra
            // path started from whenever the target was not crossroad1.
            if(m_roadPointRoad != null && path[0] != m_roadPointRoad)
            {
                path.Insert(0,m_roadPointRoad);
                from = m_roadPointRoad.crossroad2;
            }

            m_currentPath = new Path();
            m_currentPath.path = path;
            
            m_currentPath.onRoad = path[0];
            m_currentPath.path.RemoveAt(0);
            // With a saved road point, the first road resumes at that curve point rather than at
            // the road's start.
            if(m_mapParams.onRoadPoint == null)
                m_currentPath.onRoad.Reset(from);
            else
                m_currentPath.onRoad.Reset(
                    from,m_mapParams.onRoadPoint.pointIndex);

            SetHeroRot(from,
                m_currentPath.onRoad.currentDestination);
        }

        /// <summary>
        /// Raised by a map road when its curve passes a point. This decides whether that point
        /// starts an encounter or reveals a treasure.
        /// </summary>
        void Road_onUnexpectedPoint(BGCurvePointI point, int pointIndex)
        {
            // Events are suppressed when the map roll failed or levelsToNextEvent is still
            // positive; GenerateNextRoadEvent sets it to 1 and LoadLevel decrements it for each
            // regular level entered.
            if(!m_roadPointsAllowed || 
                m_mapParams.roadEvents.levelsToNextEvent > 0 || point == null) return;

            // Ignores points on curves other than the one being travelled. It also ignores the
            // saved road point the hero is just leaving, so resuming does not re-trigger it.
            if(m_currentPath == null || 
                m_currentPath.onRoad.mapRoad.curve != point.Curve ||
                m_mapParams.onRoadPoint != null && 
                m_mapParams.onRoadPoint.pointIndex == pointIndex && 
                m_currentPath.onRoad == m_roadPointRoad) return;

            //for proxy roads stop hero if arrived to destination
            if(m_currentPath.onRoad is ProxyRoad)
            {
                // A proxy road ends at a curve point rather than at a crossroad, so the hero is
                // stopped manually when the last road of the path reaches its destination point.
                var pr = m_currentPath.onRoad as ProxyRoad;
                if(m_currentPath.path.Count == 0 && 
                    pr.currentDestinationPoint == pointIndex)
                    m_currentPath.onRoad.Stop();
                return;
            }

            var roadPoint = GetRoadPoint(point);
            if(!roadPoint)
                return;

            // Points that already host an open crossroad, such as an opened treasure, trigger
            // nothing.
            if(roadPoint.mapLevel && m_crossroads.Values.FirstOrDefault(c=>
                c.level == roadPoint.mapLevel) != null)
                return;

            // pointType is a flag set. One set bit is picked at random. For example, flags 0b101
            // give indices {0,2}, and the event becomes type 1 or 4.
            var bits = (int)roadPoint.pointType;

            var bitIndices = Bits.GetBitIndices(bits);
            var randomBitIndex = bitIndices[Random.Default.Next(bitIndices.Length)];

            var evType = (MapRoadPoint.PointType)(1 << randomBitIndex);

            // A treasure needs a MapLevel on the point to turn into.
            if(evType == MapRoadPoint.PointType.Treasure && 
                !roadPoint.mapLevel)
                return;

            switch(evType)
            {
                case MapRoadPoint.PointType.Encounter:
                    if(!Random.Default.NextProbability(GlobalParams.wordlMap.encounterProb))
                        return;
                    break;

                case MapRoadPoint.PointType.Treasure:
                    if(!Random.Default.NextProbability(GlobalParams.wordlMap.treasureProb))
                        return;
                    break;
            }

            List<string> scenes = null;
            // The point's own scene list is filtered to scenes that exist. If that leaves nothing,
            // the list falls back to road levels for the hero's level.
            if(roadPoint.scenes != null && roadPoint.scenes.Length > 0)
            {
                scenes = new List<string>(roadPoint.scenes);

                var allScenes = SceneHelper.GetAllScenes();
                scenes.RemoveAll(s=> !allScenes.Contains(s));
            }

            if(scenes == null || scenes.Count == 0)
                scenes = m_level.roadLevels.GetLevelsForHero(App.game.currentHero.level);

            List<string> played = null;
            // Keeps only scenes of the rolled event type and picks the matching played list; any
            // other flag ends here with no event.
            switch(evType)
            {
                case MapRoadPoint.PointType.Encounter:
                    scenes.RemoveAll(scene =>
                        !Game.IsRoadEncounter(scene));
                    played = m_mapParams.playedRobbery;
                    break;

                case MapRoadPoint.PointType.Treasure:
                    scenes.RemoveAll(scene =>
                        !Game.IsRoadTreasure(scene));
                    played = m_mapParams.playedTreasure;
                    break;
                default:
                {
                    return;
                }
            }

            // Each road scene is played at most once per save. Once all are used, the point is
            // silent.
            scenes.RemoveAll(s => played.Contains(s));
            if(scenes.Count == 0) return;

            // From here the event is certain: the counter blocks further events until a regular
            // level is loaded, and the hero stops.
            GenerateNextRoadEvent();

            var rp = new MapParams.RoadPoint();
            rp.pointIndex = pointIndex;
            // The road's end IDs are saved so GetRoad can find the road again after a scene
            // reload.
            rp.level1 = m_currentPath.onRoad.crossroad1.levelID;
            rp.level2 = m_currentPath.onRoad.crossroad2.levelID;
            var road = m_currentPath.onRoad;

            m_currentPath.onRoad.Stop();
            m_currentPath = null;
            m_roadPointRoad = null;
            m_mapParams.onRoadPoint = null;

            var sceneName = scenes[Random.Default.Next(scenes.Count)];
            played.Add(sceneName);

            switch(evType)
            {
                // The encounter waits for LoadRoadEventLocation. The road point is saved so the
                // hero reappears there on return.
                case MapRoadPoint.PointType.Encounter:
                    m_roadEventScene = sceneName;
                    _EncounterUI.SetActive(true);
                    m_blockInteraction = true;
                    m_mapParams.onRoadPoint = rp;
                    break;

                case MapRoadPoint.PointType.Treasure:
                    // The treasure becomes a permanent crossroad at this point. It is recorded in
                    // roadLevels so Init can rebuild it, and the hero counts as standing on it.
                    roadPoint.mapLevel.Init(OnLevelPressed, m_owner);
                    roadPoint.mapLevel.SetLevelID(sceneName);
                    roadPoint.mapLevel.SetOpen();
                    roadPoint.mapLevel.Select();

                    if(App.isCoop)
                        App.coop.SendMap_OpenTreasure(roadPoint.mapLevel.uid);                        

                    m_currentCrossroad = AddRoadPointCrossroad(
                        roadPoint.mapLevel,road,rp.pointIndex);

                    m_focusedLevel = m_currentCrossroad;
                    roadPoint.mapLevel.ShowOpenEffect();

                    rp.levelID = sceneName;
                    m_mapParams.roadLevels.Add(rp);

                    break;
            }
        }

        /// <summary>
        /// Splits a road at a curve point. The new crossroad gets two proxy roads over the same
        /// curve, one to each real end, both registered in their endpoints' lists. The indexer
        /// overwrites any node with the same ID instead of throwing.
        /// </summary>
        private Crossroad AddRoadPointCrossroad(MapLevel mapLevel, Road road, int pointIndex)
        {
            var cr = new Crossroad(mapLevel);
            m_crossroads[mapLevel.levelID] = cr;

            var proad = new ProxyRoad(road, cr,
                pointIndex, road.crossroad1, -1);

            proad.crossroad1.roads.Add(proad);
            proad.crossroad2.roads.Add(proad);

            proad = new ProxyRoad(road, cr,
                pointIndex, road.crossroad2, -1);

            proad.crossroad1.roads.Add(proad);
            proad.crossroad2.roads.Add(proad);

            return cr;
        }

        private void GenerateNextRoadEvent()
        {
            // A value of 1 means one regular level must be loaded (LoadLevel decrements it to 0)
            // before the next road event can fire.
            m_mapParams.roadEvents.levelsToNextEvent = 1;
        }

        private void SetHeroRot(Crossroad from, Crossroad to)
        {
            // The hero only mirrors horizontally: it faces 0° when the target lies to the right
            // (positive x) and 180° otherwise.
            var dir = Helpers.GetDir3(
                from.level.transform.position,
                to.level.transform.position);

            m_level.hero.transform.rotation = 
                Quaternion.AngleAxis(
                    dir.x>0 ? 0 : 180, Vector3.up);
        }

        /// <summary>
        /// Begin records the camera and finger positions; Move and End re-place the camera relative
        /// to those.
        /// </summary>
        private void OnTouch(int fingerId, Touch.Phase phase, Vector2 position, float deltaTime)
        {
            switch(phase)
            {
                case Touch.Phase.Begin:
                {
                    m_cameraMoveData.cameraStartPos = m_camera.transform.position;
                    m_cameraMoveData.startPos = position;
                    break;
                }

                case Touch.Phase.Move:
                    MoveCamera(position);
                    break;

                case Touch.Phase.End:
                    MoveCamera(position);
                    break;
            }
        }

        private void MoveCamera(Vector2 touchPos)
        {
            // A drag moves the camera opposite to the finger at 0.1 scale on the x/z plane. For
            // example, moving the finger from (100,100) to (60,100) moves the camera +4 on x.
            var delta = (m_cameraMoveData.startPos - touchPos) * 0.1f;
            var newPos = m_cameraMoveData.cameraStartPos + new Vector3(delta.x, 0f, delta.y);
            SetCameraPos(newPos);
        }

        private void SetCameraPos(Vector3 pos)
        {
            m_camera.transform.position = pos;
        }

        /// <summary>
        /// Pressing a level starts it only when the hero is idle at that exact crossroad; pressing
        /// other levels works through selection in ManualUpdate.
        /// </summary>
        void OnLevelPressed(string levelID)
        {
            if(m_currentPath == null && m_currentCrossroad != null && 
                m_currentCrossroad.levelID == levelID)
            {
                LoadLevel(levelID);    
            }
        }

        void LoadLevel(string levelID)
        {
            // A treasure road level is consumed: it leaves roadLevels and its point becomes the
            // resume position. Regular levels are marked Played and count toward the next road
            // event.
            var rp = m_mapParams.roadLevels.FirstOrDefault(l => l.levelID == levelID);
            if(rp != null)
            {
                m_mapParams.roadLevels.Remove(rp);
                rp.levelID = null;
                m_mapParams.onRoadPoint = rp;
            }
            else
            {
                m_mapParams.GetLevelState(levelID).state = LevelState.Played;
                m_mapParams.roadEvents.levelsToNextEvent--;
            }

            // Saved before the scene switch so the new state persists.
            App.CurrentSave_SaveCustomData<MapParams>("world_map", m_mapParams);

            if(levelID == "level_camp")
                App.LoadCamp(false);
            else
                App.LoadLevel(levelID, null);
        }

        /// <summary>
        /// Looks the road up from either end, so the order of level1 and level2 does not matter.
        /// </summary>
        private Road GetRoad(string level1, string level2)
        {
            Crossroad c;
            if(m_crossroads.TryGetValue(level1,out c))
            {
                var r = GetRoad(c,level2);
                if(r != null) return r;
            }

            if(m_crossroads.TryGetValue(level2,out c))
            {
                var r = GetRoad(c,level1);
                if(r != null) return r;
            }

            return null;
        }

        private Road GetRoad(Crossroad cr, string toLevel)
        {
            // Returns the first road at cr touching toLevel.
            return cr.roads.FirstOrDefault(r =>
                r.crossroad1.levelID == toLevel ||
                r.crossroad2.levelID == toLevel);
        }

        /// <summary>
        /// Reads the GameObject stored in the curve's "roadPoint" field for this point. Curves
        /// without that field, or points without an object, give null.
        /// </summary>
        private MapRoadPoint GetRoadPoint(BGCurvePointI point)
        {
            if(point == null) return null;
            var curve = point.Curve;
            if(!curve.HasField(ROAD_POINT_FIELD_NAME))
                return null;

            var go = point.GetField<GameObject>(ROAD_POINT_FIELD_NAME);
            if(!go)
                return null;

            return go.GetComponent<MapRoadPoint>();
        }

        #region Djikstra

        /// <summary>
        /// Linear scan for the queued node with the smallest distance. It returns null when every
        /// remaining distance is still float.MaxValue, which means the rest are unreachable.
        /// </summary>
        private Crossroad GetMin(HashSet<Crossroad> Q, 
            Dictionary<Crossroad,float> dist)
        {
            var min = float.MaxValue;
            Crossroad minV = null;
            foreach(var v in Q)
            {
                var d = dist[v];
                if(d < min)
                {
                    min = d;
                    minV = v;
                }
            }
            return minV;
        }

        /// <summary>
        /// Plain Dijkstra over road distances. It stops as soon as the target is the closest queued
        /// node, and prev records the road used to reach each node.
        /// </summary>
        private List<Road> Dijkstra(List<Crossroad> graph, 
            Crossroad source, Crossroad target)
        {
            var Q = new HashSet<Crossroad>();
            var dist = new Dictionary<Crossroad,float>();
            var prev = new Dictionary<Crossroad,Road>();

            foreach(var l in graph)
            {
                dist[l] = float.MaxValue;
                Q.Add(l);
            }

            // Only the source starts at 0, so the first node taken is the source.
            dist[source] = 0;
            while(Q.Count != 0)
            {
                var u = GetMin(Q,dist);
                if(u == null)
                    return null;
                if(u == target)
                    return BuildPath(target,prev);

                Q.Remove(u);

                var du = dist[u];
                foreach(var r in u.roads)
                {
                    var alt = du + r.distance;
                    // Roads are undirected: the neighbour is whichever end is not u.
                    var v = (r.crossroad1 == u) ? r.crossroad2 : r.crossroad1;
                    if(alt < dist[v])
                    {
                        dist[v] = alt;
                        prev[v] = r;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks prev back from the target, inserting each road at the front, until it reaches the
        /// source, which has no entry. Source equal to target yields an empty list.
        /// </summary>
        private List<Road> BuildPath(Crossroad u,
            Dictionary<Crossroad,Road> prev)
        {
            var path = new List<Road>();
            Road r;
            while(prev.TryGetValue(u,out r))
            {
                path.Insert(0,r);
                u = (r.crossroad1 == u) ? r.crossroad2 : r.crossroad1;
            }
            return path;
        }
        #endregion


        private void Error(string func, string error)
        {
            LOG.Error("ui.Map." + func + ":" + error);
        }

        private void BuildMap()
        {
            // Darkness mask: every byte starts at 255, which is opaque white. Each open level then
            // multiplies its hole's alpha into the mask around the point where it lies on the map.
            var mapTex = new Texture2D(MASK_SIZE, MASK_SIZE, Map.TEXTURE_FORMAT, false);
            var mapBuffer = mapTex.GetRawTextureData();
            for(int i=0; i<mapBuffer.Length; i++)
                mapBuffer[i] = 255;

            var linkAllLevels = false;

            foreach(var ml in m_level.levels)
            {
                if(!App.game.gameVariables.IsLevelOpen(ml.levelID) && !linkAllLevels)
                    continue;

                ml.SetOpen();

                // Levels without a hole or in the wrong format reveal nothing. The hole's raw
                // bytes are read as RGBA32.
                var hole = ml.hole;
                if(!hole)
                    continue;

                if(hole.format != Map.TEXTURE_FORMAT)
                {
                    Error("BuildMap","invalid hole " + hole.name + 
                        " format " + hole.format + ". expected " + 
                        Map.TEXTURE_FORMAT);
                    continue;
                }

                // Casts straight down from 100 units above the level to find its texture
                // coordinate on the map collider.
                var ray = new Ray(ml.transform.position + Vector3.up * 100, Vector3.down);
                RaycastHit hit;
                if(!m_level.mapCollider.Raycast(ray, out hit, 1000))
                    continue;

                // The hole is centred on the hit UV. For example, u = 0.5 with a 128-pixel hole
                // gives 511 − 64 = 447.
                var x = (int)((MASK_SIZE - 1) * hit.textureCoord.x) - hole.width / 2;
                var y = (int)((MASK_SIZE - 1) * hit.textureCoord.y) - hole.height / 2;
                var htb = hole.GetRawTextureData();

                CopyPixels32(mapBuffer, MASK_SIZE,
                    new Rect(x, y, hole.width, hole.height), htb);
            }

            mapTex.LoadRawTextureData(mapBuffer);
            // The second argument makes the texture non-readable after upload.
            mapTex.Apply(false, true);

            m_level.darkness.sprite = Sprite.Create(mapTex,
                new Rect(0, 0, MASK_SIZE, MASK_SIZE), Vector2.zero);

            m_level.darkness.gameObject.SetActive(true);

            // Works on a copy of the material, so the renderer's original material is not
            // modified.
            var mat = new Material(m_level.mapRenderer.material);
            
            var oldSplat = mat.GetTexture("_SplatMap01") as Texture2D;
            if(!oldSplat)
                return;

            // The splat map must match the mask pixel for pixel, in both size and format, or the
            // blend is skipped.
            if(oldSplat.width != MASK_SIZE || oldSplat.height != MASK_SIZE)
            {
                Error("BuildMap","invalid splat map size w=" + oldSplat.width + 
                    " h=" + oldSplat.height + " expected (" + MASK_SIZE + 
                    ";" + MASK_SIZE + ")");
                return;
            }

            if(oldSplat.format != Map.TEXTURE_FORMAT)
            {
                Error("BuildMap","invalid splat map format " + oldSplat.format + 
                    ". expected " + Map.TEXTURE_FORMAT);
                return;
            }
            var splat = oldSplat.GetRawTextureData();
            if(splat == null || splat.Length < MASK_SIZE * MASK_SIZE * 4)
            {
                Error("BuildMap","splat map not readable");
                return;
            }

            var blendMask = new Texture2D(MASK_SIZE, MASK_SIZE, 
                mapTex.format, false);

            var blendBuffer = blendMask.GetRawTextureData();
            // The blend mask starts as a byte copy of the splat map; only the R and G channels are
            // rewritten after that.
            Buffer.BlockCopy(splat, 0, blendBuffer, 0, MASK_SIZE * MASK_SIZE * 4);

            ClearSplatChannel32(blendBuffer, MASK_SIZE);
            CopySplatChannel32(blendBuffer, mapBuffer, splat, MASK_SIZE);

            blendMask.LoadRawTextureData(blendBuffer);
            blendMask.Apply();
            mat.SetTexture("_SplatMap01", blendMask);

            m_level.mapRenderer.material = mat;
        }

        /// <summary>
        /// Adds each pixel's G byte into R and zeroes G, which prepares the G channel for
        /// CopySplatChannel32.
        /// </summary>
        private void ClearSplatChannel32(byte[] splat, int size)
        {
            for(int i=0,im=size*size*4; i<im; i+=4)
            {
                splat[i+0] += splat[i+1];
                splat[i+1] = 0;
            }
        }

        //assuming splat and mask have same pixels and size. splat[1] must be 0
        private void CopySplatChannel32(byte[] dest, byte[] mask,
            byte[] source, int size)
        {
            // Walks three arrays in step: dest from R, source from G, and mask from alpha. It
            // restores the G share scaled by how revealed the pixel is and takes the same amount
            // back out of R. For example, with R=100 and G=80, a mask alpha of 0 restores R=100,
            // G=80, while an alpha of 255 leaves R=180, G=0.
            var di = 0;
            var si = 1;
            var ai = ALPHA_BYTE;
            var byteCount = size * size * 4;
            while(di < byteCount)
            {
                var alphaMask = (255-mask[ai])/255f; 
                var value = (byte)(source[si] * alphaMask);
                
                dest[di] -= value;
                dest[di + 1] = value;

                di += 4;
                si += 4;
                ai += 4;
            }
        }

        /// <summary>
        /// Multiplies dest alpha by source alpha (÷255) over the rectangle, clipped to the
        /// destination. For example, 255 and 128 give 128. Colour bytes stay untouched.
        /// </summary>
        private void CopyPixels32(byte[] dest, int destSize, Rect destRect,
            byte[] source)
        {
            var rw = Mathf.FloorToInt(destRect.width);
            var rh = Mathf.FloorToInt(destRect.height);
            var rx = Mathf.FloorToInt(destRect.x);
            var ry = Mathf.FloorToInt(destRect.y);

            // A rectangle lying fully outside the destination changes nothing.
            if(rx >= destSize || ry >= destSize ||
                rx + rw <= 0 || ry + rh <= 0) return;

            // find the source line width (different stride)
            var rs = rw * 4;

            // destination texture's stride
            var ds = destSize * 4;

            // source start coordinate
            var sy = 0; var sx = 0;

            // clip against the destination boundaries
            if(rx + rw > destSize) rw = destSize - rx;
            if(ry + rh > destSize) rh = destSize - ry;

            // Clipping on the left or bottom skips the same number of source pixels, so the
            // visible part of the hole stays aligned.
            if(rx < 0) {
                sx = -rx;
                rw += rx;
                rx = 0;
            }

            if( ry < 0 ) {
                sy = -ry;
                rh += ry;
                ry = 0;
            }

            //convert to pixel stride
            rx *=4; rw*=4; sx*=4;

            var af = 1/255f;

            var j=0;
            var destIndex = ry * ds + rx;
            var sourceIndex = sy * rs + sx;
            while(j < rh)
            {
                var alphaIndex=destIndex+ALPHA_BYTE;
                var sourceAlphaIndex=sourceIndex+ALPHA_BYTE;
                var rwEnd = destIndex+rw;
                
                while(alphaIndex < rwEnd)
                {
                    var destAlpha = dest[alphaIndex];
                    var sourceAlpha = source[sourceAlphaIndex];
                    var res = destAlpha * sourceAlpha * af;
                    dest[alphaIndex] = (byte)(res);

                    alphaIndex += 4; sourceAlphaIndex += 4;
                }

                j++;
                destIndex += ds;
                sourceIndex += rs;
            }
		}

        void TestHoles(byte[] maskBytes, int maskSize)
        {
        }

        /// <summary>
        /// A journey: the road being travelled and the remaining roads, in order.
        /// </summary>
        private class Path
        {
            public Road onRoad;
            public List<Road> path = new List<Road>();
        }

        [DataContract]
        private class MapParams
        {
            [DataContract]
            public class RoadPoint
            {
                [DataMember]
                public int pointIndex;
                [DataMember]
                public string level1;
                [DataMember]
                public string level2;
                [DataMember]
                public string levelID;
            }

            [DataContract]
            public class RoadEvents
            {
                [DataMember]
                public int levelsToNextEvent;
                [DataMember]
                public MapRoadPoint.PointType nextEventType;
            }

            [DataContract]
            public class MapLevelState
            {
                [DataMember]
                public LevelState state;
            }

            [DataMember]
            public RoadPoint onRoadPoint;
            [DataMember]
            public RoadEvents roadEvents = new RoadEvents();
            [DataMember]
            public Dictionary<string,MapLevelState> levelStates = new Dictionary<string,MapLevelState>();
            [DataMember]
            public List<RoadPoint> roadLevels = new List<RoadPoint>();
            [DataMember]
            public List<string> playedRobbery = new List<string>();
            [DataMember]
            public List<string> playedTreasure = new List<string>();

            /// <summary>
            /// Get-or-create: an unknown level gets a new None state stored in the dictionary, so
            /// changes to the result persist.
            /// </summary>
            public MapLevelState GetLevelState(string levelID)
            {
                MapLevelState levelState;
                if(!levelStates.TryGetValue(levelID, out levelState))
                {
                    levelState = new MapLevelState();
                    levelStates[levelID] = levelState;
                }
                return levelState;
            }
        }

        private class CameraMoveData
        {
            public Vector3 cameraStartPos;
            public Vector2 startPos;
        }

        /// <summary>
        /// Graph edge wrapping a MapRoad curve between two crossroads; its weight is the curve's
        /// distance.
        /// </summary>
        private class Road
        {
            public Road(MapRoad mapRoad, Crossroad crossroad1, Crossroad crossroad2)
            {
                this.mapRoad = mapRoad;
                this.crossroad1 = crossroad1;
                this.crossroad2 = crossroad2;
                distance = mapRoad.distance;
            }

            public MapRoad mapRoad { get; private set; }
            public Crossroad crossroad1 { get; private set; }
            public Crossroad crossroad2 { get; private set; }
            public float distance { get; private set; }
            public Crossroad currentDestination { get; protected set; }

            public bool arrived
            {
                get { return mapRoad.arrived; }
            }

            public Vector3 position
            {
                get { return mapRoad.GetPosition(); }
            }

            /// <summary>
            /// Restarts the curve from the given crossroad and sets the opposite end as the
            /// destination. A crossroad at neither end becomes its own destination.
            /// </summary>
            public virtual void Reset(Crossroad from, int pointIndex = -1)
            {
                mapRoad.Reset(from.level, pointIndex);
                if(crossroad1 == from)
                    currentDestination = crossroad2;
                else if(crossroad2 == from)
                    currentDestination = crossroad1;
                else
                    currentDestination = from;
            }

            public void Stop()
            {
                mapRoad.Stop();
            }

            public Vector3 GetPosition(int pointIndex)
            {
                return mapRoad.GetPosition(pointIndex);
            }
        }

        /// <summary>
        /// Part of a road between a curve point and one real end. pointIndex1 and pointIndex2 mark
        /// where each end lies on the shared curve, and -1 stands for a real end.
        /// </summary>
        private class ProxyRoad : Road
        {
            public ProxyRoad(Road road, Crossroad crossroad1, int pointIndex1,
                Crossroad crossroad2, int pointIndex2)
                : base(road.mapRoad, crossroad1, crossroad2)
            {
                this.pointIndex1 = pointIndex1;
                this.pointIndex2 = pointIndex2;
                this.road = road;
            }

            public int pointIndex1 { get; private set; }
            public int pointIndex2 { get; private set; }
            public int currentDestinationPoint { get; protected set; }
            private Road road { get; set; }

            /// <summary>
            /// Ignores any point index passed in; the start point always comes from the stored
            /// indices.
            /// </summary>
            public override void Reset(Crossroad from, int pointIndex = -1)
            {
                if(pointIndex != -1)
                    LOG.Error("ProxyRoad.Reset: point index != -1");

                // Starting from a real end of the underlying road, the curve restarts there at
                // that side's index and heads to the other side's point.
                if(road.crossroad1 == from || road.crossroad2 == from)
                {
                    mapRoad.Reset(from.level, from == crossroad1 ? pointIndex1 : pointIndex2);
                    currentDestinationPoint = from == crossroad1 ? pointIndex2 : pointIndex1;
                    currentDestination = from == crossroad1 ? crossroad2 : crossroad1;
                }
                else if(crossroad1 == from)
                {
                    // Starting from the road-point side, the curve restarts from the level of the
                    // real road's end that is not crossroad2, at pointIndex1, and heads to
                    // crossroad2.
                    mapRoad.Reset(crossroad2 == road.crossroad1 ?
                        road.crossroad2.level : road.crossroad1.level, pointIndex1);
                    currentDestinationPoint = pointIndex2;
                    currentDestination = crossroad2;
                }
                else if(crossroad2 == from)
                {
                    mapRoad.Reset(crossroad1 == road.crossroad1 ?
                        road.crossroad2.level : road.crossroad1.level, pointIndex2);
                    currentDestinationPoint = pointIndex1;
                    currentDestination = crossroad1;
                }
            }
        }

        /// <summary>
        /// Graph node for a map level, holding the roads (edges) that touch it.
        /// </summary>
        private class Crossroad
        {
            public List<Road> roads = new List<Road>();

            public Crossroad(MapLevel level)
            {
                this.level = level;
            }

            public MapLevel level { get; private set; }

            public string levelID
            {
                get { return level.levelID; }
            }
        }

        /// <summary>
        /// Per-level progress. None is the default for newly seen levels and triggers the one-time
        /// open effect in Init.
        /// </summary>
        private enum LevelState
        {
            None,
            Open,
            Played
        }
    }
}
