/*
 * Spawns copies of a prefab at random points in a box area, one per repeated invoke. Each copy
 * gets the wander area and a random "player" target through its BehaviorExecutor. Targets come
 * from the objects that had a BehaviorExecutor at Start plus every copy spawned since.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class MassSpawner : MonoBehaviour
{
    public GameObject prefab;
    public int Spawns = 500;
    public GameObject wanderArea;
    int spawnCount = 0;

    private List<GameObject> entities;

    void Start()
    {
        entities = new List<GameObject>((GameObject[])FindObjectsOfType(typeof(GameObject)));
        entities.RemoveAll(e => e.GetComponent<BehaviorExecutor>() == null);
        InvokeRepeating("Spawn", 0.000f, 0.001f);
    }

    void Spawn()
    {
        // Runs while spawnCount is 0 through Spawns, so Spawns + 1 copies are made (501 for 500)
        // before CancelInvoke stops the repeat.
        if (spawnCount <= Spawns)
        {
            GameObject toSpawn = Instantiate(prefab, GetRandomPosition(), Quaternion.identity);
            BehaviorExecutor behaviorExecutor = toSpawn.GetComponent<BehaviorExecutor>();

            behaviorExecutor.SetBehaviorParam("wanderArea", wanderArea);
            behaviorExecutor.SetBehaviorParam("player", entities[UnityEngine.Random.Range(0, entities.Count)]);

            spawnCount++;
            entities.Add(toSpawn);
        }
        else
        {
            CancelInvoke();
        }
    }

    Vector3 GetRandomPosition()
    {
        Vector3 randomPosition = Vector3.zero;
        BoxCollider spawnAreaCollider = wanderArea.GetComponent<BoxCollider>();

        if (spawnAreaCollider != null)
        {
            // x and z are drawn across the collider size times the area's scale, around the area's
            // position, while y keeps the area's height; for example, x 10, scale 2 and size 5
            // give x in 5 to 15. Without a BoxCollider the point stays at the origin.
            randomPosition = new Vector3(
                UnityEngine.Random.Range(wanderArea.transform.position.x - wanderArea.transform.localScale.x * spawnAreaCollider.size.x * 0.5f, wanderArea.transform.position.x + wanderArea.transform.localScale.x * spawnAreaCollider.size.x * 0.5f),
                wanderArea.transform.position.y,
                UnityEngine.Random.Range(wanderArea.transform.position.z - wanderArea.transform.localScale.z * spawnAreaCollider.size.z * 0.5f, wanderArea.transform.position.z + wanderArea.transform.localScale.z * spawnAreaCollider.size.z * 0.5f));
        }

        return randomPosition;
    }
}
