using UnityEngine;

/// <summary>
/// Base for objects a hand can use. Subclasses override the three hooks; the defaults only print.
/// </summary>
public class Interactable : MonoBehaviour
{
    /// <summary>
    /// Starts true; only subclasses can change it.
    /// </summary>
    protected bool isAvailable = true;

    //Once you start interacting with the object, this function is called
    public virtual void StartInteraction(Hand hand)
    {
        print("start");
    }

    //Do something while interacting with an object
    public virtual void Interaction(Hand hand)
    {
        print("interaction");
    }

    //Once you have stopped interacting with the object, this function is called
    public virtual void EndInteraction(Hand hand)
    {
        print("end");
    }

    public bool GetAvailability()
    {
        return isAvailable;
    }
}
