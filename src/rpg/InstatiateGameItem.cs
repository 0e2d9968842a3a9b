/*
 * On the master only, and subject to a random roll, adds a game item of the configured id to the
 * location at a chosen point or at this transform, either in Awake or on request.
 */
using System;
using UnityEngine;
using rpg.gameitem;
using rpg.gameobject;
using pellavel.utils;

namespace rpg
{
	public class InstatiateGameItem : MonoBehaviour
	{
		[SerializeField]
		private string		_GameItemID;

		[SerializeField]
		private Transform	_AtPoint;

		[SerializeField]
		private bool		_OnAwake;

		[SerializeField]
		private float		_Probability = 1;

		public InstatiateGameItem() {}

		private void Awake()
		{
			if (_OnAwake) Instatiate();
		}

		public void Instatiate()
		{
			if (!App.isMaster || string.IsNullOrEmpty(_GameItemID)) return;
			// The roll passes when the random float is at most _Probability.
			if (pellavel.math.Random.Default.nextFloat > _Probability) return;

			var gitem = GameItemManager.CreateGameItem(_GameItemID);
			if (!gitem) return;

			var trans = _AtPoint ? _AtPoint : transform;

			App.game.AddToLocation(gitem, new rpg.game.Transformation(trans));
		}
	}
}
