/*
 * Base for behaviours bound to a Gameplay. Awake defers the binding through a gameplay action,
 * which picks up the GameItem from a sibling GameItemObject and calls SetGameplay. Once it is
 * bound, a subclass that implements IUpdatable is registered with the gameplay while enabled and
 * removed on disable or destroy.
 */
using UnityEngine;
using rpg.game;
using rpg.gameitem;

namespace rpg
{
	public abstract class GameplayObject : MonoBehaviour
	{
		public GameItem gameItem
		{
			get { return m_gameItem; }
		}
		protected Gameplay gameplay
		{
			get { return m_gameplay; }
		}

		private Gameplay					m_gameplay;
		private GameItem					m_gameItem;
		private IUpdatable					m_updatable;
		private bool						m_updatableAdded;

		protected GameplayObject() {}

		protected abstract void OnSetGameplay();


		private void Awake()
		{
			m_updatable = this as IUpdatable;
			if (!m_gameplay)
			{
				var go = gameObject;
				// The captured game object is checked first, so a destroyed object is neither read
				// nor bound.
				Gameplay.PerformGameAction((g) => {
					if (!go) return;
					var obj = GetComponent<rpg.gameobject.GameItemObject>();
					if (obj) m_gameItem = obj.gameItem;
					if (go) SetGameplay(g);
				});
			}
		}

		protected virtual void OnEnable()
		{
			AddUpdatable();
		}

		protected virtual void OnDisable()
		{
			RemoveUpdatable();
		}

		protected virtual void OnDestroy()
		{
			RemoveUpdatable();
		}

		public void SetGameplay(Gameplay gameplay)
		{
			// The first gameplay wins; later calls are ignored, so OnSetGameplay runs at most
			// once.
			if (m_gameplay) return;
			m_gameplay = gameplay;

			AddUpdatable();

			OnSetGameplay();
		}

		protected void AddUpdatable()
		{
			if (!m_gameplay || m_updatableAdded || m_updatable == null) return;

			m_gameplay.AddUpdatable(m_updatable);
			m_updatableAdded = true;
		}

		protected void RemoveUpdatable()
		{
			if (!m_gameplay || !m_updatableAdded) return;

			m_gameplay.RemoveUpdatable(m_updatable);
			m_updatableAdded = false;
		}
	}
}
