/*
 * A plain data holder that doors, torches, levers and chests fill in their Awake; GetNetworkID
 * reads NetworkID from it.
 */
using UnityEngine;
using ProceduralDungeonToolkit.Multiplayer;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class InteractiveObject : MonoBehaviour {
        [HideInInspector]
        public Transform obj = null;
        [HideInInspector]
        public TriggerManager triggerA = null;
        [HideInInspector]
        public TriggerManager triggerB = null;
        [HideInInspector]
        public byte NetworkType;
        [HideInInspector]
        public int NetworkID = 0;
    }
}
