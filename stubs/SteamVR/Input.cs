// Stands in for SteamVR's input (Valve.VR): the input sources, the boolean and vector2 actions and
// the tracked pose component. A plain replacement written for this project, not Valve's code. The
// host plays the device through SteamVRStandIn.
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources
    {
        Any,
        LeftHand,
        RightHand
    }

    public class SteamVR_Action_Boolean
    {
        // Per source: held now, and the frame time its press was first read (NaN until then).
        private readonly bool[] held = new bool[3];
        private readonly float[] pressedAt = new float[3];

        public bool GetState(SteamVR_Input_Sources inputSource)
        {
            if (inputSource == SteamVR_Input_Sources.Any)
            {
                return held[1] || held[2];
            }

            return held[(int)inputSource];
        }

        // True on the one frame a press is first seen: the first read after the host presses latches
        // that frame's time.
        public bool GetStateDown(SteamVR_Input_Sources inputSource)
        {
            if (inputSource == SteamVR_Input_Sources.Any)
            {
                return GetStateDown(SteamVR_Input_Sources.LeftHand) | GetStateDown(SteamVR_Input_Sources.RightHand);
            }

            int i = (int)inputSource;
            if (!held[i])
            {
                return false;
            }

            if (float.IsNaN(pressedAt[i]))
            {
                pressedAt[i] = Time.time;
            }

            return pressedAt[i] == Time.time;
        }

        internal void SetState(SteamVR_Input_Sources inputSource, bool state)
        {
            int i = (int)inputSource;
            if (state && !held[i])
            {
                pressedAt[i] = float.NaN;
            }

            held[i] = state;
        }
    }

    public class SteamVR_Action_Vector2
    {
        internal Vector2 value;

        public Vector2 axis => value;
    }

    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;

        // The tracked controller's velocity, as the host reports it for this source.
        public Vector3 GetVelocity()
        {
            return SteamVRStandIn.velocities[(int)inputSource];
        }
    }
}
