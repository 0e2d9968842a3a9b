namespace rpg.bd
{
	/// <summary>
	/// What an enemy's behaviour tree is doing now, shared between its tasks.
	/// </summary>
	public enum EnemyState
	{
		None,
		Idle,
		Melee,
	}
}
