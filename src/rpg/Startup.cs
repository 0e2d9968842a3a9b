/*
 * Initialises the app through App.Init as soon as this component awakes.
 */
using UnityEngine;


namespace rpg
{
	public class Startup : MonoBehaviour
	{
		private void Awake()
		{
			App.Init();
		}
	}
}
