/*
 * On start, places this Moveable item in the given socket. Its collider becomes a trigger, the
 * joint's slot remembers its current scale, and it is shrunk to slotScale, attached through the
 * joint and moved to the socket.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class StartingItem : MonoBehaviour
{
    public FixedJoint m_joint = null;
    public HandSocket socket = null;

    Moveable item = null;
    HandSocket slotSocket = null;
    Slot jointSlot;

    public void Start()
    {
        slotSocket = socket.GetComponent<HandSocket>();
        item = GetComponent<Moveable>();
        item.GetComponent<Collider>().isTrigger = true;
        jointSlot = m_joint.transform.gameObject.GetComponent<Slot>();
        jointSlot.oldScale = transform.localScale;
        transform.localScale = item.slotScale;
        item.AttachNewSocket(slotSocket, m_joint, item.beltObject);
        transform.position = slotSocket.transform.position;
    }
}
