using UnityEngine;

/// <summary>
/// Belt slot, on the slot's joint object. Holds the scale its item had before it shrank into the
/// slot; the item gets it back when it leaves (Moveable.ReleaseOldSocket).
/// </summary>
public class Slot : MonoBehaviour
{
    public Vector3 oldScale;
}
