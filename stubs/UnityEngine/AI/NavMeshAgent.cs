// Stand-in for the engine's NavMeshAgent and NavMeshObstacle: the agent walks straight to its destination at its speed each frame, turning to face its way.
namespace UnityEngine.AI
{
	public sealed class NavMeshAgent : Behaviour
	{
		Vector3 m_destination;

		public float speed { get; set; } = 3.5f;
		public float radius { get; set; } = 0.5f;
		public int avoidancePriority { get; set; } = 50;
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public bool isStopped { get; set; }
		public bool hasPath { get; private set; }

		public float remainingDistance { get { return hasPath ? Vector3.Distance(transform.position, m_destination) : 0f; } }

		public bool SetDestination(Vector3 target)
		{
			var path = new NavMeshPath();
			return CalculatePath(target, path) && SetPath(path);
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			return NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
		}

		public bool SetPath(NavMeshPath path)
		{
			if (path.status != NavMeshPathStatus.PathComplete) return false;
			m_destination = path.m_corners[path.m_corners.Length - 1];
			hasPath = true;
			return true;
		}

		public void ResetPath() { hasPath = false; }

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			ResetPath();
			return true;
		}

		public void Move(Vector3 offset) { transform.position += offset; }

		void Update()
		{
			if (!hasPath || isStopped) return;
			Vector3 way = m_destination - transform.position, flat = new Vector3(way.x, 0f, way.z);
			float step = speed * Time.deltaTime;
			if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
			if (way.magnitude <= step) { transform.position = m_destination; hasPath = false; }
			else transform.position += way.normalized * step;
		}
	}

	public sealed class NavMeshObstacle : Behaviour { }
}
