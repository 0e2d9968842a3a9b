/*
 * Catches a platform item that comes into its trigger, flies it at _FlySpeed to the landing point,
 * and lays it there. Only after landing does it switch on the item's platform effect and report
 * the trigger enter. It holds one item at a time. The item leaves when it exits the trigger or is
 * taken, which turns the effect off, reports the exit and frees the platform. Flights shorter than
 * 0.1 seconds are skipped and the item is laid at once.
 */
using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	// Платформа.
	public class PlatformObject : HIO_Trigger
	{
		private enum ItemState
		{
			No,
			Fly,
			Lay
		}

		[SerializeField]
		private Transform _LandingPoint;

		[SerializeField]
		private float _FlySpeed;

		private HIO_PlatformItem m_item;
		private float m_flyTime;
		private float m_flyDuration;
		private Vector3 m_flyStartPos;
		private ItemState m_itemState;
		
		protected override void OnTriggerEnter(Collider c)
		{
			var item = c.GetComponent<HIO_PlatformItem>();
			// The held item re-entering is ignored, so it is not caught twice.
			if (m_item && m_item == item)
			{
				return;
			}
			if (!m_item && item)
			{
				// Only an item lying loose is caught; one still being carried or already
				// controlled is not.
				if (item.state == HIO_CarriedItem.State.Dropped || item.state == HIO_CarriedItem.State.Laying)
				{
					SetItem(item);
				}

				return;
			}
		}

		void OnTriggerStay(Collider c)
		{
			if (!m_item)
			{
				var item = c.GetComponent<HIO_PlatformItem>();
				// While empty, the platform keeps checking items inside its volume and catches any
				// that become dropped there.
				if (item && item.state == HIO_CarriedItem.State.Dropped)
				{
					SetItem(item);		
				}
			}
		}

		protected override void OnTriggerExit(Collider c)
		{
			if (m_item && c.GetComponent<HIO_PlatformItem>() == m_item)
			{
				ExitPlatform();
			}
		}

		private void SetItem(HIO_PlatformItem item)
		{
			m_item = item;
			m_flyStartPos = m_item.transform.position;
			m_flyTime = 0f;
			// For example, 3 units from the landing point at speed 2 gives a 1.5 second flight.
			m_flyDuration = (m_flyStartPos - _LandingPoint.position).magnitude / _FlySpeed;
			if (m_flyDuration < 0.1f)
			{
				SetLay();
			}
			else
			{
				// A controlled item is kinematic with its solid colliders off, so setting its
				// position directly in Update is not fought by physics.
				m_item.OnControlled();
				m_itemState = ItemState.Fly;
			}
		}

		private void Update()
		{
			if (!m_item)
			{
				return;
			}
			if (m_item.state == HIO_CarriedItem.State.Taken)
			{
				// A hero picking the item up mid-flight or after landing releases it from the
				// platform.
				ExitPlatform();
				return;
			}
			switch (m_itemState)
			{
				case ItemState.Fly:
				{
					m_flyTime += GameTime.gameDeltaTime;
					if (m_flyTime < m_flyDuration)
					{
						// t rises linearly from 0 to 1; halfway through a 1.5 second flight, the
						// item is at the midpoint.
						float t					= m_flyTime / m_flyDuration;
						var pos					= Vector3.Lerp(m_flyStartPos, _LandingPoint.position, t);
						m_item.transform.position = pos;
					}
					else
					{
						SetLay();
					}
				}
				break;
			}
		}

		private void ExitPlatform()
		{
			m_item.EnablePlatformEffect(false);
			// HIO_Trigger's exit is called directly to send the exit event, bypassing this class's
			// own exit override.
			base.OnTriggerExit(m_item.GetComponent<Collider>());
			m_item = null;
		}

		private void SetLay()
		{
			m_item.transform.position = _LandingPoint.position;
			m_item.EnablePlatformEffect(true);
			// An item that was already laying is moved without OnLay or the landing sound.
			if (m_item.state != HIO_CarriedItem.State.Laying)
			{
				m_item.OnLay();
				m_item.PlayOnPlatformSound();
			}
			// The enter event is sent only once the item rests on the landing point, not when it
			// first touches the trigger.
			base.OnTriggerEnter(m_item.GetComponent<Collider>());
			m_itemState = ItemState.Lay;
		}
	}
}
