/*
 * Game item object for items with hit points. Init takes the item as HP and sizes any NavMeshAgent
 * radius from it. Damage and death events fire the configured actions, and death also reports that
 * it was shown, with the event's damage type.
 */
namespace rpg.gameobject
{
    using UnityEngine;
    using rpg.game;
    using rpg.gameitem;
    using UnityEngine.Events;
    using UnityEngine.AI;
	using pellavel;

    public class HPObject : GameItemObject
    {
		[SerializeField] UnityEvent _DamageActions;
		[SerializeField] UnityEvent _DestroyActions;
		[SerializeField] SphereCollider _Trigger;

        #region Get/Set

        public HP hp { get; private set; }

        #endregion

		#region MonoBehaviour's

		protected override void Init()
		{
            this.hp = this.gameItem as HP;
            var nmAgent = GetComponent<NavMeshAgent>();
	        if (nmAgent)
                nmAgent.radius = this.hp.radius;
		}

		protected override void OnGameEvent(IEvent e)
		{
			base.OnGameEvent(e);

			switch (e.eventType)
			{
				case QHEventType.S2S_Damaged:
					_DamageActions.Invoke();
					break;

				case QHEventType.S2S_Dead:
					_DestroyActions.Invoke();
                    QHEvents.SendS2S_DeathShown(this.loid, e.As<DamageType>());
					break;
			}
		}

		#endregion
	}
}
