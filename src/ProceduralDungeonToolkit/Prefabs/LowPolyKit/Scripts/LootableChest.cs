/*
 * Runs a lockable chest; each spawned copy starts locked and rolls its item list in Awake. While
 * the trigger is occupied, Update claims the player's currentChest and writes the chest prompt.
 * OpenClose, called on key press, steps from locked to unlocked to open and hands items over once.
 * GetNetworkState and ApplyNetworkState carry the locked, looted and open flags so other players
 * see the same chest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class LootableChest : MonoBehaviour, INetworkObject
    {
        public GameObject playerObj;

        public int minItemCount;
        public int maxItemCount;

        public bool golden;

        private int itemCount;
        private bool open = false;
        private bool locked = false;
        /// <summary>
        /// Set once the items are handed out, so reopening the chest, or opening it after a remote
        /// loot, gives nothing.
        /// </summary>
        private bool looted = false;

        CustomItem[] items;

        public TriggerManager trigger;

        InteractiveObject iobject;

        private bool linked;
        /// <summary>
        /// Set when the trigger changes or the chest changes state, so that Update rewrites the
        /// prompt only at those times.
        /// </summary>
        private bool stateChanged;
        private bool lastTriggered;

        void Awake()
        {
            // Only instantiated copies, whose names contain "Clone", do anything; all other copies
            // skip setup and updates.
            if(!name.Contains("Clone")) return;
            iobject = GetComponent<InteractiveObject>();
            iobject.obj = transform;
            iobject.triggerA = trigger;
            iobject.NetworkType = ObjectTypeFlags.LootChest;
            locked = true;
            SpawnItems();
        }

        // Update is called once per frame
        void Update()
        {
            if(!name.Contains("Clone")) return;
            if ((!lastTriggered && iobject.triggerA.IsTriggered) || (lastTriggered && !iobject.triggerA.IsTriggered))
            {
                stateChanged = true;
                lastTriggered = iobject.triggerA.IsTriggered;
            }

            if (stateChanged)
            {
                playerObj.GetComponent<PlayerActionManager>().currentChest = lastTriggered ? this : null;
                // The prompt is empty when the player is out of range; otherwise it is Close,
                // Unlock or Open, checked in that order.
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText(!lastTriggered ? "" : (open ? "(F) - Close Chest" : (locked ? "(F) - Unlock Chest" : "(F) - Open Chest")), iobject.NetworkType);
                stateChanged = false;
            }
        }

        // Opens or Closes Chest
        public void OpenClose()
        {
            // Unlocking and opening are separate presses: a locked chest spends one key of its
            // kind and loses its lock model, and only the next press opens it. With no matching
            // key, nothing happens.
            if (!open)
            {
                if (locked && golden && playerObj.GetComponent<PlayerInventory>().goldKeys > 0)
                {
                    playerObj.GetComponent<PlayerInventory>().goldKeys--;
                    Destroy(transform.GetChild(0).GetChild(2).gameObject);
                    locked = false;
                    stateChanged = true;
                }
                else if (locked && !golden && playerObj.GetComponent<PlayerInventory>().keys > 0)
                {
                    playerObj.GetComponent<PlayerInventory>().keys--;
                    Destroy(transform.GetChild(0).GetChild(2).gameObject);
                    locked = false;
                    stateChanged = true;
                }
                else if (!locked)
                {
                    open = true;
                    // The lid is child 0 of child 0 and swings to -111 degrees; the lock model is
                    // child 2 of the same parent.
                    transform.GetChild(0).GetChild(0).localRotation = Quaternion.Euler(-111, 0, 0);
                    Loot();
                    stateChanged = true;
                }
            } else
            {
                // Closing never relocks the chest.
                transform.GetChild(0).GetChild(0).localRotation = Quaternion.Euler(0, 0, 0);
                open = false;
                stateChanged = true;
            }
        }

        // Spawns the items in the chest
        private void SpawnItems()
        {
            List<CustomItem> rItems = new List<CustomItem>();
            // System.Random.Next excludes the upper bound, so min 2 and max 5 give 2, 3 or 4
            // items.
            itemCount = DungeonGenerator.rand.Next(minItemCount, maxItemCount);
            // Draws that return NULL or non-pickupable items are discarded and repeated until the
            // count is reached. The current list therefore needs a qualifying item whenever
            // itemCount is above zero.
            while(rItems.Count < itemCount)
            {
                CustomItem item = CustomItemManager.GetRandomItemFromCurrentList();
                if(item.type != "NULL" && item.pickupable)
                {
                    rItems.Add(item);
                }
            }
            items = rItems.ToArray();
        }

        // Distributes items to player
        void Loot()
        {
            if (!looted){
                foreach (CustomItem item in items)
                {
                    CustomItemManager.PerformItemPickup(playerObj, item);
                }
                looted = true;
            }
        }

        // Links & Unlinks chest to/from player
        void LinkUnlink()
        {
            if (iobject.triggerA.IsTriggered && !linked)
            {
                playerObj.GetComponent<PlayerActionManager>().currentChest = this;
                linked = true;
            }
            else if (!iobject.triggerA.IsTriggered && linked)
            {
                playerObj.GetComponent<PlayerActionManager>().currentChest = null;
                linked = false;
            }
        }

        public InteractiveObjectState GetNetworkState()
        {
            return new InteractiveObjectState
            {
                type = InteractiveObjectState.STATE_CHEST,
                CHEST_LOCKED = locked,
                CHEST_LOOTED = looted,
                CHEST_OPEN = open
            };
        }

        public void ApplyNetworkState(InteractiveObjectState state)
        {
            // The lock is removed here without spending a key. It happens before OpenClose, so a
            // remote open finds the chest already unlocked. Only unlocking is mirrored; a locked
            // state never relocks the chest.
            if (!state.CHEST_LOCKED && locked)
            {
                Destroy(transform.GetChild(0).GetChild(2).gameObject);
                locked = false;
            }
            // Marking looted before OpenClose means a chest opened remotely does not hand its
            // items to this player.
            if (state.CHEST_LOOTED && !looted)
            {
                looted = true;
            }
            if(state.CHEST_OPEN != open)
            {
                OpenClose();
            }
        }

        public int GetNetworkID()
        {
            return iobject.NetworkID;
        }
    }
}
