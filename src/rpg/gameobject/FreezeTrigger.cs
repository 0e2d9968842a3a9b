/*
 * Sends one freeze event, tagged with the freezer's loid from Init, for each living scene target
 * that enters the trigger. The list remembers frozen targets, so a re-entry is ignored for this
 * trigger's lifetime.
 */
using System.Collections.Generic;

namespace rpg.gameobject
{
	using UnityEngine;
	using pellavel;
	using rpg.game;
	using rpg.gameitem;

	public class FreezeTrigger : MonoBehaviour
	{
		[SerializeField] GameObject _FreezeEffect;

		private string m_freezerLOID;
		private List<SceneTarget> m_freezed = new List<SceneTarget>(8);

		public void Init(string loid)
		{
			m_freezerLOID = loid;
		}

		#region MonoBehaviour's
		
		private void OnTriggerEnter(Collider c)
		{
			SceneTarget target = GameHelpers.GetSceneTarget(c);
			if (target == null || !target.alive || m_freezed.Contains(target)) return;

			QHEvents.SendA2A_Freeze(m_freezerLOID, target.loid);
			m_freezed.Add(target);
		}

		#endregion
	}
}
