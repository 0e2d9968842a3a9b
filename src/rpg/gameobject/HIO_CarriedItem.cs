/*
 * Moves a pickable item through the laying, taken, dropped and controlled states, and sets its
 * physics, NavMesh obstacle, solid colliders, sounds and UI to match each one. Public On* calls
 * drive these changes and are ignored until the object is initialized. A dropped item goes back to
 * laying when it touches the terrain layer. Every change goes through SetState, which ignores a
 * repeat of the current state and then lets subclasses react through OnNewState.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using System.Linq;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;
using UnityEngine.AI;

namespace rpg.gameobject
{
	public class HIO_CarriedItem : HeroInteractionObject
	{
		public enum State
		{
			/// <summary>
			/// None is the starting value, so the SetState(State.Laying) call in Init is never
			/// ignored as a repeat.
			/// </summary>
			None = 0,
			Laying,
			Taken,
			Dropped,
			Controlled
		}

		[SerializeField]
		private AudioClip	_TakeSound;

		[SerializeField]
		private AudioClip	_DropLandingSound;

		[SerializeField]
		private AutoEffectRPG _DropLandingEffect;

		private Transform			m_transform;
		private Rigidbody			m_rigidbody;
		private NavMeshObstacle		m_obstacle;
		private Vector3				m_uiShift;
		private Collider[]			m_colliders;
		private State				m_state;

		public State state
		{
			get { return m_state; }
		}
		
		public PhotonView photonView
		{ get; private set; }

		protected override void Init()
		{
			base.Init();
			m_transform		= transform;

			m_rigidbody		= GetComponent<Rigidbody>();
			m_obstacle		= GetComponent<NavMeshObstacle>();
			photonView      = GetComponent<PhotonView>();

			// Only solid colliders are collected, so turning them off while the item is taken
			// leaves trigger volumes working.
			m_colliders = GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).ToArray();
			
			if (this.ui)
			{
				// The sign is unparented and its offset from the item is stored, so it no longer
				// moves with the item and is placed again from m_uiShift when selected. For
				// example, a sign at (0,2,0) over an item at (0,0,0) keeps a shift of (0,2,0).
				m_uiShift = this.ui.position - m_transform.position;
				this.ui.SetParent(null);
				this.ui.position	= m_transform.position + m_uiShift;
				InitWorldUI(this.ui);
			}
			SetState(State.Laying);
		}

		public override void SelectForInteraction(bool select)
		{
			if (this.ui)
			{
				// The item may have moved since the sign was placed, so the sign is put back at
				// its offset before it is shown.
				this.ui.position	= m_transform.position + m_uiShift;
			}
			base.SelectForInteraction(select);
		}

		public void OnTake()
		{
			if (!initialized)
			{
				return;
			}
			SetState(State.Taken);
		}

		public void OnControlled()
		{
			if (!initialized)
			{
				return;
			}
			SetState(State.Controlled);
		}

		public void OnDrop(Vector3 force)
		{
			if (!initialized)
			{
				return;
			}
			// SetState makes the rigidbody non-kinematic first so the impulse acts. No force is
			// added when the item was already dropped.
			if (SetState(State.Dropped))
			{
				m_rigidbody.AddForce(force, ForceMode.Impulse);
			}
		}

		public void OnLay()
		{
			if (!initialized)
			{
				return;
			}
			SetState(State.Laying);
		}

		private void OnCollisionEnter(Collision c)
		{
			if (!initialized)
			{
				return;
			}
			if (m_state != State.Dropped)
			{
				return;
			}
			// Only a dropped item landing on terrain settles; touching other layers keeps it
			// falling.
			if (c.gameObject.layer != Layers.terrain)
			{
				return;
			}
			SetState(State.Laying);
		}

		protected virtual void OnNewState(State newState)
		{
		}

		private bool SetState(State state)
		{
			if (state == m_state)
			{
				// A false result tells OnDrop that the state did not change.
				return false;
			}

			switch (state)
			{
				case State.Laying:
					m_rigidbody.isKinematic = true;
					m_obstacle.enabled = true;
					EnableColliders(true);
					// m_state still holds the previous state here, so the landing sound and effect
					// play only when coming out of Dropped.
					if (m_state == State.Dropped)
					{
						Sound.PlaySoundAtPoint(_DropLandingSound, m_transform.position);
						AutoEffectRPG.Create(_DropLandingEffect, m_transform);
					}
					UpdatePosition();
					break;
				case State.Taken:
					m_rigidbody.isKinematic = true;
					m_obstacle.enabled		= false;
					EnableColliders(false);
					Sound.PlaySoundAtPoint(_TakeSound, m_transform.position);
					ShowUI(false);
					break;
				case State.Dropped:
					m_obstacle.enabled		= true;
					m_rigidbody.isKinematic = false;
					EnableColliders(true);
					break;
				case State.Controlled:
					m_rigidbody.isKinematic = true;
					m_obstacle.enabled = false;
					EnableColliders(false);
					ShowUI(false);
					break;
			}
			// This is assigned after the switch so the cases above can read the previous state.
			m_state = state;
			OnNewState(state);
			return true;
		}

		private void EnableColliders(bool enable)
		{
			m_colliders.ForEach(c => c.enabled = enable);
		}
	}
}
