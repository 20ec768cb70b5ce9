// The SteamVR stand-in's own host-facing API (no counterpart in SteamVR): the host plays the headset
// and controllers here. Scenes take their named actions from it; the host sets action states, stick
// axes, controller velocities and the head's tracked pose as the device would.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public static class SteamVRStandIn
    {
        private static readonly Dictionary<string, SteamVR_Action_Boolean> booleans = new Dictionary<string, SteamVR_Action_Boolean>();
        private static readonly Dictionary<string, SteamVR_Action_Vector2> vectors = new Dictionary<string, SteamVR_Action_Vector2>();
        internal static readonly Vector3[] velocities = new Vector3[3];

        // The boolean action of this name, made on first use; scenes hand it to their components.
        public static SteamVR_Action_Boolean BooleanAction(string name)
        {
            SteamVR_Action_Boolean action;
            if (!booleans.TryGetValue(name, out action))
            {
                action = new SteamVR_Action_Boolean();
                booleans[name] = action;
            }

            return action;
        }

        public static SteamVR_Action_Vector2 Vector2Action(string name)
        {
            SteamVR_Action_Vector2 action;
            if (!vectors.TryGetValue(name, out action))
            {
                action = new SteamVR_Action_Vector2();
                vectors[name] = action;
            }

            return action;
        }

        // Presses (held true) or releases an action on one hand.
        public static void SetState(string action, SteamVR_Input_Sources source, bool held)
        {
            BooleanAction(action).SetState(source, held);
        }

        public static void SetAxis(string action, float x, float y)
        {
            Vector2Action(action).value = new Vector2(x, y);
        }

        public static void SetVelocity(SteamVR_Input_Sources source, Vector3 velocity)
        {
            velocities[(int)source] = velocity;
        }

        // The head's tracked pose within the play area (local to the rig's origin).
        public static void SetHeadPose(Vector3 localPosition, Vector3 localEulerAngles)
        {
            Transform head = SteamVR_Render.Top().head;
            head.localPosition = localPosition;
            head.localEulerAngles = localEulerAngles;
        }

        // Releases every action, centres the sticks and stills the controllers.
        public static void Reset()
        {
            booleans.Clear();
            vectors.Clear();
            for (int i = 0; i < velocities.Length; i++)
            {
                velocities[i] = Vector3.zero;
            }
        }
    }
}
