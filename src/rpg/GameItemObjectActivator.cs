/*
 * Mirrors this object's enable state onto every GameItemObject below it, inactive ones included.
 * Each loid is reported through QHEvents before its child object is toggled, and nothing happens
 * while no game exists.
 */
using UnityEngine;
using pellavel.unity;
using rpg.game;
using rpg.gameobject;

namespace rpg
{
	public class GameItemObjectActivator : MonoBehaviour
	{
		public GameItemObjectActivator() {}

		public void OnEnable()
		{		
			ProcessGameObjects(true);
		}

		public void OnDisable()
		{		
			ProcessGameObjects(false);
		}

		private void ProcessGameObjects(bool activate)
		{
			if (App.game == null) return;

			var parentObject = gameObject;

			var all = GetComponentsInChildren<GameItemObject>(true);
			foreach (var c in all)
			{
				var obj = c.gameObject;
				if (obj == parentObject) continue;

				QHEvents.SendM2A_Activate(c.loid, activate);
				obj.SetActive(activate);
			}
		}
	}
}
