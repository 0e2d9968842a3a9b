/*
 * Lets a resource be mined in steps. Mining power builds up, and every full _MinePower of it
 * yields one unit, capped at the units left. Mining effects and sound play only when at least one
 * unit is yielded. When no units remain, the object is destroyed, optionally leaving a replacement
 * object in the same place.
 */
using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HIO_GameResource : HeroInteractionObject
	{
		public enum ResourceType
		{
			Wood,
			Stone
		}

		public ResourceType _Type;

		public int		_Amount			= 1;
		public float	_MinePower		= 1f;
		public AudioClip _MineSound;
		public AutoEffect _MineEffect;
		public GameObject _MinedResource;

		private int		m_amount;
		private float	m_powerDone;
		
		protected override void Init()
		{
			base.Init();
			m_amount = _Amount;
		}

		public int Mine(float power)
		{
			if (!initialized)
			{
				return 0;
			}
			if (power <= 0f)
			{
				return 0;
			}
			
			m_powerDone += power;
			// With _MinePower 1.5 and two calls of power 2, the first call yields 1 and keeps 0.5;
			// the second call reaches 2.5, yields 1 and keeps 1.0.
			int mined = Mathf.FloorToInt(m_powerDone / _MinePower);
			if (mined > m_amount)
			{
				mined = m_amount;
			}

			m_amount -= mined;
			// Only the power used for the units yielded is subtracted, so surplus power beyond the
			// cap stays stored.
			m_powerDone -= mined * _MinePower;
			
			if (mined > 0)
			{
				AutoEffect.Create(_MineEffect, transform);
				Sound.PlaySoundAtPoint(_MineSound, transform.position);
			}

			if (m_amount <= 0)
			{
				if(_MinedResource)
				{
					GameObject goMined = Instantiate(_MinedResource, transform.position, transform.rotation);
					// родителем кладём мир, чтобы разместить в правильном место относительно других объектов мира
					goMined.transform.SetParent(transform.parent, true); 
				}
				Destroy(gameObject);
			}

			return mined;
		}
	}

    
}
