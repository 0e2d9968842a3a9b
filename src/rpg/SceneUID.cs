/*
 * Holds a serialized string identifier that is hidden in the inspector. It counts as valid when
 * the string is non-null and non-empty, and the component also runs in edit mode.
 */
using UnityEngine;

namespace rpg
{
	[ExecuteInEditMode]
	public class SceneUID : MonoBehaviour
	{
		// ----------------------------------------------------------------
		public bool isValid
		{
			get{ return IsSceneUIDValid(m_sceneUID); }
		}

		// ----------------------------------------------------------------
		public string sceneUID
		{
			get{ return m_sceneUID; }
		}

		// ----------------------------------------------------------------
		bool IsSceneUIDValid(string uid)
		{
			return !string.IsNullOrEmpty(uid);
		}

		[SerializeField][HideInInspector]
		private string m_sceneUID;
	}
}
