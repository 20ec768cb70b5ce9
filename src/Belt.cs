/*
 * Keeps a belt under the VR head each frame by copying the head's local position, setting the
 * belt's height to a fraction of the head's height, and taking only the head's yaw.
 */
using Valve.VR;
using UnityEngine;

public class Belt : MonoBehaviour
{
    private Transform head;

    [Range(0.5f, 0.75f)]
    public float height = 0.5f;

    private void Start()
    {
        head = SteamVR_Render.Top().head;
    }

    private void Update()
    {
        PositionUnderHead();
        RotateWithHead();
    }

    private void PositionUnderHead()
    {
        var localPosition = head.localPosition;
        // With height 0.5 and the head at 1.6 m, the belt sits at 0.8 m.
        localPosition.y = Mathf.Lerp(0f, localPosition.y, height);
        transform.localPosition = localPosition;
    }

    private void RotateWithHead()
    {
        var localEulerAngles = head.localEulerAngles;
        localEulerAngles.x = 0f;
        localEulerAngles.z = 0f;

        transform.localEulerAngles = localEulerAngles;
    }
}
