/*
 * Maps hero levels to scenes offered on the map road. GetLevelsForHero gathers scenes from every
 * group whose _HeroLevel is at or below the hero's. For example, with groups at 1 and 5 and hero
 * level 3, only the first group counts. Names unknown to SceneHelper are logged and dropped, and
 * duplicates are kept.
 */
namespace rpg
{
	using System.Collections.Generic;
	using UnityEngine;
	using pellavel.unity;
	
	public class MapRoadLevels : MonoBehaviour
	{
		#region Public
		
		public List<string> GetLevelsForHero(int heroLevel)
		{
			List<string> levels = new List<string>();
			
			List<string> allScenes = SceneHelper.GetAllScenes();
			
			foreach (Levels l in _Levels)
			{
				if (l._HeroLevel > heroLevel || l._Levels == null)
					continue;
				
				foreach (string scene in l._Levels)
				{
					if (allScenes.Contains(scene))
						levels.Add(scene);
					else
						pellavel.LOG.Error("MapRoadLevels: invalid scene '" + scene + "'");
				}
			}
			
			return levels;
		}
		
		#endregion
		
		#region Types
		
		[System.Serializable]
		public class Levels
		{
			public string[]		_Levels;
			public int	_HeroLevel;
		}
		
		#endregion
		
		#region Private
		
		[SerializeField] Levels[] _Levels;

		#endregion
	}
}
