using System.Collections.Generic;
using UnityEngine;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// A place an item lies in the dungeon. Each spawner registers on Awake, and SpawnItems gives
    /// every registered spawner an item. While the player is in its trigger and the item is there,
    /// it is the player's current spawner or waits in the item queue; F picks the item up.
    /// </summary>
    public class CustomItemSpawner : MonoBehaviour, INetworkObject
    {
        public static List<CustomItemSpawner> activeSpawners = new List<CustomItemSpawner>();
        /// <summary>
        /// Types of the unique items already given out in this dungeon.
        /// </summary>
        public static List<string> uniqueItemsGenerated = new List<string>();

        public GameObject playerObj;
        public TriggerManager trigger;
        public CustomItem spawnedItemSettings;

        private InteractiveObject iobject;
        private bool pickedUp;
        private bool offered;

        private void Awake()
        {
            iobject = GetComponent<InteractiveObject>();
            iobject.obj = transform;
            iobject.triggerA = trigger;
            iobject.NetworkType = ObjectTypeFlags.ItemSpawner;
            activeSpawners.Add(this);
        }

        /// <summary>
        /// Gives each registered spawner an item drawn from the current list. A unique item already
        /// given out leaves the spawner empty ("NULL"). The child named after the item, if any, is
        /// shown.
        /// </summary>
        public static void SpawnItems()
        {
            foreach (CustomItemSpawner spawner in activeSpawners)
            {
                CustomItem item = CustomItemManager.GetRandomItemFromCurrentList();
                if (item.unique)
                {
                    if (uniqueItemsGenerated.Contains(item.type))
                    {
                        item = new CustomItem() { type = "NULL" };
                    }
                    else
                    {
                        uniqueItemsGenerated.Add(item.type);
                    }
                }
                spawner.spawnedItemSettings = item;
                spawner.pickedUp = false;
                spawner.ShowItem(true);
            }
        }

        private void ShowItem(bool show)
        {
            Transform shown = transform.Find(spawnedItemSettings.type);
            if (shown != null)
            {
                shown.gameObject.SetActive(show);
            }
        }

        private bool HasItem()
        {
            return !pickedUp && spawnedItemSettings.type != "NULL" && spawnedItemSettings.pickupable;
        }

        /// <summary>
        /// Offers the item when the player enters the trigger, and withdraws it when the player
        /// leaves or the item is gone.
        /// </summary>
        void Update()
        {
            PlayerActionManager actions = playerObj.GetComponent<PlayerActionManager>();
            if (iobject.triggerA.IsTriggered && HasItem() && !offered)
            {
                if (actions.currentSpawner == null)
                {
                    actions.currentSpawner = this;
                }
                else
                {
                    actions.itemQueue.Add(this);
                }
                offered = true;
            }
            else if ((!iobject.triggerA.IsTriggered || !HasItem()) && offered)
            {
                if (actions.currentSpawner == this)
                {
                    actions.currentSpawner = null;
                }
                actions.itemQueue.Remove(this);
                offered = false;
            }
        }

        /// <summary>
        /// Gives the item to the player once. The spawner leaves the player's current spawner on
        /// its next Update, after PlayerActionManager has sent its state.
        /// </summary>
        public void ItemPickedUp()
        {
            if (!HasItem()) return;
            pickedUp = true;
            ShowItem(false);
            CustomItemManager.PerformItemPickup(playerObj, spawnedItemSettings);
        }

        public InteractiveObjectState GetNetworkState()
        {
            return new InteractiveObjectState
            {
                type = InteractiveObjectState.STATE_ITEM,
                ITEM_PICKEDUP = pickedUp
            };
        }

        /// <summary>
        /// An item picked up elsewhere is removed here without giving it to this player.
        /// </summary>
        public void ApplyNetworkState(InteractiveObjectState state)
        {
            if (state.ITEM_PICKEDUP && !pickedUp)
            {
                pickedUp = true;
                ShowItem(false);
            }
        }

        public int GetNetworkID()
        {
            return iobject.NetworkID;
        }
    }
}
