/*
 * Holds a tile's start point and an id that is generated on first need, either in Awake or when id
 * is read earlier, and kept after that.
 */
using UnityEngine;

namespace rpg
{
	public class DungeonTile : MonoBehaviour
	{
		public Transform startPoint { get { return _StartPoint; } }
		public string id
		{
			get
			{ 
				CheckCreateTileID(); 
				return m_id; 
			}
		}


		[SerializeField]
		private Transform 	_StartPoint;

		private string		m_id;

	
		public DungeonTile() {}

		private void Awake()
		{
			CheckCreateTileID();
		}

		private void CheckCreateTileID()
		{
			if (string.IsNullOrEmpty(m_id))
			{
				m_id = Level_DunGen.GenerateTileID();
			} 
		}
	}
}
