/*
 * Opens a door while a player or monster stands in its trigger and closes it once the doorway
 * empties, but only if the door is unlocked. In Start, doors under a root whose name contains
 * "Map" get a per-door random number; Next(1000) > 300 holds for 699 of the 1000 values (301 to
 * 999), so about 70% of doors lose their lock child and start unlocked. OnTriggerEnter and
 * OnTriggerExit keep a count of entities in the doorway. Update turns changes in that count into
 * queued open or close requests, and plays the matching animation only when none is playing. A
 * locked door entered by someone whose inventory holds a key spends one key to unlock.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class OpenDoorAnimated : MonoBehaviour
    {
        void Start()
        {
            // Objects under a root named "PrefabCollection" are skipped here and in Update, so
            // template copies never act.
            if (gameObject.transform.root.name == "PrefabCollection") return;
            anim = GetComponent<Animation>();

            if (gameObject.transform.root.name.Contains("Map"))
            {
                try
                {
                    // The static count++ gives each door a different seed from the same generator
                    // seed, so lock removal changes from door to door but repeats for a given seed
                    // and Start order. The counter is never reset. If this throws, Start returns
                    // early: the door stays locked and entitiesInDoorway is not reset.
                    r = new System.Random(GameObject.Find("Map").GetComponent<DungeonGenerator>().seed + count++);
                }catch { return; }
                if (r.Next(1000) > 300 && gameObject.transform.Find("lock") != null)
                {          
                    locked = false;
                    Destroy(gameObject.transform.Find("lock").gameObject);
                }
            }
            entitiesInDoorway = 0;
        }

        private bool locked = true;
        //bool determining the doors state
        private bool open = false;

        //Whether or not to queue this door for opening or closing
        private bool openQueued = false;
        private bool closeQueued = false;

        private bool triggered = false;

        private Animation anim;

        private static System.Random r = new System.Random();

        //amount of entities inside the doorway
        private int entitiesInDoorway = 0;

        private static int count = 0;

        private PlayerInventory inventory;

        void Update()
        {
            if (gameObject.transform.root.name == "PrefabCollection") return;

            // Covers the case where Start found no Animation component on this object.
            if (anim == null)
                anim = GetComponent<Animation>();
            
            //If the door was triggered and the doorway is empty
            if (triggered && entitiesInDoorway <= 0)
            {
                //Attempt to close the door
                triggered = false;
                // triggered changes only on transitions of the count, from empty to occupied or
                // back. A locked door still updates triggered, so it neither opens nor queues
                // anything.
                if (open && !locked)
                {
                    closeQueued = true;
                }
            }
            else if (!triggered && entitiesInDoorway > 0)
            {
                //Attempt to open the door
                triggered = true;
                if (!open && !locked)
                {
                    openQueued = true;
                }
            }

            // Animations play only for doors under a Map root. Elsewhere, requests stay queued.
            if (gameObject.transform.root.name.Contains("Map"))
            {
                //Animate fir this version of the code
                if (open && !anim.isPlaying && closeQueued)
                {
                    // A close and an open can both be queued. The close is handled first, and the
                    // open then waits on !anim.isPlaying before it starts.
                    open = false;
                    anim.Play("Close");
                    closeQueued = false;
                }

                if (!open && !anim.isPlaying && openQueued)
                {
                    open = true;
                    anim.Play("Open");
                    openQueued = false;
                }
            }
            
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only colliders whose names contain "Player" or "Monster" count. All others return
            // before the lock logic runs.
            if (other.gameObject.name.Contains("Player") || other.gameObject.name.Contains("Monster"))
            {
                if (gameObject.transform.root.name.Contains("Map"))
                {
                    //Inside of the doorway
                    entitiesInDoorway++;
                }
            }
            else return;

            // Unlocking is tried only while nobody has already triggered the door. If someone is
            // inside, a newcomer's key is not taken.
            if (gameObject.transform.root.name.Contains("Map") && !triggered && locked) {
                inventory = null;
                try
                {
                    // The inventory comes from the root of the entering collider. If that root has
                    // none, no key is spent and the door stays locked.
                    inventory = other.transform.root.GetComponent<PlayerInventory>();
                }catch {

                    if (other.transform.gameObject.name.Contains("Monster")){
                        inventory = new PlayerInventory();
                        inventory.keys = 0;
                        inventory.oil = 0;
                        inventory.oiltanks = 0;
                        inventory.coins = 0;
                    }
                }

                // Unlocking costs exactly one key from that inventory. In the same frame, Update
                // sees the occupied doorway with triggered still false and queues the open.
                if (inventory != null && inventory.keys > 0)
                {
                    inventory.keys -= 1;
                    locked = false;
                    try
                    {
                        Destroy(gameObject.transform.Find("lock").gameObject);
                    }
                    catch { }
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.name.Contains("Player") || other.gameObject.name.Contains("Monster"))
            {
                //Outside of the doorway
                entitiesInDoorway--;
            }
        }
    }
}
