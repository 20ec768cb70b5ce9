/*
 * Spawns one prefab at a fixed position on start and, when the copy has a BehaviorExecutor, passes
 * it the wander area and player as behavior parameters.
 */
using UnityEngine;
using UnityEngine.AI;

public class Spawner : MonoBehaviour
{
    public GameObject prefab;
    public Vector3 position;
    public GameObject wanderArea;
    public GameObject player;

    void Start()
    {
        GameObject spawned = Instantiate(prefab, position, Quaternion.identity);
        BehaviorExecutor executor = spawned.GetComponent<BehaviorExecutor>();
        if (executor != null)
        {
            executor.SetBehaviorParam("wanderArea", wanderArea);
            executor.SetBehaviorParam("player", player);
        }
    }
}
