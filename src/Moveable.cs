using UnityEngine;

/// <summary>
/// An interactable that is carried in a socket: picked up into the hand's socket, released from it,
/// and kept in a belt slot through AttachNewSocket with the slot's joint. Unavailable while a hand
/// holds it.
/// </summary>
public class Moveable : Interactable
{
    /// Local position and rotation in a hand's socket
    public Vector3 moveObject;
    public Vector3 m_Rotation;
    /// Scale and local position in a belt slot
    public Vector3 slotScale = Vector3.one;
    public Vector3 beltObject;

    private HandSocket activeSocket = null;

    public override void StartInteraction(Hand hand)
    {
        AttachNewSocket(hand.GetSocket());
        isAvailable = false;
    }

    public override void EndInteraction(Hand hand)
    {
        ReleaseOldSocket();
        isAvailable = true;
    }

    /// <summary>
    /// Leaves the current socket and is held by the new one at the moveObject offset. A socket that
    /// already holds something is left as it is.
    /// </summary>
    public void AttachNewSocket(HandSocket newSocket)
    {
        if (newSocket.GetStoredObject())
            return;

        ReleaseOldSocket();
        activeSocket = newSocket;
        activeSocket.Attach(this);
    }

    /// <summary>
    /// Same, at the slot's own offset, tied to the slot's joint.
    /// </summary>
    public void AttachNewSocket(HandSocket newSocket, FixedJoint joint, Vector3 slotMove)
    {
        if (newSocket.GetStoredObject())
            return;

        ReleaseOldSocket();
        activeSocket = newSocket;
        activeSocket.Attach(this, joint, slotMove);
    }

    /// <summary>
    /// Leaving a belt slot gives back the scale the slot saved.
    /// </summary>
    public void ReleaseOldSocket()
    {
        if (!activeSocket)
            return;

        activeSocket.Detach();
        Slot slot = activeSocket.GetComponent<Slot>();
        if (slot)
        {
            transform.localScale = slot.oldScale;
        }
        activeSocket = null;
    }
}
