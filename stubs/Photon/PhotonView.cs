// Stand-in for PUN's view components: PhotonView, PhotonTransformView, PhotonRigidbodyView, and the serialization stream.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A network id for a GameObject, its owner and the components it observes.</summary>
public class PhotonView : MonoBehaviour
{
	public ViewSynchronization synchronization;
	public OwnershipOption ownershipTransfer;
	public List<Component> ObservedComponents;
	[SerializeField] private int m_viewID;
	[SerializeField] private int m_ownerId;

	/// <summary>Setting the id makes its allocating player (id / MAX_VIEW_IDS) the owner.</summary>
	public int viewID
	{
		get { return m_viewID; }
		set { m_viewID = value; m_ownerId = value / PhotonNetwork.MAX_VIEW_IDS; }
	}

	/// <summary>The owner's actor id; a scene view (no allocating player) belongs to the master client.</summary>
	public int ownerId
	{
		get
		{
			var master = PhotonNetwork.masterClient;
			return m_ownerId != 0 || master == null ? m_ownerId : master.ID;
		}
	}

	/// <summary>A Takeover view is taken at once; a Request view is granted by its owner (the game's handler always grants).</summary>
	public void RequestOwnership()
	{
		if (ownershipTransfer != OwnershipOption.Fixed)
			m_ownerId = PhotonNetwork.player.ID;
	}

	public void TransferOwnership(int newOwnerId) { m_ownerId = newOwnerId; }

	public void TransferOwnership(PhotonPlayer newOwner) { TransferOwnership(newOwner.ID); }
}

[Serializable]
public class PhotonTransformViewPositionModel
{
	public enum InterpolateOptions { Disabled, EstimatedSpeed, Lerp }

	public bool SynchronizeEnabled;
	public InterpolateOptions InterpolateOption;
	public float InterpolateMoveTowardsSpeed;
	public float InterpolateLerpSpeed;
}

[Serializable]
public class PhotonTransformViewRotationModel
{
	public enum InterpolateOptions { Disabled, RotateTowards }

	public bool SynchronizeEnabled;
	public InterpolateOptions InterpolateOption;
	public float InterpolateRotateTowardsSpeed;
}

/// <summary>
/// Synchronizes the transform of its view. No remote positions arrive in process, so a client that does not own the
/// view keeps its position, moved each frame by localShift (the knockback the game sets on other clients).
/// </summary>
public class PhotonTransformView : MonoBehaviour
{
	public PhotonTransformViewPositionModel m_PositionModel = new PhotonTransformViewPositionModel();
	public PhotonTransformViewRotationModel m_RotationModel = new PhotonTransformViewRotationModel();
	private PhotonView m_view;

	public Vector3 localShift { get; set; }

	void Update()
	{
		if (!m_view)
			m_view = GetComponent<PhotonView>();
		if (m_view && m_PositionModel.SynchronizeEnabled && m_view.ownerId != PhotonNetwork.player.ID)
			transform.position += localShift;
	}
}

public class PhotonRigidbodyView : MonoBehaviour
{
}

/// <summary>The values an observed component writes (owner) or reads (others), in order.</summary>
public class PhotonStream
{
	private readonly List<object> m_values = new List<object>();
	private int m_read;

	public PhotonStream(bool write) { isWriting = write; }

	public bool isWriting { get; private set; }

	public void SendNext(object value) { m_values.Add(value); }

	public object ReceiveNext() { return m_values[m_read++]; }
}

public struct PhotonMessageInfo
{
}
