/*
 * Runs the gameplay scene. It turns touch, joystick, keyboard and mouse input into hero commands.
 * From ManualUpdate it drives registered updatables, highlighters, the hero, the camera and the
 * lights, and FixedUpdate flies dropped items along an arc until they land and become pickable.
 * Init has to run first: it finds the hero, creates the camera that ManualUpdate and touch
 * handling use, flushes queued static actions and subscribes to drop, item-added, item-deleted and
 * pit events. Callbacks queued through the static PerformGameAction run on the next
 * ProcessGameActions, either in Init or in each unpaused ManualUpdate.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

using System.Collections.Generic;
using System.Linq;
using rpg.game;
using pellavel;
using pellavel.math;
using pellavel.unity;
using pellavel.ui;

namespace rpg
{
	// класс реализует игровуцю сцену
	public class Gameplay : MonoBehaviour
	{
		[SerializeField]
		private HeroCamera _HeroCamera;
		[SerializeField]
		private AutoEffect _MoveToPointEffect;
		[SerializeField]
		private PhysicMaterial _DropPhysicMaterial;
		[SerializeField]
		private GameObject _TargetSign;

		private gameobject.Hero	m_hero;
		/// <summary>
		/// -1 means no touch controls the hero; otherwise only the touch with this ID moves the
		/// hero until it ends or aborts.
		/// </summary>
		private int m_currentHeroTouchID = -1;
		/// <summary>
		/// Set while the keyboard axes are non-zero, so that on release exactly one zero MoveTo is
		/// sent instead of one every frame.
		/// </summary>
		private bool m_onKeyboardMove = false;
		/// <summary>
		/// Compared in Pause so that Time.timeScale and the hero's pause callback change only on
		/// real transitions.
		/// </summary>
		private bool m_paused = false;

		private HeroCamera	m_heroCamera;
		private SimpleLightManager	m_lightManager = new SimpleLightManager();
		/// <summary>
		/// ManualUpdate walks this list backwards, and RemoveUpdatable swaps with the last element,
		/// so registration order is not kept.
		/// </summary>
		private List<IUpdatable> m_updatables = new List<IUpdatable>(100);

		// joystick vars
		private bool m_newJoystickValue = false;
		/// <summary>
		/// Holds the latest joystick axes until ProcessHero applies them once; while a value is
		/// pending, a new touch cannot take hero control.
		/// </summary>
		private Vector2 m_joystickAxis = Vector2.zero;

		private Transform 	m_targetSign;
		private int		m_backpackOverload = 0;  // 0: normal  -1: low, 1 high
		private Canvas	m_worldCanvas;  // for hp bars

		/// <summary>
		/// The target sign is parked far above the level instead of being deactivated.
		/// </summary>
		private readonly Vector3 HIDE_TARGET_POINT = new Vector3(0f, 10000f, 0f);

		public HeroCamera	heroCamera{  get{  return m_heroCamera;  }  }
		public gameobject.Hero	hero	{  get{  return m_hero;  }   }
		public SimpleLightManager	lightManager  {  get{  return m_lightManager;  }  }

		private bool m_initialized = false;

		//
		//  static part
		//

		private static List<Action<Gameplay>>	m_gameActions = new List<Action<Gameplay>>(128);
		/// <summary>
		/// The second buffer is swapped with m_gameActions in ProcessGameActions. Actions queued
		/// while callbacks run land in the other list and wait for the next call, so the list being
		/// iterated is never modified.
		/// </summary>
		private static List<Action<Gameplay>>	m_gameActions2 = new List<Action<Gameplay>>(128);

		public static void PerformGameAction(Action<Gameplay> ga)
		{
			m_gameActions.Add(ga);
		}

		/// <summary>
		/// The queues are static, so they outlive a scene instance; this clears both of them.
		/// </summary>
		public static void Clean()
		{
			m_gameActions.Clear();
			m_gameActions2.Clear();
		}

		/// <summary>
		/// Example: A and B are queued. The swap makes the empty list current, A and B run, and a C
		/// queued by A goes to the current list and runs next time. The processed list is then
		/// emptied for reuse.
		/// </summary>
		private void ProcessGameActions()
		{
			List<Action<Gameplay>> tempGameActions = m_gameActions;
			m_gameActions = m_gameActions2;
			m_gameActions2 = tempGameActions;

			foreach(Action<Gameplay> ga in tempGameActions)
				ga(this);

			tempGameActions.Clear();
		}

		/// <summary>
		/// Read-and-reset: it returns the value last passed to SetOverloadBackpack once, then 0
		/// until it is set again.
		/// </summary>
		public int GetAndClearBackpackOverload()
		{
			int tempOverload = m_backpackOverload;
			m_backpackOverload = 0;
			return tempOverload;
		}

		//
		// IO
		//

		public void	OnAction(bool on)
		{
			if(m_hero)
				m_hero.OnAction(on);
		}

		public void	Dig()
		{
			if(m_hero)
				m_hero.Dig();
		}

		public void	UseSkill(int skillSlotIndex)
		{
			if(m_hero == null)
				return;
			// The skill comes from the current hero's quick skill slot at this index.
			gameitem.Hero.SkillType skill = App.game.currentHero.GetQuickSkill(skillSlotIndex);
			m_hero.UseSkill(skill);
		}

		public void	ProcessTouch(pellavel.ui.Touch t)
		{
			if(!m_hero)
				return;

			// While one touch controls the hero, touches with other IDs are ignored.
			if(m_currentHeroTouchID != -1)
			{
				if(t.id != m_currentHeroTouchID)
					return;
			}
			else
			{
				// on begin phase try to find hero's target
				if(t.phase != pellavel.ui.Touch.Phase.Begin || m_newJoystickValue)
					return;

				// Only a Begin touch with no pending joystick value takes control. It is released
				// again right away if it hits an alive target or an interactable object.
				m_currentHeroTouchID = t.id;

				Ray ray = m_heroCamera.camera.ScreenPointToRay(t.pos);
				
				int layersMask = Layers.ToMask(Layers.touchRaycast);
				RaycastHit	raycastHit;
				// Casts up to 100 units, against the touch raycast layers only.
				if(Physics.Raycast(ray, out raycastHit, 100f, layersMask))
				{
					gameobject.TouchRaycastTarget target = raycastHit.collider.GetComponent<gameobject.TouchRaycastTarget>();
					if(target && target.gameItemObject)
					{
						gameobject.GameItemObject item = target.gameItemObject;
						gameobject.SceneTarget st = item.sceneTarget;
						if(st != null && st.target.alive)
						{
							// After control is released, the later phases of this touch fall into
							// the else branch with a non-Begin phase and are ignored, so they
							// don't also move the hero.
							m_hero.AttakTarget(st);
							m_currentHeroTouchID = -1;

							gameobject.Enemy_BD enemy = item.GetComponent<gameobject.Enemy_BD>();
							// Enemies use their own highlight; any other target gets a generic
							// highlighter that ManualUpdate advances.
							if(enemy)
								enemy.Highlight(GlobalParams.game.objectClickHighlightColor, GlobalParams.game.objectClickHighlightDuration);
							else
								Highlight(item, GlobalParams.game.objectClickHighlightColor, GlobalParams.game.objectClickHighlightDuration);

							return;
						}
						else
						{
							// Reached when the item has no scene target or the target is dead; an
							// interactable object makes the hero walk to it.
							gameobject.HeroInteractionObject hio = item as gameobject.HeroInteractionObject;
							if(hio && hio.availableForInteraction)
							{
								m_hero.MoveToAction(hio);
								m_currentHeroTouchID = -1;

								Highlight(item, GlobalParams.game.objectClickHighlightColor, GlobalParams.game.objectClickHighlightDuration);

								return;
							}
						}
					}
				}
			}

			// cancel current touch in case of end/abort
			if(t.phase == pellavel.ui.Touch.Phase.End || t.phase == pellavel.ui.Touch.Phase.Abort)
			{
				// End or Abort releases control, but the final position is still used for the move
				// below.
				m_currentHeroTouchID = -1;
			}

			// apply touch mode
				
			// place it on the plane
			Vector3 point = Vector3.zero;
			// The screen point is projected onto a horizontal plane at the hero's height; the move
			// effect is spawned only when the touch ends.
			if(GetTouchPoint(t.pos, m_hero.transform.position, out point))
			{
				m_hero.MoveTo(point);

				if(t.phase == pellavel.ui.Touch.Phase.End)
					AutoEffect.Create(_MoveToPointEffect, point, Quaternion.identity);
			}
		}

		/// <summary>
		/// Setting the time scale to 0 also stops Unity's FixedUpdate, so drop flights freeze
		/// during a pause.
		/// </summary>
		public void		Pause(bool pause)
		{
			if(m_paused == pause)
				return;

			m_paused = pause;
		
			Time.timeScale = pause ? 0 : 1;
			if(m_hero)
				m_hero.OnPause(pause);
		}

		public void		RenderMap(Texture2D texture, Bounds bounds)
		{
			// Every light held by the light manager is switched off before the map is rendered
			// into the texture over the given bounds.
			m_lightManager.SwitchOffAllLights();

			MapRender.Render(texture, bounds);
		}

		public void		SetOverloadBackpack(int overload)
		{
			m_backpackOverload = overload;
		}

		/// <summary>
		/// The order matters: the hero must already exist, because the camera is reset to its
		/// position and the world canvas uses that camera.
		/// </summary>
		public void	Init(LevelBase level, Canvas worldCanvas)
		{
			m_worldCanvas = worldCanvas;

			if(_TargetSign)
			{
				// Created once and parked at HIDE_TARGET_POINT until ProcessHero finds an enemy
				// target.
				m_targetSign = Instantiate(_TargetSign).transform;
				m_targetSign.position = HIDE_TARGET_POINT;
			}

			// create objects
			m_hero = gameobject.GameItemObject.GetByLOID<gameobject.Hero>(App.game.currentHeroID);

			//
			m_heroCamera = Instantiate(_HeroCamera);
			m_heroCamera.Reset(m_hero.transform.position);

			// setup worldcanvas camera
			worldCanvas.worldCamera = m_heroCamera.camera;

			// init rendering data
			m_lightManager.Reinit();  // do it manually to properly init matgroups

			// Set before the queued actions are flushed, so any queued action that calls
			// InitWorldUI succeeds.
			m_initialized = true;

			ProcessGameActions();

			// Each handler is registered with this instance as owner and gets it back as me.
			GameEvents.SubscribeForEvent(QHEventType.S2S_ItemDropped, this, (me, e) => {
				me.DropGameItem(e);
			});

			GameEvents.SubscribeForEvent(new QHEventType[] {QHEventType.M2A_GameItemAdded, QHEventType.S2S_GameItemAdded} , this, (me, e) => {

				// Events without this payload type are ignored.
				QHEvents.GameItemAddedParams p = e.As<QHEvents.GameItemAddedParams>();
				if(p == null)
					return;

				// object exists (mayhaps it's host.) do nothing
				if(gameobject.GameItemObject.GetByLOID(p.loid))
					return;
				
				// find object in location, create it and add it to location
				location.ILocationObject obj = App.game.location.GetObject(p.loid);
				if(obj == null)
					return;  // looks like, it's wrong, at least it can't be created correctly without this object
				
				gameitem.GameItem gameItem = obj.gameItem;
				gameobject.GameItemObject go = gameItem.InstantiateGIObject(p.loid, true);
				if(!go)
					return;

				// Weapons and hats are lifted 1000 units up, out of reach, so they are not picked
				// up.
				if(gameItem.type == gameitem.GameItem.Type.Weapon || gameItem.type == gameitem.GameItem.Type.Hat)  // do not pickup this item
				{
					go.transform.SetY(1000f);
					return;
				}

				if(p.hero)
				{
					Coop.IPlayer	player = App.coop.GetPlayer(p.loid);  // hero created, check if player is ready
					// The hero of a player who isn't ready yet starts inactive.
					if(player != null && !player.ready)  // deactivate hero immediately
						go.gameObject.SetActive(false);
				}
			});

			GameEvents.SubscribeForEvent(QHEventType.M2A_GameItemDeleted, this, (me, e) =>
			{
				// The event receiver is the object's LOID.
				gameobject.GameItemObject go = gameobject.GameItemObject.GetByLOID(e.receiver);
				if(go)
					go.DestroyImmediate();  // remove object immediately

				// The nav mesh area mask entry is removed even when no scene object was found.
				GameObjectNavMeshAreaMask.Remove(e.receiver); // clean temp
			});
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_CreatePit, this, (me, e) => 
			{
				ObjectCreator.CreatePit(e.As<Position>().asVector);
			});

			// Registers the doAction queue that ManualUpdate drains every unpaused frame.
			ClientEvents.Subscribe("Gameplay", "doAction");
		}

		
		/// <summary>
		/// Returns false for a null ui or before Init. Otherwise the ui is reparented to the world
		/// canvas, keeping its world position, and faced forward.
		/// </summary>
		public bool		InitWorldUI(RectTransform ui)
		{
			if(!ui || !m_initialized)
				return false;

			ui.transform.forward = Vector3.forward;
			ui.SetParent(m_worldCanvas.transform, true);
			return true;
		}

		public void	AddUpdatable(IUpdatable u)
		{
			if(u == null)
				return;

			// A duplicate triggers a logged break and is not added a second time.
			if(m_updatables.Contains(u))
			{
				Break("AddUpdatable", "already contains '{0}'", (u as Component).name);
				return;
			}

			m_updatables.Add(u);
		}

		public void	RemoveUpdatable(IUpdatable u)
		{
			if(u == null)
				return;

			int index = m_updatables.IndexOf(u);
			if(index == -1)
			{
				Break("RemoveUpdatable", "does not contain '{0}'", (u as Component).name);
				return;
			}

			// Swap-remove in O(1): removing B from [A,B,C,D] gives [A,D,C]. Because ManualUpdate
			// iterates backwards, an updatable that removes itself during OnUpdate receives an
			// element that was already updated this frame.
			m_updatables[index] = m_updatables[m_updatables.Count-1];
			m_updatables.RemoveAt(m_updatables.Count-1);
		}

		public void	ManualUpdate(float dt)
		{
			// While paused, only the camera is updated, with GameTime.realDeltaTime.
			if(m_paused)  // update only what is needed
			{
				UpdateCamera(GameTime.realDeltaTime);
				return;
			}

			// Order of each frame: queued actions, updatables, highlighters, queued doAction
			// events, hero, camera, lights.
			ProcessGameActions();
			
			for (int i = m_updatables.Count - 1; i >= 0; --i)
				m_updatables[i].OnUpdate(dt);

			// Each highlighter is advanced once, and the finished ones are removed in the same
			// pass.
			m_highlighters.RemoveAll(h => {  h.Update();  return h.complete;  });

			ClientEvents.PopEvents("Gameplay", "doAction", (data) => {
				if(m_hero)
					m_hero.DoAction(data as rpg.gameobject.HeroInteractionObject);
			});

			ProcessHero(dt);
			UpdateCamera(dt);

			m_lightManager.ManualUpdate(m_heroCamera.lightsPoint);

			// test - if any hero is on top of local hero(with less coopID) move hero up
			if(App.isCoop && m_hero)
			{
				// In coop, an overlapping local hero is lifted by 1 unit, at most once per frame.
				Vector3 selfPos = m_hero.transform.position;

				foreach(var h in App.game.heroes)
				{
					if(h.instanceID == App.game.currentHeroID)
						continue;

					Coop.IPlayer player = App.coop.GetPlayer(h.instanceID);
					// Others are skipped when the local coopID is lower. With local 2 and other 1
					// the local hero moves; with local 1 and other 2 it stays, so only one of two
					// overlapping heroes moves.
					if(player == null || App.coop.player.coopID < player.coopID)
						continue;

					gameobject.GameItemObject go = gameobject.GameItemObject.GetByLOID(h.instanceID);
					if(go == null)
						continue;

					float distance = (go.transform.position - selfPos).magnitude;
					// Heroes overlap when their 3D distance is within half the local hero's
					// radius.
					if(distance > 0.5f * m_hero.radius)
						continue;

					m_hero.transform.SetY(selfPos.y + 1f);

					break;
				}
			}
		}

		void FixedUpdate()
		{
			// Drop flights advance with the fixed timestep.
			ProcessBonuses(Time.fixedDeltaTime);
		}

		private void	UpdateCamera(float dt)
		{
			// The camera stops following while the hero is falling.
			if(m_heroCamera && m_hero && !m_hero.fall)
				m_heroCamera.ManualUpdate(m_hero.transform.position, dt);
		}

		private void	ProcessHero(float dt)
		{
			if(!m_hero)
			{
				// Tries to find the hero again and skips the rest of this frame's hero processing.
				m_hero = gameobject.GameItemObject.GetByLOID<gameobject.Hero>(App.game.currentHeroID);
				return;
			}

			// handle target pointer
			gameobject.SceneTarget st = m_hero.GetMeleeTarget(true);
			if(m_targetSign)
			{
				// The sign is shown only for a target with Enemy behavior and is scaled to the
				// target's diameter.
				if(st == null
				   || st.lo.behaviorType != location.BehaviorType.Enemy)
					
					m_targetSign.position = HIDE_TARGET_POINT;
				else
				{
					m_targetSign.position = st.GetPosition();
					float size = st.radius * 2.0f;
					m_targetSign.localScale = new Vector3(size, size, size);
				}
			}
			
			if(!App.lockHeroControl)
			{
				// handle keyboard
				Vector2 move = GameInput.move.axes;
				if(move.sqrMagnitude != 0.0f)
				{
					m_hero.MoveTo(move);
					m_onKeyboardMove = true;
				}
				else if(m_onKeyboardMove)
				{
					// stop movement
					m_hero.MoveTo(Vector2.zero);
					m_onKeyboardMove = false;
				}
				
				// Only a change of the action button's state is forwarded.
				if(GameInput.action.changed)
					m_hero.OnAction(GameInput.action.down);
				
				// keyboard mouse hero attack
				if(Input.GetMouseButtonDown(1))
					m_hero.OnAction(true);
				else if(Input.GetMouseButtonUp(1))
					m_hero.OnAction(false);
				
				// The three skill keys map to quick skill slots 0 to 2, and the panel keys to
				// quick items 0 to 3.
				if(GameInput.skill1.down) UseSkill(0);
				if(GameInput.skill2.down) UseSkill(1);
				if(GameInput.skill3.down) UseSkill(2);
				
				if(GameInput.quickPanel1.down) UseQuickPanelItem(0);
				if(GameInput.quickPanel2.down) UseQuickPanelItem(1);
				if(GameInput.quickPanel3.down) UseQuickPanelItem(2);
				if(GameInput.quickPanel4.down) UseQuickPanelItem(3);

				// The joystick is applied after the keyboard, so a fresh joystick value wins
				// within the same frame.
				if(m_newJoystickValue)
				{
					m_hero.MoveTo(m_joystickAxis);
					m_newJoystickValue = false;
				}
			}

			// update hero
			m_hero.ManualUpdate(dt);
		}

		public void		OnJoystick(Vector2 axis)
		{
			m_joystickAxis = axis;
			m_newJoystickValue = true;
		}

		//
		//  drop
		//

		private const float	BONUS_DROP_FLY_TIME = 0.8f;
		/// <summary>
		/// With g = -25, the upward speed is 25 × 0.4 = 10, so y(t) = 0.3 + 10t − 12.5t². That
		/// peaks at 2.3 when t = 0.4 and is back to 0.3 when t = 0.8.
		/// </summary>
		private const float	BONUS_DROP_HALF_FLY_TIME = 0.4f;
		private const float	BONUS_DROP_DROP_FLY_HEIGHT = 2f;
		private const float	BONUS_DROP_DROP_HEIGHT = 0.3f;
		private const float	BONUS_DROP_SEQUENCE_DELAY = 0.1f;
		private const int	BONUS_DROP_SEEK_TRY = 8;
		private const float	BONUS_DROP_SEEK_AREA = 2f;
		private const float	BONUS_DROP_MIN_DISTANCE = 1f;
		private const float	BONUS_DROP_MAX_DISTANCE = 1.5f;
		private const float	BONUS_DROP_POS_RANDOM = 0.1f;

		/// <summary>
		/// Flight state of one dropped item, from its hidden delay through its landing.
		/// </summary>
		class BonusDrop
		{
			public gameobject.GameItemObject	item;
			public gameobject.DropObject	drop;
			public gameobject.HeroInteractionObject		hio;
			public GameObject	gameObject;
			public Transform	transform;
			public Vector3		startPos;
			public Vector3		downPos;
			public Vector3		startVelocity;
			public float		g;
			public float		startDelay;
			public float		time;
			public AudioClip	dropSound;
			public bool			onDrop; // false: not processed, true: sound played
			
			/// <summary>
			/// Drop pickup and interaction selection are switched together.
			/// </summary>
			public void	SetPickable(bool pickable)
			{
				if(drop)
					drop.SetPickable(pickable);
				
				if(hio)
					hio.SetSelectable(pickable);
			}
		}

		private List<BonusDrop>	m_bonuses = new List<BonusDrop>();
		private List<ObjectHighlighter> m_highlighters = new List<ObjectHighlighter>();

		/// <summary>
		/// Chest drops fly 1.7 times farther and start 0.5 s later.
		/// </summary>
		private void DropGameItem(IEvent e)
		{
			QHEvents.DropItemParams p = e.As<QHEvents.DropItemParams>();
			
			// validate object
			location.ILocationObject obj = App.game.location.GetObject(e.receiver);
			if(obj == null)
				return;

			float delayMul = 0f;
			float distanceMul = 1f;
			
			if(p.chest)
			{
				distanceMul = 1.7f;
				delayMul = 0.5f;
			}
			
			gameobject.GameItemObject item = gameobject.GameItemObject.GetByLOID(e.receiver);
			if(!item)  // that's dumb strategy, it could be normal situation, item still does not create (it is long process to create item and add it to location)
				return;

			BonusDrop drop = Drop(item, obj.transform.position.asVector, pellavel.unity.RandomExtension.NextDir3(pellavel.math.Random.Default), distanceMul, p.downPos.asVector);

			if(drop == null)
				return;

			// Example: the fourth item of a chest, index 3, starts after 3 × 0.1 + 0.5 = 0.8 s.
			drop.startDelay = p.dropSequenceIndex * BONUS_DROP_SEQUENCE_DELAY + delayMul;

			if(p.playSound)
				drop.dropSound = GlobalParams.game.dropSound;

			// The land point is rebroadcast so that other machines drop the item at the same spot.
			if(p.sendOther && App.isMultiplayer) // send to coop machines if needed
			{
				location.Drop drp = item.behavior.asDrop;
				QHEvents.ItemDroppedParams iParams = new QHEvents.ItemDroppedParams
				{
					position = p.position,
					downPos = new Position(drop.downPos),
					amount = drp.dropAmount,
					dropSequenceIndex = p.dropSequenceIndex
				};

				// Items that need saving are sent whole; the others are sent by item ID only.
				if(drp.dropItem.needSave)
					iParams.gameItem = drp.dropItem;
				else
					iParams.itemID = drp.dropItem.itemID;

				QHEvents.ItemDroppedParams.Flags iFlags = 0;
				
				if(p.playSound)	iFlags |= QHEvents.ItemDroppedParams.Flags.PlaySound;
				if(p.chest)	iFlags |= QHEvents.ItemDroppedParams.Flags.Chest;
				
				iParams.flags = (byte)iFlags;

				QHEvents.SendA2O_ItemDropped(e.receiver, iParams);
			}
		}

		/// <summary>
		/// Picks a landing point, sets up the flight and registers the drop hidden, for
		/// ProcessBonuses to animate.
		/// </summary>
		private BonusDrop Drop(gameobject.GameItemObject item, Vector3 dropPos, Vector3 dropDir, float distanceMultiplier = 1f, Vector3 downPos = default(Vector3))
		{
			if(!item || !m_hero)
				return null;
			
			gameobject.DropObject drop = item.GetComponent<gameobject.DropObject>();
			GameObject go = item.gameObject;
		
			// evalulate down point
			Vector3 hpos = m_hero.transform.position;
			
			// Quest items always land at the hero; a predefined downPos is kept.
			if(rpg.game.Game.IsQuestItem(item.itemID))  // do not random position of quest item
				downPos = hpos;
			else if(downPos == Vector3.zero) // downPos is not predefined already
			{
				// still can random position
				dropDir.y = 0f;
				dropDir.Normalize();
				dropPos.y = 0f;
				
				bool foundDownpoint = false;
				const float deltaAngle = 45f; // actually, it's more important than distance variation
				
				// A shared random offset in ±30° is added to every candidate angle.
				float randomAngle = pellavel.math.Random.Default.NextSym(deltaAngle*2f/3f);
				
				for(int i=0; i<BONUS_DROP_SEEK_TRY; i++)
				{
					// 45.0f*(0, 1, -1, 2, -2, ...) + random offs
					int quarters = (i+1) / 2;
					// For i = 0..7 this yields multiples of 0, −1, 1, −2, 2, −3, 3, −4 of 45°,
					// fanning out on alternate sides until the whole circle is covered.
					if((i & 1) != 0)
						quarters = -quarters;
					
					float angle = deltaAngle*quarters + randomAngle;
					Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * dropDir;
					
					// Distance ranges from 1 to 1.5 units, or from 1.7 to 2.55 for chests.
					float distance = pellavel.math.Random.Default.Next(BONUS_DROP_MIN_DISTANCE, BONUS_DROP_MAX_DISTANCE) * distanceMultiplier;
					
					Vector3 point = dropPos + (dir * distance);
					
					// is it inside of terrain?
					NavMeshHit	navMeshHit;
					// A candidate is kept only if the nav mesh lies within 2 units of it,
					// reachable from the hero and not already in pickup range.
					if(!NavMesh.SamplePosition(point, out navMeshHit, BONUS_DROP_SEEK_AREA, NavMeshAreas.heroWalkableMask)) // mask mayhaps should depend on item settings
						continue;  // even not on nav mesh
					
					downPos = navMeshHit.position;
					
					// test path from hero to target position
					if(!NavMeshHelpers.IsPathExist(hpos, downPos, NavMeshAreas.heroWalkableMask))
						continue;  // no path
					
					// is there object, which hero can pickup?
					if(drop && m_hero.IsPickable(downPos, drop.pickTrigger.radius))
						continue;  // bonus will be activated instantly, so not good position
					
					// ok, position is fine
					dropDir = dir;
					foundDownpoint = true;
					break;
				}
				
				// A found point gets jitter of up to ±0.1 on X and Z.
				if(foundDownpoint)
					downPos += new Vector3(pellavel.math.Random.Default.NextSym(BONUS_DROP_POS_RANDOM), 0f, pellavel.math.Random.Default.NextSym(BONUS_DROP_POS_RANDOM));  // just random offset
				else
					downPos = dropPos; // could not find good position (why?) drop on the same place
			}

			// The horizontal speed covers the distance in exactly 0.8 s; the vertical part is
			// replaced below.
			Vector3 velo = (downPos - dropPos) / BONUS_DROP_FLY_TIME;
			float g = -25f;  // custom gravitation
			
			velo.y = -g*BONUS_DROP_HALF_FLY_TIME;
			// The flight starts at a fixed height of 0.3; its height is computed separately from
			// the horizontal lerp.
			dropPos.y = BONUS_DROP_DROP_HEIGHT;
			
			BonusDrop res = new BonusDrop();
			res.item = item;
			res.drop = drop;
			res.hio = item.GetComponent<gameobject.HeroInteractionObject>();
			
			res.gameObject = go;
			res.transform = go.transform;

			res.startPos = dropPos;
			res.downPos = downPos;
			res.startVelocity = velo;
			res.g = g;

			res.transform.position = dropPos;
			res.SetPickable(false);
			// The drop stays hidden and unpickable until ProcessBonuses starts it.
			res.gameObject.SetActive(false);

			m_bonuses.Add(res);
			
			return res;
		}

		/// <summary>
		/// Iterates backwards so that RemoveAt doesn't skip entries.
		/// </summary>
		private void ProcessBonuses(float dt)
		{
			for(int i=m_bonuses.Count-1; i>=0; i--)
			{
				BonusDrop drop = m_bonuses[i];
				
				// Entries whose object was destroyed are dropped.
				if(!drop.gameObject)
				{
					m_bonuses.RemoveAt(i); // do not process stupid list.
					continue;
				}
				
				if(drop.startDelay > 0f)
				{
					drop.startDelay -= dt;
					if(drop.startDelay > 0f)
						continue;
				}
				
				// play sound
				if(!drop.onDrop) // first processing
				{
					drop.onDrop = true;
					drop.gameObject.SetActive(true);
					
					if(drop.dropSound)
						Sound.PlaySoundAtPoint(drop.dropSound, drop.startPos, 0f);
				}
				
				if(drop.transform)
				{
					drop.time += dt;
					
					bool processingDone = false;
					
					// On landing, time is clamped and the item becomes pickable in the same step.
					if(drop.time >= BONUS_DROP_FLY_TIME)
					{
						drop.time = BONUS_DROP_FLY_TIME;
						processingDone = true;
					}
					else
					{
						float t = drop.time;
						Vector3 pos = Vector3.Lerp(drop.startPos, drop.downPos, t / BONUS_DROP_FLY_TIME);
						pos.y = drop.startPos.y + drop.startVelocity.y*t + drop.g*(t*t*0.5f);
						
						drop.transform.position = pos;
					}

					if(!processingDone)
						continue;
					
					// The interaction radius data is recomputed at the landed position.
					drop.item.UpdatePosition();  // gimmick game object has hero interaction radius stuff, so recalc it manually
					drop.SetPickable(true);
				}
				
				// An entry is also removed when its transform is missing, without making it
				// pickable.
				m_bonuses.RemoveAt(i);
			}
		}

		private void UseQuickPanelItem(int quickSlotIndex)
		{
			// send event to server

			QHEvents.SendS2S_UseItem(App.game.currentHeroID, new QHEvents.UseItemParams {
				slot =  quickSlotIndex,
				backpack = false
			});
		}

		/// <summary>
		/// Returns false without a camera, or when Plane.Raycast fails because the ray is parallel
		/// to the plane or points away from it.
		/// </summary>
		private bool	GetTouchPoint(Vector2 touchPos, Vector3 planePoint, out Vector3 point)
		{
			point = Vector3.zero;
			
			if(!m_heroCamera)
				return false;

			Plane plane = new Plane(Vector3.up, planePoint);
			Ray ray = m_heroCamera.camera.ScreenPointToRay(touchPos);
			
			float dist = 0.0f;
			if(!plane.Raycast(ray, out dist))
				return false;
			
			point = ray.GetPoint(dist);
			return true;

		}

		// highlighter stuff
		private void Highlight(MonoBehaviour obj, Color color, float duration)
		{
			if(!obj)
				return;

			// Covers every child renderer; ManualUpdate advances the highlighter until it is
			// complete.
			ObjectHighlighter	highlighter = new ObjectHighlighter();
			highlighter.AddHighglight(obj.GetComponentsInChildren<Renderer>());
			highlighter.Highlight(color, duration);

			m_highlighters.Add(highlighter);
		}

        private void Error(string func, string error)
        {
            LOG.Error("Gameplay." + func + ": " + error);
        }

        /// <summary>
        /// Logs with the prefix "Gameplay." plus the function name and formats the given arguments.
        /// </summary>
        private void Break(string func, string format, params object[] args)
        {
            LOG.Break("Gameplay." + func + ": " + format, args);
        }
	}
}
