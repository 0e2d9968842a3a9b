namespace rpg.game
{
	/// <summary>
	/// Cause of a health change; sent as an int in the damage events.
	/// </summary>
	public enum DamageType
	{
		Unknown,
		Attack,
		Curse,
		Explosion,
		Fall,
		Heal,
		Poison,
	}
}
