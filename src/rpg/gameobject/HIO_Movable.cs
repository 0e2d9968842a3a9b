/*
 * Controls a pushable object whose rigidbody can be freed to slide along X or Z. Each physics step
 * it compares the object's position with the last one to decide whether it is moving. The move
 * effect and particles are shown only while it moves during a move flagged by SetOnMove. When a
 * move ends, whether through SetOnMove(false) or the object coming to rest afterwards, it
 * refreshes its position and sends an event asking for a NavMesh update for this object.
 */
using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HIO_Movable : HeroInteractionObject
	{
		public enum MoveType
		{
			None,
			X,
			Z
		}

		[SerializeField]
		private Rigidbody _Rigidbody;

		[SerializeField]
		private GameObject _MoveEffect;

		[SerializeField]
		private ParticleSystem _MoveParitcles;

		[SerializeField]
		private float _DeltaHeroPos;

		private Transform   m_transform;
		private Vector3		m_lastPos;
		private bool		m_moving;
		private bool		m_effectMoving;
		private bool		m_onMove;

		public float deltaHeroPos
		{
			get { return _DeltaHeroPos; }
		}

		public Vector3 velocity
		{
			get { return _Rigidbody.velocity; }
			set { _Rigidbody.velocity = value; }
		}

		protected override void Init()
		{
			base.Init();
			m_transform		= transform;
			m_lastPos		= m_transform.position;
		}

		public void SetOnMove(bool onMove)
		{
			m_onMove = onMove;
			if (!m_onMove)
			{
				UpdateOnEndMove();
			}
		}

		public void EnableMove(MoveType type)
		{
			switch (type)
			{
				case MoveType.X:
					// Each axis case frees only its own axis. Going from X to Z without
					// MoveType.None in between leaves X free as well.
					_Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;
					break;
				case MoveType.Z:
					_Rigidbody.constraints &= ~RigidbodyConstraints.FreezePositionZ;
					break;
				default:
					// None, or any other value, freezes both horizontal axes again.
					_Rigidbody.constraints |= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
					break;
			}
		}

		private void FixedUpdate()
		{
			if (!initialized)
			{
				return;
			}
			var newPos		= m_transform.position;
			var dp			= newPos - m_lastPos;
			var magnitude	= dp.magnitude;
			m_lastPos		= newPos;
			// The threshold is 0.01 units per second. With a fixedDeltaTime of 0.02, the object
			// must move more than 0.0002 units in one step to count as moving.
			var isMoving	= magnitude / Time.fixedDeltaTime > 0.01f;
			var effectMoving = isMoving && m_onMove;
			// The effect objects are touched only when the combined moving state flips.
			if (m_effectMoving != effectMoving)
			{
				m_effectMoving = effectMoving;
				_MoveEffect.SetActive(effectMoving);
				if (effectMoving)
				{
					_MoveParitcles.Play();
				}
				else
				{
					_MoveParitcles.Stop();
				}
			}
			// The end-of-move update runs only on the step where the object stops, not on every
			// still step.
			if (isMoving == m_moving)
			{
				return;
			}
			m_moving = isMoving;
			if (!m_onMove && !m_moving)
			{
				UpdateOnEndMove();
			}
		}

		private void UpdateOnEndMove()
		{
			UpdatePosition();
			ClientEvents.SendEvent("updateNavMeshForObject", gameObject);
		}
	}
}
