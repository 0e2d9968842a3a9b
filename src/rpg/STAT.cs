/*
 * Sends gameplay analytics events through StatSystem. Init must run first: it starts StatSystem,
 * registers a Unity stat backend and sends a one-time "segment" event describing the platform and
 * build flags. InitEvents separately hooks quest variable changes into the same pipeline.
 * SendEvent puts a "QH_" prefix on every event name. The hero-related methods read the current
 * game and hero from App.game at call time, so they expect a hero to be loaded.
 */
using pellavel.stat;
using UnityEngine;
using rpg.game;
using rpg.gameitem;

namespace rpg
{
	public static class STAT
	{
		private static bool m_initialized;

		public static void Init()
		{
			// Repeat calls do nothing. The flag is set only at the very end, so an exception
			// part-way through leaves it false and a later call runs everything again.
			if (m_initialized)
				return;

			StatSystem.Init();

			// Unity stat
			m_unity = new UnityStat();
			StatSystem.AddSystem(m_unity);

			// Send segment params
			var props = new EventPropertyCollection();
			props.AddProperty("runtimePlatform", Application.platform.ToString());
			props.AddProperty("version", Application.version);
			props.AddProperty("editor", true);

			props.AddProperty("live", true);
			props.AddProperty("steam", true);
			props.AddProperty("demo", false);

			SendEvent("segment", props);

			m_initialized = true;
		}

		/// <summary>
		/// Empty type whose only role is to be the subscriber identity handed to GameEvents.
		/// </summary>
		private class EventSubscriber
		{
		}
		static EventSubscriber m_eventSubscriber = new EventSubscriber();

		public static void InitEvents()
		{
			GameEvents.SubscribeForEvent(QHEventType.SetQuestVariable, m_eventSubscriber, (me, e) => OnQuestVariableSet(e));
		}

		static void SendEvent(string eventName, EventPropertyCollection collection)
		{
			// Example: "death" goes out as "QH_death".
			StatSystem.SendEvent("QH_" + eventName, collection);
		}

		public static void HeroDeath()
		{
			var game = App.game;
			var hero = game.currentHero;

			var collection = new EventPropertyCollection();
			collection.AddProperty("location", game.currentLocationID);
			collection.AddProperty("heroLevel", hero.level);
			SendEvent("death", collection);
		}

		public static void HeroUsePoint_Health()
		{
			HeroUsePoint("health");
		}

		public static void HeroUsePoint_Damage()
		{
			HeroUsePoint("damage");
		}

		public static void HeroUsePoint_Armor()
		{
			HeroUsePoint("armor");
		}

		/// <summary>
		/// Shared by the three HeroUsePoint_ wrappers; only the parameter name differs between
		/// them.
		/// </summary>
		static void HeroUsePoint(string parameterName)
		{
			var collection = new EventPropertyCollection();
			collection.AddProperty("parameter", parameterName);

			var game = App.game;
			var hero = game.currentHero;
			collection.AddProperty("heroLevel", hero.level);

			SendEvent("hero_usepoint", collection);
		}

		public static void OnHeroSkillUpgraded(Hero.SkillType skillType)
		{
			var hero = App.game.currentHero;

			var collection = new EventPropertyCollection();
			collection.AddProperty("skill", skillType.ToString());
			collection.AddProperty("skillLevel", hero.GetSkill(skillType).skillLevel);
			collection.AddProperty("heroLevel", hero.level);
			SendEvent("hero_skill_upgrade", collection);
		}

		public static void OnLocationEntered()
		{
			var game = App.game;
			var hero = game.currentHero;

			var collection = new EventPropertyCollection();
			collection.AddProperty("location", game.currentLocationID);
			collection.AddProperty("heroLevel", hero.level);
			SendEvent("location_enter", collection);
		}

		public static void OnCreatedCoopGame()
		{
			// Passes a null property collection rather than an empty one.
			SendEvent("create_coop", null);
		}

		public static void OnJoinedCoopGame(int playerCount)
		{
			var collection = new EventPropertyCollection();
			collection.AddProperty("players", playerCount);
			SendEvent("join_coop", collection);
		}

		static void OnQuestVariableSet(IEvent e)
		{
			// Events whose payload is not SetQuestVariableParams are ignored.
			var eventData = e.As<QHEvents.SetQuestVariableParams>();
			if (eventData == null)
				return;

			var collection = new EventPropertyCollection();
			collection.AddProperty("name", eventData.variable);
			collection.AddProperty("value", eventData.value);
			SendEvent("quest_variable", collection);
		}

		private static UnityStat m_unity;
	}
}
