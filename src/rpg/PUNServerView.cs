/*
 * Syncs this object's transform over Photon. The owner writes position and then rotation, and
 * every receiver reads them back in that same order.
 */
using System;

namespace rpg
{
	public class PUNServerView : UnityEngine.MonoBehaviour, IPunObservable
	{
		void Awake()
		{
			UnityEngine.Object.DontDestroyOnLoad(this);
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.isWriting)
			{
				stream.SendNext(transform.position);
				stream.SendNext(transform.rotation);
			}
			else
			{
				// Reads must match the write order above: the casts unbox the values, so reading
				// the Quaternion first would throw an InvalidCastException.
				transform.position = (UnityEngine.Vector3)stream.ReceiveNext();
				transform.rotation = (UnityEngine.Quaternion)stream.ReceiveNext();
			}
		}
	}
}
