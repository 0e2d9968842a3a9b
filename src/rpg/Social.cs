/*
 * Turns game events into achievement progress on the social platform. Init runs once: it loads the
 * achievement assets, sets up and authenticates the platform service, and groups achievements by
 * type with their comma-separated parameters. InitEvents then subscribes handlers for deaths,
 * interactions, secrets, location events and direct completions, and each handler passes a type
 * and optional parameter to ProgressAchievement. GetState and Update forward to the platform
 * object, so they need Init to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using pellavel.social;
using pellavel.social.unity;
using rpg.game;
using rpg.gameitem;
using rpg.location;

namespace rpg
{
	public class Social
	{
        /// <summary>
        /// One achievement ID with the parameter list split from its asset, or null when it had
        /// none.
        /// </summary>
        private class AchvData
        {
            public string id = null;
            public string[] param = null;
        }

		private pellavel.social.Social m_social = null;
		private bool m_initialized = false;

		/// <summary>
		/// Achievements grouped by type; a type with no assets has no key here.
		/// </summary>
		private Dictionary<Achievement.Type, List<AchvData>> m_achievements = new Dictionary<Achievement.Type, List<AchvData>>();

		public Social()
		{}

        public static Achievement[] LoadAchievements()
        {
            return UnityEngine.Resources.LoadAll<Achievement>("Social/Achievements");
        }

		public void Init(object socialState)
		{
			// Repeat calls do nothing, so the platform is set up and the achievements are grouped
			// only once.
			if (m_initialized)
			{
				return;
			}

            Achievement[] achievements = LoadAchievements();

			m_social = new pellavel.social.Social ();
            m_social.Init(achievements, null, socialState);

			m_social.Authenticate ();

            foreach (Achievement a in achievements)
            {
                List<AchvData> achvData;
                if (!m_achievements.TryGetValue(a.achievementType, out achvData))
                {
                    achvData = new List<AchvData>(4);
                    m_achievements.Add(a.achievementType, achvData);
                }
                AchvData d = new AchvData();
                d.id = a.id;
                // A parameter such as "goblin,orc" becomes two entries; the split does not trim
                // spaces, so "goblin, orc" gives " orc".
                d.param = !string.IsNullOrEmpty(a.stringParameter) ? a.stringParameter.Split(',') : null;
                achvData.Add(d);
            }

			m_initialized = true;
		}

		public void InitEvents()
		{
			GameEvents.SubscribeForEvent(QHEventType.OnDead, this, (me, e) => me.OnDead(e));
			GameEvents.SubscribeForEvent(QHEventType.OnInteracted, this, (me, e) => me.OnInteracted (e));
			GameEvents.SubscribeForEvent(QHEventType.OnSecret, this, (me, e) => me.OnSecret (e));

			GameEvents.SubscribeForEvent(QHEventType.OnLocationOpen, this, (me, e) => me.OnLocationOpen(e));
            GameEvents.SubscribeForEvent(QHEventType.OnLocationComplete, this, (me, e) => me.OnLocationComplete(e));
            GameEvents.SubscribeForEvent(QHEventType.OnCompleteAchievement, this, (me, e) => me.OnCompleteAchievement(e));
		}

		public object GetState()
		{
			return m_social.GetState ();
		}

		public void Update()
		{
			m_social.Update ();
		}

		private void OnDead(IEvent e)
		{
			DamageType dmg = e.As<DamageType>();
			if (e.receiver == App.game.currentHeroID)
			{
				// Every HeroDeath achievement advances, whatever its parameters.
				GetAchievements(Achievement.Type.HeroDeath).ForEach((a) => m_social.AddAchievementProgress(a.id, 1.0f));
				STAT.HeroDeath();
				switch (dmg)
				{
					case DamageType.Poison:
						ProgressAchievement(Achievement.Type.HeroDeathPoison);
						break;
					case DamageType.Fall:
						ProgressAchievement(Achievement.Type.HeroDeathFall);
						break;
				}
			}

			// The dead receiver is looked up as a game item in the current location; if none is
			// found, no kill achievements advance.
			GameItem enemy = App.game.location.GetGameItem<GameItem>(e.receiver);

			if (!enemy)
			{
				return;
			}

			ProgressAchievement (Achievement.Type.Kill, enemy.itemID);

            switch (dmg)
            {
                case DamageType.Explosion:
                    ProgressAchievement(Achievement.Type.KillExplosion, enemy.itemID);
                    // An explosion kill advances achievements tied to that enemy and also those
                    // with no parameter.
                    ProgressAchievement(Achievement.Type.KillExplosion);
                    break;
            }
		}

		private void OnInteracted(IEvent e)
		{
			ILocationObject locationObj = App.game.location.GetObject (e.receiver);
			if (locationObj != null && locationObj.gameItem)
			{
				ProgressAchievement (Achievement.Type.Interact, locationObj.gameItem.itemID);
			}
		}

		private void OnSecret(IEvent e)
		{
			ProgressAchievement (Achievement.Type.FindSecret);
		}

		private void OnLocationOpen(IEvent e)
		{
			string location = e.asString;
			ProgressAchievement (Achievement.Type.OpenLocation, location);
		}

        private void OnLocationComplete(IEvent e)
        {
            string location = e.asString;
            string achvLoc = null;
            // Only a level that is both random and a dungeon maps to "dungeon"; otherwise the null
            // parameter advances only CompleteLocation achievements that have no parameter.
            if (Game.IsRandomLevel(location) && Game.IsDungeonLevel(location))
            {
                achvLoc = "dungeon";
            }
            ProgressAchievement(Achievement.Type.CompleteLocation, achvLoc);
        }

        private void OnCompleteAchievement(IEvent e)
        {
            string achievementId = e.asString;
            // Advances the named achievement directly, without checking its type or parameters.
            m_social.AddAchievementProgress(achievementId, 1f);
        }

        private static readonly List<AchvData> EMPTY_ACHIEVEMENTS = new List<AchvData>();

        /// <summary>
        /// Each match advances by 1.0. With no parameter, only achievements without parameters
        /// advance; with one, only those whose list holds that exact string.
        /// </summary>
        private void ProgressAchievement(Achievement.Type type, string param = null)
		{
            if (string.IsNullOrEmpty(param))
            {
                foreach (AchvData a in GetAchievements(type))
                {
                    if (a.param == null || a.param.Length == 0)
                    {
                        m_social.AddAchievementProgress(a.id, 1.0f);
                    }
                }
                return;
            }
            foreach (AchvData a in GetAchievements(type))
            {
                if (a.param != null && a.param.Contains(param))
                {
                    m_social.AddAchievementProgress(a.id, 1.0f);
                }
            }
		}

        private List<AchvData> GetAchievements(Achievement.Type type)
        {
            List<AchvData> achvData;
            // Unknown types get the shared empty list, so the callers' loops simply do nothing.
            return m_achievements.TryGetValue(type, out achvData) ? achvData : EMPTY_ACHIEVEMENTS;
        }
	}
}
