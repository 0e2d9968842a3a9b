/*
 * Exposes a GameItemObject that is assigned in the inspector, read-only to other code.
 */
using UnityEngine;

namespace rpg.gameobject
{
	public class TouchRaycastTarget : MonoBehaviour
	{
		// ----------------------------------------------------------------
		public GameItemObject gameItemObject{ get{ return _GameObject; } }

		[SerializeField]
		private GameItemObject _GameObject;
	}
}
