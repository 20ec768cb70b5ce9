/*
 * Grabbable fireball spell. A hand or spell slot with the matching tag takes it into its socket,
 * and each interaction spawns an active copy of the fireBall prefab at this position, named
 * FireBall as BadGuyCol checks. Releasing it returns it to the belt socket.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class FireBallObject : Moveable
{
    public GameObject fireBall;
    public HandSocket beltSocket;

    public override void StartInteraction(Hand hand)
    {
        if(hand.transform.CompareTag("SpellSlot") || hand.transform.CompareTag("Hand"))
        {
            AttachNewSocket(hand.GetSocket());
        }    
    }

    public override void Interaction(Hand hand)
    {
        GameObject spawnedFireBall = Instantiate(fireBall, transform.position, transform.rotation);
        spawnedFireBall.name = "FireBall";
        spawnedFireBall.SetActive(true);

    }
    public override void EndInteraction(Hand hand)
    {
        ReleaseOldSocket();
        AttachNewSocket(beltSocket);
    }

  
}
