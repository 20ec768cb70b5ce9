using UnityEngine;

public class HandSocket : MonoBehaviour
{
    private Moveable storedObject;
    private FixedJoint joint;
    
    void Awake()
    {
        joint = GetComponent<FixedJoint>();
    }

    /// <summary>
    /// Does nothing while an object is already held. The object is parented, placed at its own
    /// moveObject offset and rotation, then tied to the joint.
    /// </summary>
    public void Attach(Moveable newObject)
    {
        //if the hand has an object already, do nothing
        if (storedObject)
            return;

        //attach new object to hand
        storedObject = newObject;
        storedObject.transform.SetParent(transform);
        storedObject.transform.localPosition = newObject.moveObject;
        storedObject.transform.localRotation = Quaternion.Euler(newObject.m_Rotation);

        //connect joint to other body
        Rigidbody otherBody = storedObject.gameObject.GetComponent<Rigidbody>();
        // Non-kinematic so the joint drives it, gravity off so it does not sag while held.
        otherBody.isKinematic = false;
        otherBody.useGravity = false;

        try
        {
            joint.connectedBody = otherBody;
        }
        catch
        {
            print("Could not connect to target body");
        }
    }
    
    /// <summary>
    /// Same as the single-argument version, but the local position comes from slotMove instead of
    /// the object's own offset.
    /// </summary>
    public void Attach(Moveable newObject, Vector3 slotMove)
    {
        //if the hand has an object already, do nothing
        if (storedObject)
            return;

        //attach new object to hand
        storedObject = newObject;
        storedObject.transform.SetParent(transform);
        storedObject.transform.localPosition = slotMove;
        storedObject.transform.localRotation = Quaternion.Euler(newObject.m_Rotation);
        
        //connect joint to other body
        Rigidbody otherBody = storedObject.gameObject.GetComponent<Rigidbody>();
        otherBody.isKinematic = false;
        otherBody.useGravity = false;
        try
        {
            joint.connectedBody = otherBody;
        }
        catch
        {
            print("Could not connect to target body");
        }
    }

    /// <summary>
    /// Same as above, but tied through the given joint, which becomes the one Detach unlinks; a
    /// joint error here is not caught.
    /// </summary>
    public void Attach(Moveable newObject, FixedJoint m_joint, Vector3 slotMove)
    {
        //if the hand has an object already, do nothing
        if (storedObject)
            return;

        //attach new object to hand
        storedObject = newObject;
        storedObject.transform.SetParent(transform);
        storedObject.transform.localPosition = slotMove;
        storedObject.transform.localRotation = Quaternion.Euler(newObject.m_Rotation);

        //connect joint to other body
        Rigidbody otherBody = storedObject.gameObject.GetComponent<Rigidbody>();
        otherBody.isKinematic = false;
        otherBody.useGravity = false;
        joint = m_joint;
        joint.connectedBody = otherBody;
    }

    /// <summary>
    /// Does nothing when empty. The body is left non-kinematic, so with gravity back on it falls
    /// once released.
    /// </summary>
    public void Detach()
    {
        //if the hand has no objects, do nothing
        if (!storedObject)
            return;
        
        //enable gravity
        storedObject.GetComponent<Rigidbody>().useGravity = true;
        
        //detatch the connected body from the hand
        storedObject.transform.SetParent(null);
        
        //unlink the connected body from the fixedjoint
        joint.connectedBody = null;
        
        //unlink the connected body from this script
        storedObject = null;
    }
    
    /// <summary>
    /// Null when nothing is held.
    /// </summary>
    public Moveable GetStoredObject(){return storedObject;}
}
