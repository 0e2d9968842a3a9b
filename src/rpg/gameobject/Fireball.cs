/*
 * Moves a projectile in a fixed direction every frame and explodes it on its first qualifying
 * trigger contact. Init supplies the attacker, damage and direction; before Init runs, the
 * projectile still moves and explodes but sends no hit. Explode spawns the explosion effect once
 * and destroys the projectile.
 */
namespace rpg.gameobject
{
	using UnityEngine;
	using pellavel;
	using pellavel.unity;
	using rpg.game;
	using rpg.gameitem;

	public class Fireball : MonoBehaviour
	{
		[SerializeField] private float _Speed;
		[SerializeField] private AutoEffect _Explosion;

		private string m_attackerLOID;
        private float m_damage;
        private DamageType m_damageType;
        private float m_pushBack;
		private Vector3 m_dir;
		private bool m_exploded;
        private bool m_initialized;

		public void Init(string loid, float damage, DamageType damageType, Vector3 dir)
		{
			m_attackerLOID = loid;
            m_damage = damage;
			m_damageType = damageType;
			m_dir = dir;
            m_initialized = true;
		}

		#region MonoBehaviour's
		
		private void Update()
		{
			float dt = GameTime.gameDeltaTime;
			this.transform.position	+= m_dir * (_Speed * dt);
		}
		
		private void OnTriggerEnter(Collider c)
		{
			if (m_exploded) return;
			
            GameItemObject gio = c.GetComponentInParent<GameItemObject>();
            if (gio)
            {
                // Drops, dead targets and the attacker itself are passed through. Any other
                // contact explodes the projectile, including colliders without a game item object.
                if (gio is DropObject) return;
                SceneTarget target = gio.sceneTarget;
                if (target != null)
                {
                    if (!target.alive || target.loid == m_attackerLOID) return;
                    
                    if (m_initialized) QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams
                        {
                            target = target.loid,
                            damage = m_damage,
                            damageType = m_damageType
                        });
                }
			}
			
			Explode();
		}

		#endregion

		private void Explode()
		{
			// The flag keeps a second call from spawning another effect.
			if (m_exploded) return;
			m_exploded = true;

			AutoEffect.Create(_Explosion, this.transform);
		    this.Destroy();
		}
	}
}
