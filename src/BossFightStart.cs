/*
 * Starts the boss fight by setting the shared flag when a layer-12 object enters this trigger.
 */
using UnityEngine;

public class BossFightStart : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.layer == 12)
        {
            BossFight.playerFight = true;
        }
    }
}
