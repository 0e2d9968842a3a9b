/*
 * Runs a configured UnityEvent whenever a DECORATION game event arrives whose string payload
 * equals this component's event name; it subscribes once, in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using rpg.game;

namespace rpg
{
	public class DecorationEventActions : MonoBehaviour
	{
		[SerializeField]
		private string _EventName;

		[SerializeField]
		private UnityEvent _Actions;

		private static GameEvents.EventHandler<DecorationEventActions> OnIEvent = (me, e)=>
		{
			if (e.asString == me._EventName) me._Actions.Invoke();
		};

		private void Awake()
		{
			GameEvents.SubscribeForEvent(QHEventType.DECORATION, this, OnIEvent);
		}
	}
}
