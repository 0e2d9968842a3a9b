/// <summary>Defines the OnPhotonSerializeView method to make it easy to implement for networked components.</summary>
/// \ingroup publicApi
public interface IPunObservable
{
    /// <summary>Called by PUN several times per second, so that your script can write and read synchronization data for the PhotonView.</summary>
    /// <remarks>
    /// This method will be called in scripts that are assigned as Observed component of a PhotonView.<br/>
    /// PhotonNetwork.SerializationRate affects how often this method is called.<br/>
    /// PhotonNetwork.SendRate affects how often packages are sent by this client.<br/>
    /// 
    /// Implementing this method, you can customize which data a PhotonView regularly synchronizes.
    /// Your code defines what is being sent (content) and how your data is used by receiving clients.
    /// 
    /// Unlike other callbacks, <i>OnPhotonSerializeView</i> only gets called when it is assigned
    /// to a PhotonView as PhotonView.observed script.
    /// 
    /// To make use of this method, the PhotonStream is essential. It will be in "writing" mode" on the
    /// client that controls a PhotonView ( stream.isWriting == true) and in "reading mode" on the remote
    /// clients that just receive that the controlling client sends.
    /// 
    /// If you skip writing any value into the stream, PUN will skip the update. Used carefully, this can
    /// conserve bandwidth and messages (which have a limit per room/second).
    /// 
    /// Note that OnPhotonSerializeView is not called on remote clients when the sender does not send
    /// any update. This can't be used as replacement for RPCs!
    /// </remarks>
    /// <example>
    /// public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    /// {
    ///     Vector3 pos = transform.localPosition;
    ///     Quaternion rot = transform.localRotation;
    ///     if (stream.isWriting)
    ///     {
    ///         // We own this player: send the others our data
    ///         stream.SendNext(pos);
    ///         stream.SendNext(rot);
    ///     }
    ///     else
    ///     {
    ///         // Network player, receive data
    ///         this.correctPlayerPos = (Vector3)stream.ReceiveNext();
    ///         this.correctPlayerRot = (Quaternion)stream.ReceiveNext();
    ///     }
    /// }
    /// </example>
    /// <param name="stream">Write or read data to send or receive.</param>
    /// <param name="info">Some basic info about the message. Keep in mind that this data might be late and "from the past".</param>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
