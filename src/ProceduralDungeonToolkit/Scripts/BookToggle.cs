/*
 * When the object named Player enters the trigger, this plays a drawer book pull clip and sets
 * moveQueued on the OpenCell component of the same object. On the next frame with no clip playing,
 * it plays the push clip back.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class BookToggle : MonoBehaviour
    {
        private Animation anim;
        private bool up = true;
        private bool moveQueued = false;
        
        void Start()
        {
            anim = gameObject.GetComponent<Animation>();
        }

        
        void Update()
        {
            if (up && moveQueued && !anim.isPlaying)
            {
                anim.Play("DrawerBookPull");
                up = false;
                moveQueued = false;
                gameObject.GetComponent<OpenCell>().moveQueued = true;
            }
            else if(!up && !anim.isPlaying)
            {
                // This runs as soon as the pull finishes, so the book returns without waiting for
                // another trigger.
                anim.Play("DrawerBookPush");
                up = true;
                moveQueued = false;
            }
            
        }

        private void OnTriggerEnter(Collider collider)
        {
            if (collider.transform.gameObject.name == "Player")
            {
                // The pull is only queued here; Update starts it once the book is up and idle.
                moveQueued = true;
            }
        }
    }
}
