/*
 * Adds an optional effect object and an optional sound to a carried item, which a platform
 * switches on when the item settles on it. Each call does nothing when its reference is not
 * assigned.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HIO_PlatformItem : HIO_CarriedItem
	{
		[SerializeField]
		private GameObject	_PlatformEffect;

		[SerializeField]
		private AudioSource	_PlatformSound;

		public void EnablePlatformEffect(bool enable)
		{
			if (_PlatformEffect)
			{
				_PlatformEffect.SetActive(enable);
			}
		}

		public void PlayOnPlatformSound()
		{
			if (_PlatformSound)
			{
				_PlatformSound.Play();
			}
		}
	}
}
