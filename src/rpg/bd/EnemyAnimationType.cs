using pellavel;

namespace rpg.bd
{
	/// <summary>
	/// Enemy animator states; each value's string is its state name in EnemyAnimationNames.
	/// </summary>
	public enum EnemyAnimationType
	{
		None,
		[StringEnum(EnemyAnimationNames.Idle)] Idle,
		[StringEnum(EnemyAnimationNames.Run)] Run,
		[StringEnum(EnemyAnimationNames.Melee)] Melee,
		[StringEnum(EnemyAnimationNames.AttackIdle)] AttackIdle,
		[StringEnum(EnemyAnimationNames.Cast)] Cast,
	}
}
