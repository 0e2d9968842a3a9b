/*
 * Gives enemies NavMeshAgent avoidance priorities from a fixed table of 30 slots. A registered
 * enemy gets 50 plus its slot index. Update lowers that by 30 while the agent has a path and sets
 * it to 10 while attacking; Unity treats lower values as more important. Example: slot 4 is 54
 * idle, 24 on a path, and 10 attacking.
 */
using System;
using UnityEngine;
using UnityEngine.AI;


namespace rpg.gameobject
{
	public static class EnemyPriorityManager
	{
		private const int MIN_PRIORITY = 50;
		private const int MAX_PRIORITY = 80;
		private const int PRIORITIES = 30;
		private const int PATH_PRIORITY = -30;
		private const int ATTACK_PRIORITY = 10;
		
		private static Enemy_BD[] m_enemies = new Enemy_BD[PRIORITIES];
		
		
		public static void RegisterEnemy(Enemy_BD enemy)
		{
			if(!enemy)
				return;
			
			
			// Registering an enemy twice leaves its slot and priority as they are.
			int index = Array.IndexOf(m_enemies, enemy);
			if(index != -1)
				return;
			
			index = Array.IndexOf(m_enemies, null);
			if(index != -1)
			{
				m_enemies[index] = enemy;
			}
			else
			{
				// With the table full the enemy gets 80 but is not stored, so Update never adjusts
				// it.
				index = m_enemies.Length;
			}
				
			
			enemy.agent.avoidancePriority = MIN_PRIORITY + index;
		}


		public static void UnregisterEnemy(Enemy_BD enemy)
		{
			if(!enemy)
				return;


			int index = Array.IndexOf(m_enemies, enemy);
			if(index != -1)
				m_enemies[index] = null;
		}


		public static void Update()
		{
			for(int i=0; i<PRIORITIES; i++)
			{
				Enemy_BD enemy = m_enemies[i];
				if(!enemy)
					continue;

				
				NavMeshAgent agent = enemy.agent;
				int priority = MIN_PRIORITY + i;
				if(enemy.onAttack)
					priority = ATTACK_PRIORITY;
				else if(agent.hasPath)
					priority += PATH_PRIORITY;
				
				if(priority != agent.avoidancePriority)
					agent.avoidancePriority = priority;
			}
		}
		
		
		public static void Clear()
		{
			// Agents keep their current priorities after the slots are emptied.
			pellavel.utils.Array.Fill(m_enemies, null);
		}
	}
}
