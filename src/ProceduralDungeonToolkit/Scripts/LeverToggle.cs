/*
 * Flips a lever when an object named "Player" enters its trigger, playing the handle animation and
 * passing each flip on to an OpenCell on a sibling object found by name. The trigger only queues a
 * move; Update runs it once the handle is not animating, then toggles the up state for the next
 * flip.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class LeverToggle : MonoBehaviour
    {
        bool up = true;
        Animation anim;
        bool moveQueued = false;


        bool nocell = false;
        GameObject cell;

        // Use this for initialization
        void Start()
        {
            anim = transform.Find("Handle").GetComponent<Animation>();
        }

        // Update is called once per frame
        void Update()
        {
            // The sibling search is retried every frame until one of three names matches; nocell
            // ends the retries. A missing child makes Find return null, so reading gameObject
            // throws and the empty catch turns that into "not found".
            if(cell == null && !nocell)
            {
                try
                {
                    cell = transform.parent.Find("cell(Clone)").gameObject;
                } catch { }
                if (cell == null && !nocell)
                {
                    try
                    {
                        cell = transform.parent.Find("cell2(Clone)").gameObject;
                    } catch { }
                    if (cell == null && !nocell)
                    {
                        try
                        {
                            cell = transform.parent.Find("SecretDrawer(Clone)").gameObject;
                        } catch { }
                        // Set only after all three names fail, so a lever with no cell never
                        // searches again.
                        nocell = cell == null;
                    }
                }
            }

            if (up == true)
            {
                if (moveQueued == true)
                {
                    // A trigger during a running clip stays queued and plays after it ends;
                    // several triggers before then collapse into a single flip.
                    if (!anim.isPlaying)
                    {
                        anim.Play("LeverUpToDown");
                        up = false;
                        moveQueued = false;
                        if (!nocell)
                        {
                            // Both directions set the same flag on OpenCell, so the lever's up or
                            // down state is not passed along.
                            cell.GetComponent<OpenCell>().moveQueued = true;
                        }
                    }
                }
            }
            else
            {
                if (moveQueued == true)
                {
                    if (!anim.isPlaying)
                    {
                        anim.Play("LeverDownToUp");
                        up = true;
                        moveQueued = false;
                        if (!nocell)
                        {
                            cell.GetComponent<OpenCell>().moveQueued = true;
                        }
                    }
                }
            }

        }

        private void OnTriggerEnter(Collider other)
        {
            if(other.transform.gameObject.name == "Player")
                moveQueued = true;
        }
    }
}
