/*
 * When a Key-tagged object enters, opens the parent chest, spawns its loot, destroys the key and
 * removes this component so it fires only once.
 */
using UnityEngine;

public class Key : MonoBehaviour
{
    public Animation chestAnimator;
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Key") {
            chestAnimator.Play("ChestOpen");
            this.transform.parent.gameObject.GetComponent<ChestLoot>().spawnLoot();

            Destroy(other.gameObject);
            Destroy(this);
        }
    }
}
