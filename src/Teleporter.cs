using UnityEngine;
using Valve.VR;

/// <summary>
/// Teleport hand, enabled in teleport movement. A press of the teleport action moves the play area
/// so the head stands where the hand's forward ray meets a surface within range.
/// </summary>
public class Teleporter : MonoBehaviour
{
    public SteamVR_Action_Boolean m_TeleportAction = null;
    public float m_MaxDistance = 10f;

    private SteamVR_Behaviour_Pose m_Pose = null;

    private void Awake()
    {
        m_Pose = GetComponent<SteamVR_Behaviour_Pose>();
    }

    private void Update()
    {
        if (!m_TeleportAction.GetStateDown(m_Pose.inputSource))
            return;

        RaycastHit hit;
        if (!Physics.Raycast(new Ray(transform.position, transform.forward), out hit, m_MaxDistance))
            return;

        //keep the head's offset within the play area, on the floor plane
        Transform origin = SteamVR_Render.Top().origin;
        Vector3 headOffset = SteamVR_Render.Top().head.position - origin.position;
        headOffset.y = 0;
        origin.position = hit.point - headOffset;
    }
}
