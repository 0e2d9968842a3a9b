/*
 * Marks a point on a map road with flags, scene names and an optional MapLevel, which
 * Level_Map.GetRoadLevels links to the road.
 */
namespace rpg
{
	using System;
	using pellavel;
	using UnityEngine;
	
	public class MapRoadPoint : MonoBehaviour
	{
		#region Public
		
		public PointType pointType {
			get { return _PointType; }
		}
		public string[] scenes {
			get { return _Scenes; }
		}
		public MapLevel mapLevel {
			get { return _MapLevel; }
		}
		
		#endregion
		
		#region Private
		
		/// <summary>
		/// Power-of-two values let both flags be set at once, giving 3.
		/// </summary>
		[Flags]
		public enum PointType {
			Encounter = 1,
			Treasure = 2,
		};
		
		[SerializeField, EnumFlags] PointType _PointType;
		[SerializeField] string[] _Scenes;
		[SerializeField] MapLevel _MapLevel;
		
		#endregion
	}
}
