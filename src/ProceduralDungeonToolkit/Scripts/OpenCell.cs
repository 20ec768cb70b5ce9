using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class OpenCell : MonoBehaviour
    {

        private Animation anim;
        //Opens and closes cells

        //Names of the animations
        public string openAnim = "Open";
        public string closeAnim = "Close";
        // Start is called before the first frame update
        void Start()
        {
            anim = GetComponent<Animation>();
        }

        public bool open = false;

        //Player can still interact with it midway through the anim this is why it needs a seperate bool
        public bool moveQueued = false;

        private void Update()
        {
            // A toggle only applies once the current clip has stopped, so a request made
            // mid-animation waits for a later frame; several toggles before then still give one
            // move.
            if (!open && moveQueued && !anim.isPlaying)
            {
                anim.Play(openAnim);
                moveQueued = false;
                open = true;
            }else if (open && moveQueued && !anim.isPlaying)
            {
                anim.Play(closeAnim);
                moveQueued = false;
                open = false;
            }
        }

        public void ToggleCell()
        {
            moveQueued = true;
        }

    }
}
