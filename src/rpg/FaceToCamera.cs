/*
 * On Awake, sets the yaw of the object's rotation to zero, keeping its pitch and roll.
 */
using UnityEngine;


namespace rpg
{
	public class FaceToCamera : MonoBehaviour
	{
		public FaceToCamera() {}

		private void Awake()
		{
			var r = transform.rotation;
			var eulers = r.eulerAngles;
			eulers.y = 0;
			r.eulerAngles = eulers;
			transform.rotation = r;
		}

	}
}
