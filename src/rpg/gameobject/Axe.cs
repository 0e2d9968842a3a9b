/*
 * Flies a thrown object in a straight line from a start point toward a scene target's position,
 * held at the start height, at a fixed speed, and then destroys it. Throw sets up the path and
 * arms Update; until Throw runs, Update does nothing.
 */
namespace rpg.gameobject
{
	using UnityEngine;
	using pellavel;
	using pellavel.unity;
	using rpg.gameitem;

	public class Axe : MonoBehaviour
	{
		public float _ThrowSector = 30;
		public float _ThrowDistance = 20;
		public float _Speed = 5f;
		public int _Damage = 50;

		Vector3 m_fromPoint, m_toPoint;
		float m_flyTime = 1f;
		float m_time;
		Transform m_transform;
		bool m_thrown, m_destroy;

		public void Throw(Vector3 fromPoint, SceneTarget target)
		{
			if (target == null)
			{
				Object.Destroy(gameObject);
				return;
			}

			m_fromPoint = fromPoint;
			m_toPoint = target.GetPosition();
			m_toPoint.y = m_fromPoint.y;

			m_transform = this.transform;

			var dir = m_toPoint - m_fromPoint;
			dir.Normalize();
			m_transform.rotation = Quaternion.FromToRotation(Vector3.forward, dir);

			// estimate fly time
			var distance = (m_toPoint - m_fromPoint).magnitude;
			// Fly time is in seconds; for example, 10 units at speed 5 gives 2 seconds. Update
			// divides elapsed time by it to get the lerp factor.
			m_flyTime = distance / _Speed;
			m_thrown = true;
		}

		private void OnDestroy()
		{
		}

		private void Update()
		{
			if (m_destroy)
			{
				Object.Destroy(gameObject);
				return;
			}

			if (!m_thrown)
				return;

			m_time += Time.deltaTime;
			if (m_time >= m_flyTime)
			{
				m_time = m_flyTime;
				m_destroy = true;
			}

			// update position 
				
			m_transform.position = Vector3.Lerp(m_fromPoint, m_toPoint, m_time / m_flyTime);
		}
	}
}
