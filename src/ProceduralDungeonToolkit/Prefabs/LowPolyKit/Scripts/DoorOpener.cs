/*
 * Drives a hinged door. One trigger marks when the player is close enough to use it, and a second
 * marks which side they stand on. The player's action manager calls OpenDoor or CloseDoor, and
 * OpenDoor calls Unlock. Awake registers the door in its InteractiveObject and rolls whether it
 * starts locked. Network sync goes through GetNetworkState and ApplyNetworkState, which use the
 * Force variants to skip the range and key checks. Every state change resets lastTriggered, so
 * Update rewrites the prompt on its next frame.
 */
using UnityEngine;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts
{
    public class DoorOpener : MonoBehaviour, INetworkObject
    {
        /// <summary>
        /// Clip categories passed to the audio control's PlayNextClip.
        /// </summary>
        public const int ACAT_CLOSED = 0x000;
        public const int ACAT_LOCKED = 0x001;
        public const int ACAT_OPEN = 0x002;
        public const int ACAT_UNLOCK = 0x003;

        public GameObject PlayerObj;

        private static PlayerInventory inventory;

        public bool isIron;
        public bool isGold;
        public GameObject lockObj;
        private InteractiveObject iobject;
        private IObjectAudioControl audioControl;

        public TriggerManager opentrig;
        public TriggerManager locktrig;

        private static System.Random rand;
        /// <summary>
        /// Mirrors of opentrig and locktrig, copied in Update. ApplyNetworkState can also set
        /// lockSide, until the next frame copies the trigger again.
        /// </summary>
        private bool openRange;
        private bool lockSide;
        private bool isOpen;
        private bool isLocked;

        /// <summary>
        /// Records the side the door swung toward when it opened, not where the player stands now;
        /// GetNetworkState sends this value.
        /// </summary>
        private bool openLockside;

        private bool lastTriggered;

        public bool OpenRange{
            get{
                return openRange;
            }
        }

        public bool LockSide{
            get{
                return lockSide;
            }
        }

        public bool IsOpen{
            get{
                return isOpen;
            }
        }

        public bool IsLocked{
            get{
                return isLocked;
            }
        }

        private void Awake(){
            // Copies under the PrefabCollection root are templates and are left untouched.
            if(transform.root.gameObject.name == "PrefabCollection") return;
            iobject = GetComponent<InteractiveObject>();
            iobject.triggerA = opentrig;
            iobject.triggerB = locktrig;
            iobject.NetworkType = ObjectTypeFlags.Door;
            iobject.obj = transform;
            audioControl = GetComponent<IObjectAudioControl>();
            if(audioControl != null){
                audioControl.Init();
            }
            // Gold doors are always locked, and plain doors never are. An iron door is locked when
            // the roll falls under lockedDoors, so with 0.3 about three in ten iron doors start
            // locked.
            isLocked = isGold || (isIron && (float)(DungeonGenerator.rand.NextDouble()) < DungeonGenerator.lockedDoors);
            // An unlocked iron or gold door has no use for its lock model, so the model is
            // destroyed.
            if(!isLocked && (isIron || isGold)){
                try{
                    Destroy(lockObj);
                }catch{}
            }
        }

        private void Update(){
            if(transform.root.gameObject.name == "PrefabCollection") return;
            if (openRange != opentrig.IsTriggered)
            {
                openRange = opentrig.IsTriggered;
            }
            if (lockSide != locktrig.IsTriggered)
            {
                lockSide = locktrig.IsTriggered;
            }

            // Runs only on the frame the player leaves or enters the open trigger, or after the door
            // opens, closes or unlocks, so the prompt and currentDoor are not rewritten each frame.
            if (!openRange && lastTriggered)
            {
                PlayerObj.GetComponent<PlayerActionManager>().currentDoor = null;
                PlayerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);
                lastTriggered = false;
            }
            if (openRange && !lastTriggered)
            {
                PlayerObj.GetComponent<PlayerActionManager>().currentDoor = this;
                // The checks run in order: an open door offers Close, and a locked door with the
                // player off the lock side offers a free Unlock. A locked door with the player on
                // the lock side asks for the matching key type; anything else offers Open.
                PlayerObj.GetComponent<PlayerActionManager>().ChangePromptText(isOpen ? "(F) - Close Door" 
                    : (isLocked && !lockSide) ? "(F) - Unlock Door" : 
                      (isLocked && lockSide && isIron) ? "(F) - Use Key" : 
                      (isLocked && lockSide && isGold) ? "(F) - Use Gold Key" : "(F) - Open Door", iobject.NetworkType);
                lastTriggered = true;
            }
        }

        /// <summary>
        /// Acts only while the player is in range and the door is closed. Unlocking and opening are
        /// separate presses: a locked door only unlocks here, and the next press opens it.
        /// </summary>
        public void OpenDoor(){
            if (openRange && !isOpen){
                if (isLocked){
                    // On the lock side, one key of the door's type is used up; from the other
                    // side, Unlock runs with no key. With zero keys, the locked clip plays and the
                    // door stays shut.
                    if (lockSide){
                        inventory = PlayerObj.GetComponent<PlayerInventory>();
                        if (isIron){
                            if (inventory.keys - 1 >= 0){
                                inventory.keys--;
                            }else{
                                if(audioControl != null){
                                    audioControl.PlayNextClip(ACAT_LOCKED);
                                }
                                return;
                            }
                        }

                        if (isGold)
                        {
                            if (inventory.goldKeys - 1 >= 0)
                            {
                                inventory.goldKeys--;
                            }
                            else
                            {
                                if (audioControl != null)
                                {
                                    audioControl.PlayNextClip(ACAT_LOCKED);
                                }
                                return;
                            }
                        }
                    }
                    Unlock();
                }else if(!isLocked){
                    if (lockSide)
                    {
                        // The door swings to 75 degrees when opened from the lock side and to -90
                        // from the other side. openLockside records which way it went.
                        transform.localEulerAngles = new Vector3(transform.rotation.eulerAngles.x, 75, transform.rotation.eulerAngles.z);
                        openLockside = true;
                    }
                    else
                    {
                        transform.localEulerAngles = new Vector3(transform.rotation.eulerAngles.x, -90, transform.rotation.eulerAngles.z);
                        openLockside = false;
                    }
                    isOpen = true;
                    // Cleared so that the next Update rewrites the prompt to Close Door.
                    lastTriggered = false;
                    if(audioControl != null){
                        audioControl.PlayNextClip(ACAT_OPEN);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as the open branch of OpenDoor, but with no range, lock or key checks;
        /// ApplyNetworkState uses it to mirror a remote open.
        /// </summary>
        public void ForceOpenDoor(){
            if (lockSide)
            {
                transform.localEulerAngles = new Vector3(transform.rotation.eulerAngles.x, 75, transform.rotation.eulerAngles.z);
                openLockside = true;
            }
            else
            {
                transform.localEulerAngles = new Vector3(transform.rotation.eulerAngles.x, -90, transform.rotation.eulerAngles.z);
                openLockside = false;
            }
            isOpen = true;
            lastTriggered = false;
            if (audioControl != null)
            {
                audioControl.PlayNextClip(ACAT_OPEN);
            }
        }

        /// <summary>
        /// An unconditional close used to mirror a remote state; it does not relock the door.
        /// </summary>
        public void ForceCloseDoor(){
            transform.localEulerAngles = new Vector3(transform.rotation.eulerAngles.x, 0, transform.rotation.eulerAngles.z);
            isOpen = false;
            openLockside = false;
            lastTriggered = false;
            if (audioControl != null)
            {
                audioControl.PlayNextClip(ACAT_CLOSED);
            }
        }

        /// <summary>
        /// Resetting lastTriggered makes Update replace the Unlock prompt with Open Door.
        /// </summary>
        public void Unlock(){
            isLocked = false;
            Destroy(lockObj);
            lastTriggered = false;
            if(audioControl != null){
                audioControl.PlayNextClip(ACAT_UNLOCK);
            }
        }

        public void CloseDoor(){
            if (isOpen && openRange){
                transform.localEulerAngles = new Vector3(transform.rotation.eulerAngles.x, 0, transform.rotation.eulerAngles.z);
                isOpen = false;
                openLockside = false;
                lastTriggered = false;
                if (audioControl != null)
                {
                    audioControl.PlayNextClip(ACAT_CLOSED);
                }
            }
        }

        /// <summary>
        /// DOOR_LOCKSIDE carries the swing direction (openLockside), not the side the player stands
        /// on now.
        /// </summary>
        public InteractiveObjectState GetNetworkState()
        {
            return new InteractiveObjectState
            {
                type = InteractiveObjectState.STATE_DOOR,
                DOOR_LOCKED = isLocked,
                DOOR_LOCKSIDE = openLockside,
                DOOR_OPEN = isOpen
            };
        }

        public void ApplyNetworkState(InteractiveObjectState state)
        {
            // Only unlocking is mirrored, so a locked state never relocks a door that is unlocked
            // here. Unlock runs first, so an incoming open state lands on an unlocked door.
            if(!state.DOOR_LOCKED && isLocked)
            {
                Unlock();
            }
            if(state.DOOR_OPEN != isOpen)
            {
                if (state.DOOR_OPEN)
                {
                    // Taking the sender's side before ForceOpenDoor makes the door swing the same
                    // way it did for the sender. Update overwrites lockSide from locktrig on the
                    // next frame.
                    lockSide = state.DOOR_LOCKSIDE;
                    ForceOpenDoor();
                }
                else
                {
                    ForceCloseDoor();
                }
            }
        }

        public int GetNetworkID()
        {
            return iobject.NetworkID;
        }
    }
}
