/*
 * Lets the player pull a lever that opens or closes a cell. On its first frame, Update finds the
 * lever handle and the sibling CellOpener. After that, it claims the player's currentLever and
 * prompt slot while the trigger is occupied. Toggle, called on key press or by ApplyNetworkState,
 * flips the handle, toggles the cell and plays a clip.
 */
using System;
using System.Linq;
using UnityEngine;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class ToggleLever : MonoBehaviour, INetworkObject
    {
        public GameObject playerObj;

        private GameObject leverobj;
        private GameObject cellobj;
        private InteractiveObject iobject;
        private IObjectAudioControl audioControl;

        public TriggerManager trigger;

        private bool lastTriggered;
        private bool toggled = false;
        /// <summary>
        /// Set after the first Update has looked up leverobj and cellobj. Toggle depends on both,
        /// so it must not run before that frame.
        /// </summary>
        private bool init = false;

        private void Awake()
        {
            iobject = GetComponent<InteractiveObject>();
            iobject.NetworkType = ObjectTypeFlags.Switch;
            iobject.triggerA = trigger;
            iobject.obj = transform;
            // The audio control is optional; every PlayNextClip call first checks it for null.
            audioControl = GetComponent<IObjectAudioControl>();
            if(audioControl != null){
                audioControl.Init();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Copies under a PrefabCollection root are templates and do nothing.
            if(transform.root.name.Contains("PrefabCollection")) return;
            if (!init)
            {
                leverobj = transform.GetChild(0).GetChild(1).gameObject;
                // Scans every sibling and keeps the last one that has a CellOpener; if there is
                // none, cellobj stays null.
                for (int i = 0; i < transform.parent.childCount; i++)
                {
                    if (transform.parent.GetChild(i).GetComponent<CellOpener>() != null)
                    {
                        cellobj = transform.parent.GetChild(i).gameObject;
                    }
                }
                init = true;
            }

            // Acts only on the frame the trigger changes, so the prompt and currentLever are
            // written once per enter and once per leave.
            if (iobject.triggerA.IsTriggered && !lastTriggered)
            {
                lastTriggered = true;
                playerObj.GetComponent<PlayerActionManager>().currentLever = this;
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Toggle Lever", iobject.NetworkType);
            }
            if (!iobject.triggerA.IsTriggered && lastTriggered)
            {
                lastTriggered = false;
                playerObj.GetComponent<PlayerActionManager>().currentLever = null;
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);
            }
        }

        public void Toggle()
        {
            toggled = !toggled;
            if (toggled)
            {
                // Only the z angle changes: 125 when toggled and 55 when not, with x and y kept.
                leverobj.transform.localRotation = Quaternion.Euler(leverobj.transform.localRotation.eulerAngles.x, leverobj.transform.localRotation.eulerAngles.y, 125);
            }
            else
            {
                leverobj.transform.localRotation = Quaternion.Euler(leverobj.transform.localRotation.eulerAngles.x, leverobj.transform.localRotation.eulerAngles.y, 55);
            }
            cellobj.GetComponent<CellOpener>().ToggleCell();
            if(audioControl != null){
                audioControl.PlayNextClip(0);
            }
        }

        public InteractiveObjectState GetNetworkState()
        {
            return new InteractiveObjectState
            {
                type = InteractiveObjectState.STATE_LEVER,
                LEVER_TOGGLED = toggled
            };
        }

        public void ApplyNetworkState(InteractiveObjectState state)
        {
            // The mismatch check keeps a repeated state from flipping the lever back.
            if(state.LEVER_TOGGLED != toggled)
            {
                Toggle();
            }
        }

        public int GetNetworkID()
        {
            return iobject.NetworkID;
        }
    }
}
