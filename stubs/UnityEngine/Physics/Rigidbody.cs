// Stand-in for the engine's Rigidbody: velocity, forces and constraints as state, velocity moved into the transform each fixed step (no gravity, unit mass).
namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;

		public void AddForce(Vector3 force, ForceMode mode)
		{
			// Velocity changes at once here; in Unity an added force shows in velocity only after
			// the next physics step.
			velocity += Scaled(force, mode);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
			angularVelocity += transform.rotation * Scaled(torque, mode);
		}

		static Vector3 Scaled(Vector3 v, ForceMode mode)
		{
			return mode == ForceMode.Acceleration ? v * Time.fixedDeltaTime : v;
		}

		internal void Step(float dt)
		{
			if (isKinematic) return;
			Vector3 move = velocity * dt;
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) move.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) move.z = 0f;
			transform.position += move;
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * transform.rotation;
		}
	}
}
