/*
 * Wraps a SceneTarget in a reference type so it can travel through Behavior Designer shared
 * variables and events. Also declares shared-variable types for the wrapper and for GameItem.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

using rpg.gameobject;
using rpg.gameitem;

namespace rpg.bd
{
	public class SceneTargetWrapper
	{
		public SceneTargetWrapper(SceneTarget t)
		{
			target = t;
		}
		public SceneTarget target {get;set;}
		/// <summary>
		/// Returns false for a null target as well as for a dead one, so callers need no separate
		/// null check.
		/// </summary>
		public bool alive
		{
			get
			{
				return target != null && target.alive;
			}
		}
	}

	[System.Serializable]
	public class SharedSceneTarget : SharedVariable<SceneTargetWrapper>
	{
		public static implicit operator SharedSceneTarget(SceneTargetWrapper value)
		{
			return new SharedSceneTarget { Value = value };
		}
	}

	[System.Serializable]
	public class SharedGameItem : SharedVariable<GameItem>
	{
		public static implicit operator SharedGameItem(GameItem value)
		{
			return new SharedGameItem { Value = value };
		}
	}
}
