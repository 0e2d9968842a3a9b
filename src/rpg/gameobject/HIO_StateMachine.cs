/*
 * Mirrors a named state held by the object's Interactable_StateMachine behavior and runs the
 * inspector events bound to that name. At initialization the current state's _Init events run. A
 * state-set event naming a different state runs that state's _Set events. A non-empty initial
 * state from the inspector is written into the location object parameters under initialState.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using System.Linq;
using System;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class HIO_StateMachine : HeroInteractionObject
	{
		[Serializable]
		private class State
		{
			public string _Name;
			public UnityEvent _Set;
			public UnityEvent _Init;
		}

		[SerializeField]
		private State[] _States;

		[SerializeField]
		private string _InitialState;

		private string m_currentState;

		protected override void GetLocationObjectParams(LocationObjectParams lop)
		{
			if (!string.IsNullOrEmpty(_InitialState))
			{
				lop.Set("initialState", _InitialState);
			}
		}

		protected override void Init()
		{
			base.Init();

			m_currentState = (behavior as Interactable_StateMachine).state;
			var state = GetState(m_currentState);
			if (state != null)
			{
				state._Init.Invoke();
			}
		}

		protected override void OnGameEvent(IEvent e)
		{
			switch (e.eventType)
			{
				case QHEventType.M2A_SMStateSet:
					var newState = e.asString;
					if (m_currentState == newState)
					{
						// A repeated state returns early, so base.OnGameEvent is skipped for that
						// event too.
						return;
					}
					m_currentState = newState;
					var state = GetState(newState);
					if (state != null)
					{
						// An unknown state name is still stored as current but runs no events.
						state._Set.Invoke();
					}
					break;
			}
			base.OnGameEvent(e);
		}
		
		private State GetState(string stateName)
		{
			if (_States == null)
			{
				return null;
			}
			// With duplicate names the first entry wins; no match gives null.
			return _States.FirstOrDefault(s => s._Name == stateName);
		}
	}
}
