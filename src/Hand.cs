using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

/// <summary>
/// Hand trigger for the game. It tracks the touched interactables; TryInteraction (the grab pressed)
/// starts the nearest available one, or uses the one already in interaction, and StopInteraction
/// (the grab released) ends it.
/// </summary>
public class Hand : MonoBehaviour
{
    /// Interactables the hand is in contact with
    public List<Interactable> contactInteractables = new List<Interactable>();

    private HandSocket socket = null;
    private SteamVR_Behaviour_Pose pose = null;
    private Interactable currentInteractable = null;

    void Awake()
    {
        socket = GetComponent<HandSocket>();
        pose = GetComponent<SteamVR_Behaviour_Pose>();
    }

    private void OnTriggerEnter(Collider other)
    {
        Interactable inter = other.gameObject.GetComponent<Interactable>();
        if (inter)
        {
            contactInteractables.Add(inter);
        }
    }

    void OnTriggerExit(Collider other)
    {
        Interactable inter = other.gameObject.GetComponent<Interactable>();
        contactInteractables.Remove(inter);
    }

    public void TryInteraction()
    {
        //use the object already in interaction
        if (currentInteractable)
        {
            currentInteractable.Interaction(this);
            return;
        }

        currentInteractable = Utility.GetNearestInteractable(transform.position, contactInteractables);
        if (currentInteractable)
        {
            currentInteractable.StartInteraction(this);
        }
    }

    public void StopInteraction()
    {
        if (!currentInteractable)
            return;

        currentInteractable.EndInteraction(this);
        currentInteractable = null;
    }

    public HandSocket GetSocket(){return socket;}

    public SteamVR_Behaviour_Pose GetPose(){return pose;}
}
