/*
 * Gives a weapon object typed access to its item, which is null when the item is not a Weapon, and
 * shows its trail only while attacking. Init hides the trail and does not call base Init.
 */
using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;
using rpg.gameitem;

namespace rpg.gameobject
{
	public class WeaponObject : GameItemObject
	{
		public AudioClip _AttackSound;
		public TrailRenderer _Trail;

		public Weapon weapon
		{
			get { return gameItem as Weapon; }
		}

		protected override void Init()
		{
			SetOnAttack(false);
		}

		public void SetOnAttack(bool onAttack)
		{
			if (_Trail)
			{
				_Trail.enabled = onAttack;
			}
		}
	}

}
