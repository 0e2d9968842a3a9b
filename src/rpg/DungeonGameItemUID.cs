/*
 * Gives dungeon objects a lazily built id: the serialized local id, prefixed by the enclosing
 * tile's id and a colon when a DungeonTile sits above it, unless SetID or the override component
 * fixed the id first.
 */
using UnityEngine;
using rpg.game;
using rpg.location;

namespace rpg
{
	[ExecuteInEditMode]
	public class DungeonGameItemUID : MonoBehaviour
	{
		public string id
		{
			get 
			{
				if (!string.IsNullOrEmpty(m_uid)) return m_uid;

				var dt = GetComponentInParent<DungeonTile>();
				if (dt && dt != this)
				{
					// For example, tile id T1 and local id 7 give T1:7; the value is then cached.
					m_uid = dt.id + ":" + m_id;
				}
				else
				{
					m_uid = m_id;
				}
				return m_uid;
			}
		}

		[SerializeField, HideInInspector]
		private string				m_id;

		private string				m_uid;


		public DungeonGameItemUID() {}

		public void SetID(string id)
		{
			m_uid = id;
		}
	}


	[RequireComponent(typeof(DungeonGameItemUID))]
	public class DungeonGameItemUIDOverride : MonoBehaviour
	{
		[SerializeField]
		private string				_ID;

		private bool 				m_overrided;


		public DungeonGameItemUIDOverride() {}

		private void Awake()
		{
			Override();
		}

		public void Override()
		{
			if (m_overrided) return;
			m_overrided = true;

			GetComponent<DungeonGameItemUID>().SetID(_ID);
		}
	}
}
