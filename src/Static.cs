using UnityEngine;

public class Static : Interactable
{
    public GameObject spawnPrefab;

    public override void StartInteraction(Hand hand)
    {
        CreateObject(hand.GetSocket());
    }

    /// <summary>
    /// Spawns only into an empty hand, so repeated presses never stack objects. The prefab must
    /// carry a Moveable.
    /// </summary>
    private void CreateObject(HandSocket socket)
    {
        //if the hand has no object, create a new one
        if (!socket.GetStoredObject())
        {
            GameObject newObject = Instantiate(spawnPrefab, socket.transform.position, Quaternion.identity);

            //set object's hand to hand
            newObject.GetComponent<Moveable>().AttachNewSocket(socket);
        }
    }
}
