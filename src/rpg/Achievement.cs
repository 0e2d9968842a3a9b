/*
 * Defines achievement assets that carry a game-event category and an optional text parameter on
 * top of the social library's achievement base.
 */
using UnityEngine;
using pellavel.store;
using pellavel.social;

namespace rpg
{
    public class Achievement : pellavel.social.unity.Achievement
    {
		/// <summary>
		/// Values are grouped in numbered blocks: kills from 0, locations from 50, quests and
		/// discoveries from 60, hero deaths from 100.
		/// </summary>
		public enum Type
		{
			Kill = 0,
			KillExplosion,

			OpenLocation = 50,
			CompleteLocation,

			Quest = 60,
			FindSecret,
			DigTreasure,
			Interact,

			HeroDeath = 100,
			HeroDeathPoison,
			HeroDeathFall,
		}

		[SerializeField]
		private Type _Type = Type.Kill;

		[SerializeField]
		private string _StringParameter = null;

		public Type achievementType { get { return _Type; } }

		public string stringParameter { get { return _StringParameter; } }
    }
}
