// Stands in for SteamVR's rendering rig (Valve.VR): SteamVR_Render.Top() and the camera it returns,
// with the rig's head and origin. A plain replacement written for this project, not Valve's code.
// The scene puts a SteamVR_Camera on the head object, a child of the play area's origin.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Camera : MonoBehaviour
    {
        public Transform head => transform;
        public Transform origin => transform.parent;
    }

    public static class SteamVR_Render
    {
        // The first active camera in the scene; null when there is none.
        public static SteamVR_Camera Top()
        {
            Object[] cameras = Object.FindObjectsOfType(typeof(SteamVR_Camera));
            return cameras.Length > 0 ? (SteamVR_Camera)cameras[0] : null;
        }
    }
}
