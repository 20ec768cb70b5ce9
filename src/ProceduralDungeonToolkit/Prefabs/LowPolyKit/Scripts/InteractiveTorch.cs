/*
 * Lets the player switch a torch's particles and light on and off. While the trigger is occupied,
 * Update claims the player's currentTorch and prompt slot. The action manager calls ToggleTorch on
 * key press, and the network state is a single lit flag.
 */
using UnityEngine;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class InteractiveTorch : MonoBehaviour, INetworkObject
    {
        public bool toggled = true;
        public GameObject playerObj;
        public TriggerManager trigger;

        private InteractiveObject iobject;

        private bool lastTriggered;

        private ParticleSystem particles;
        /// <summary>
        /// A handle to the particle system's emission module; setting enabled on it turns emission
        /// on or off for the system itself.
        /// </summary>
        private ParticleSystem.EmissionModule em;
        private Light lightSource;

        void Update()
        {
            // Acts only on the frame the trigger changes, so entering and leaving the range each
            // write currentTorch and the prompt just once.
            if(iobject.triggerA.IsTriggered && !lastTriggered){
                playerObj.GetComponent<PlayerActionManager>().currentTorch = this;
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Toggle Torch", iobject.NetworkType);
                lastTriggered = true;
            }

            if(!iobject.triggerA.IsTriggered && lastTriggered){
                playerObj.GetComponent<PlayerActionManager>().currentTorch = null;
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);
                lastTriggered = false;
            }
        }

        private void Awake()
        {
            particles = GetComponent<ParticleSystem>();
            // Child 0 must carry the Light that is switched together with the particles.
            lightSource = transform.GetChild(0).GetComponent<Light>();
            em = particles.emission;
            // Fills the shared InteractiveObject so that Update can read triggerA from it.
            iobject = GetComponent<InteractiveObject>();
            iobject.triggerA = trigger;
            iobject.obj = transform;
            iobject.NetworkType = ObjectTypeFlags.Torch;
        }

        public void ToggleTorch()
        {

            toggled = !toggled;

            if (!toggled)
            {
                em.enabled = false;
                lightSource.enabled = false;
            }
            else
            {
                em.enabled = true;
                lightSource.enabled = true;
            }
        }

        public InteractiveObjectState GetNetworkState()
        {
            return new InteractiveObjectState
            {
                type = InteractiveObjectState.STATE_TORCH,
                TORCH_LIT = toggled
            };
        }

        public void ApplyNetworkState(InteractiveObjectState state)
        {
            // Toggling only on a mismatch means a repeated identical state does nothing.
            if(state.TORCH_LIT != toggled)
            {
                ToggleTorch();
            }
        }

        public int GetNetworkID()
        {
            return iobject.NetworkID;
        }
    }
}
