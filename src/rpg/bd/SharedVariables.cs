/*
 * Holds the enemy animation names with their cached Animator hashes, plus Behavior Designer
 * shared-variable types for enemy animation, state, sound and nav mesh area values. Each shared
 * type has an implicit conversion from its plain value, so task fields can be assigned directly,
 * as PlayEnemyAnimation and PlayEnemySound do in OnReset.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using rpg.gameitem;
using rpg.location;

using pellavel.unity;

using rpg.gameobject;

namespace rpg.bd
{
	public static class EnemyAnimationNames
	{
		public const string Idle = "idle";
		public const string Run = "run";
		public const string Melee = "melee";
		public const string Die = "die";
		public const string Dead = "dead";
		public const string AttackIdle = "attackIdle";
		public const string Cast = "cast";

		/// <summary>
		/// The hashes stay 0 until Init runs. Any comparison against them, such as the animator
		/// state checks in IsTargetAtMeleeDistanceEnemy, needs Init to be called first.
		/// </summary>
		public static int IdleHash { get; private set; }
		public static int RunHash { get; private set; }
		public static int MeleeHash { get; private set; }
		public static int DieHash { get; private set; }
		public static int DeadHash { get; private set; }
		public static int AttackIdleHash { get; private set; }
		public static int CastHash { get; private set; }

		/// <summary>
		/// Computes every hash from its name with Animator.StringToHash; calling it again gives the
		/// same values.
		/// </summary>
		public static void Init()
		{
			IdleHash = Animator.StringToHash(Idle);
			RunHash = Animator.StringToHash(Run);
			MeleeHash = Animator.StringToHash(Melee);
			DieHash = Animator.StringToHash(Die);
			DeadHash = Animator.StringToHash(Dead);
			AttackIdleHash = Animator.StringToHash(AttackIdle);
			CastHash = Animator.StringToHash(Cast);
		}
	}

	[System.Serializable]
	public class SharedEnemyAnimation : SharedVariable<EnemyAnimationType>
	{
		public static implicit operator SharedEnemyAnimation(EnemyAnimationType value)
		{
			// Sets the backing field directly and returns a new shared variable holding the value.
			return new SharedEnemyAnimation { mValue = value };
		}
	}

	[System.Serializable]
	public class SharedEnemyState : SharedVariable<EnemyState>
	{
		public static implicit operator SharedEnemyState(EnemyState value)
		{
			return new SharedEnemyState { mValue = value };
		}
	}

	[System.Serializable]
	public class SharedEnemySound : SharedVariable<EnemySounds.SoundType>
	{
		public static implicit operator SharedEnemySound(EnemySounds.SoundType value)
		{
			return new SharedEnemySound { mValue = value };
		}
	}

	[System.Serializable]
	public class SharedNavMeshArea : SharedVariable<NavMeshAreas.Area>
	{
		public static implicit operator SharedNavMeshArea(NavMeshAreas.Area value)
		{
			return new SharedNavMeshArea { mValue = value };
		}
	}


}
