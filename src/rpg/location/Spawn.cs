/*
 * Spawns an object of a configured type at this location object's position with a random yaw, then
 * tracks the spawned object's id. Only when a spawn type is set does init subscribe to an event
 * that stores that id and to a respawn event that clears both spawn fields; deinit removes both
 * subscriptions.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System;
using rpg.game;
using pellavel.math;
using rpg.core;

namespace rpg.location {
	public class Spawn : Behavior {
		[DataMember]
		string st;
		[DataMember]
		public bool s;
		[DataMember]
		string sl;

		public Spawn() {
		}

		#region implemented abstract members of Behavior
		public override BehaviorType type {
			get {
				return BehaviorType.Spawn;
			}
		}

		public override bool needSave {
			get {
				// Saved when a spawn type is configured, besides the base conditions.
				return base.needSave || !string.IsNullOrEmpty(spawnType);
			}
		}

		public override bool changed {
			get {
				return base.changed || spawned || !string.IsNullOrEmpty(spawnedLOID);
			}
		}
		#endregion

		public string spawnType {
			get {
				return st;
			}
			set {
				st = value;
			}
		}

		public bool spawned {
			get {
				return s;
			}
			set {
				s = value;
			}
		}

		public string spawnedLOID {
			get {
				return sl;
			}
			set {
				sl = value;
			}
		}

		protected override void OnInit(LocationObjectParams param) {
			base.OnInit(param);
			if(param != null)
				param.Get("spawnType", out st);

			// With no spawn type nothing is subscribed, so the behavior stays inert.
			if(string.IsNullOrEmpty(spawnType))
				return;

			GameEvents.SubscribeForReceiver<Spawn>(me.loid, this, delegate(Spawn me, IEvent e) {
				switch(e.eventType) {
				case QHEventType.M2M_Spawned:
					me.spawnedLOID = e.asString;
					break;
				}
			});

			GameEvents.SubscribeForEvent<Spawn>((QHEventType)AdminEvents.Location_Respawn, this, delegate(Spawn me, IEvent e) {
				// Respawns aimed at other objects are ignored; only the object this spawner
				// produced resets it.
				if(e.receiver != me.sl)
					return;

				me.spawned = false;
				me.spawnedLOID = null;
			});
		}

		protected override void OnDeinit() {
			GameEvents.UnsubscribeEvent((QHEventType)AdminEvents.Location_Respawn, this);
			GameEvents.UnsubscribeReceiver(me.loid, this);
			base.OnDeinit();
		}

		public void DoSpawn() {
			// Only yaw is random; pitch and roll stay zero.
			Rotation rot = Rotation.FromEuler(0.0f, pellavel.math.Random.Default.nextAngleRadians, 0.0f);
			QHEvents.SendM2M_Spawn(me.loid, new QHEvents.SpawnParams { spawnType = this.spawnType, position = this.me.transform.position, rotation = rot });
			// Set at send time; the spawned id arrives later through M2M_Spawned.
			spawned = true;
		}
	}
}
