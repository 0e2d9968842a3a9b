/*
 * Behavior Designer shared variable holding a Hero, with an implicit conversion that wraps a Hero
 * in a new SharedHero.
 */
using System;
using pellavel.behaviordesigner;
using BehaviorDesigner.Runtime;


namespace rpg.gameobject
{
	[Serializable]
	public class SharedHero : SharedVariable<Hero>
	{
		public static implicit operator SharedHero(Hero value) { return new SharedHero { Value = value }; } 
	}
}
