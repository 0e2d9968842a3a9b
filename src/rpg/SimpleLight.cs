/*
 * Keeps this light registered with the gameplay's light manager while the component is enabled,
 * and unregisters it on disable or destroy. The added flag stops double registration. The state
 * field makes sure registration happens only while enabled. OnSetGameplay retries the add, which
 * covers gameplay becoming available after OnEnable ran.
 */
using UnityEngine;

namespace rpg
{
	public class SimpleLight : GameplayObject
	{
		public Color _Color = Color.white;
		public float _Intensity = 1f;

		// ----------------------------------------------------------------
		private void Start()
		{
		}
		
		// ----------------------------------------------------------------
		protected override void OnSetGameplay()
		{
			AddLight();
		}

		// ----------------------------------------------------------------
		protected override void OnEnable()
		{
			// The state must be set before AddLight, because AddLight refuses any state other than
			// Enabled.
			m_state = State.Enabled;

			AddLight();
			base.OnEnable();
		}

		// ----------------------------------------------------------------
		protected override void OnDisable()
		{
			m_state = State.Disabled;
			
			RemoveLight();
			base.OnDisable();
		}

		// ----------------------------------------------------------------
		protected override void OnDestroy()
		{
			m_state = State.Destroyed;
			
			RemoveLight();
			
			base.OnDestroy();
		}

		// ----------------------------------------------------------------
		private void AddLight()
		{
			// A null gameplay makes this a no-op. The light then waits for OnSetGameplay or the
			// next enable.
			if(m_added || !gameplay || m_state != State.Enabled)
			{
				return;
			}
			
			gameplay.lightManager.AddLight(this);
			m_added = true;
		}

		// ----------------------------------------------------------------
		private void RemoveLight()
		{
			// Registration is only undone if it actually happened.
			if(!m_added || !gameplay)
			{
				return;
			}
			gameplay.lightManager.RemoveLight(this);
			m_added = false;
		}

		// ----------------------------------------------------------------
		private enum State
		{
			Initial,
			Enabled,
			Disabled,
			Destroyed,
		}

		private bool m_added = false;
		private State m_state = State.Initial;
	}
}
