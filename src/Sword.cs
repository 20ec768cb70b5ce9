/*
 * When the parent is on layer 9, publishes the velocity of the parent's hand as a static value
 * that BadGuyCol reads; any exception, such as having no parent, is swallowed.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class Sword : MonoBehaviour
{
    static public Vector3 swordVel;
    Rigidbody rb;
    Moveable sw_moveable;

    public void Start()
    {
        sw_moveable = GetComponent<Moveable>();
    }

    public void Update()
    {
        try{
            if (transform.parent.gameObject.layer == 9){
                swordVel = transform.parent.gameObject.GetComponent<Hand>().GetPose().GetVelocity();
            }
        }catch{}
    }
}
