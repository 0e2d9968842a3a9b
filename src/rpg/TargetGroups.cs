/*
 * Shares one target among the enemies registered under the same group ID. Register hooks each
 * enemy's behavior tree "onTargetSelected" and "onTargetLost" events to its Group. When the first
 * member picks a target, the other members get "setTarget"; when the last watching member loses
 * it, every member gets "clearTarget". Groups are kept in a static dictionary, and no code in this
 * class removes one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using rpg.gameobject;

namespace rpg
{
	public static class TargetGroups
	{
		private class Group
		{
			public class Enemy
			{
				public Enemy_BD enemy;
				public bool watch;

				public System.Action<object> onTarget;
				public System.Action<object> onTargetLost;
			}

			public int targetWatchers;

			public SceneTarget target;

			public List<Enemy> enemies = new List<Enemy>();

			public Enemy GetEnemy(Enemy_BD enemy)
			{
				return enemies.FirstOrDefault(e=>e.enemy == enemy);
			}

			public void OnTarget(bd.SceneTargetWrapper targetWrapper, Enemy_BD enemy)
			{
				if(targetWrapper == null || targetWrapper.target == null || !enemy)
					return;
				var e = GetEnemy(enemy);
				if (e == null)
					return;
				if (e.watch)
					return;
				target = targetWrapper.target;
				e.watch = true;
				// Only the first watcher broadcasts. For example, with members A, B and C, A
				// selecting a target sends setTarget to B and C; B selecting next only raises the
				// count to 2.
				if (targetWatchers == 0)
				{
					foreach(var t in enemies)
					{
						if (t.enemy != enemy)
						{
							t.enemy.behaviorTree.SendEvent<object>("setTarget", targetWrapper);
						}
					}
				}
				++targetWatchers;
			}

			public void OnTargetLost(bd.SceneTargetWrapper targetWrapper, Enemy_BD enemy)
			{
				if(targetWrapper == null || targetWrapper.target == null || !enemy)
					return;
				var e = GetEnemy(enemy);
				if (e == null)
					return;
				if (!e.watch)
					return;
				e.watch = false;
				--targetWatchers;

				// While other members still watch, the target is kept. clearTarget goes out only
				// when the count reaches zero, and it goes to every member, including the one that
				// lost the target.
				if (targetWatchers > 0)
					return;
				
				enemies.ForEach(other => other.enemy.behaviorTree.SendEvent<object>("clearTarget", targetWrapper));

			}
		}

		private static Dictionary<string, Group> m_groups = new Dictionary<string, Group>();

		public static System.Action Register(string groupID, Enemy_BD enemy)
		{
			if (string.IsNullOrEmpty(groupID) || !enemy)
				return null;
			var g = GetGroup(groupID);
			if (g == null)
			{
				g = new Group();
				m_groups[groupID] = g;
			}

			var e = g.GetEnemy(enemy);
			if (e != null)
				return null;

			e = new Group.Enemy();
			e.enemy = enemy;
			e.onTarget = (target)=>{
				g.OnTarget(target as bd.SceneTargetWrapper, enemy);
			};
			e.onTargetLost = (target)=>{
				g.OnTargetLost(target as bd.SceneTargetWrapper,enemy);
			};
			g.enemies.Add(e);

			enemy.behaviorTree.RegisterEvent<object>("onTargetSelected", e.onTarget);
			enemy.behaviorTree.RegisterEvent<object>("onTargetLost", e.onTargetLost);

			// A member that joins late gets an action that sends it the group's current target, if
			// that target is still alive. The result is null when there is nothing to catch up on,
			// the enemy was already registered, or the input was empty.
			return g.target == null || !g.target.alive ? null : (System.Action)(()=>{ e.enemy.behaviorTree.SendEvent<object>("setTarget", new bd.SceneTargetWrapper(g.target)); });
		}

		public static void Unregister(string groupID, Enemy_BD enemy)
		{
			if (string.IsNullOrEmpty(groupID) || !enemy)
				return;
			var g = GetGroup(groupID);
			if(g == null)
				return;
			var e = g.GetEnemy(enemy);
			if(e == null)
				return;
			if (e.watch)
			{
				--g.targetWatchers;
			}

			enemy.behaviorTree.UnregisterEvent<object>("onTargetSelected", e.onTarget);
			enemy.behaviorTree.UnregisterEvent<object>("onTargetLost", e.onTargetLost);

			g.enemies.Remove(e);
		}

		private static Group GetGroup(string groupID)
		{
			if(string.IsNullOrEmpty(groupID))
				return null;
			Group group;
			m_groups.TryGetValue(groupID, out group);
			return group;
		}
	}
}
