/*
 * Shows the first child of the parent of any collider whose name contains "NodeCollider" while it
 * is inside this trigger box, and hides it again on exit. Over its first two Update calls, the box
 * collider is grown to 500 units a side and then set back to its saved size.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class CustomOcclusionArea : MonoBehaviour
    {

        private Vector3 size;
        public bool initiated = false;
        public bool enlarged = false;

        public void Update()
        {
            if(!initiated && !enlarged)
            {
                // The original size must be saved before the box is enlarged, because the next
                // frame restores it from this field.
                size = GetComponent<BoxCollider>().size;
                GetComponent<BoxCollider>().size = new Vector3(500f, 500f, 500f);
                enlarged = true;
            }
            else if(!initiated && enlarged)
            {
                GetComponent<BoxCollider>().size = size;
                initiated = true;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.name.Contains("NodeCollider"))
            {
                // This relies on the node collider having a parent whose child at index 0 is the
                // object to show; GetChild throws if that parent has no children.
                other.transform.parent.GetChild(0).gameObject.SetActive(true);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.name.Contains("NodeCollider"))
            {
                other.transform.parent.GetChild(0).gameObject.SetActive(false);
            }
        }

    }
}
