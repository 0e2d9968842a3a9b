using rpg.game;

namespace rpg.location
{
	/// <summary>
	/// A location object that can be damaged, killed and frozen.
	/// </summary>
	public interface ITarget
	{
		float health { get; }
		bool alive { get; }
		float radius { get; }
		float CalculateReceivedDamage(float damage, DamageType type);
		void OnDamage(float damage, DamageType damageType);
		void OnFreeze(float duration);
	}
}
