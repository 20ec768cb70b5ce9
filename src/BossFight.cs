using UnityEngine;

public class BossFight : MonoBehaviour
{
    public static bool playerFight;

    public UnityEngine.AI.NavMeshAgent navMesh;
    public BehaviorExecutor behavior;

    // Start is called before the first frame update
    void Start()
    {
        
    }
    // Update is called once per frame
    void Update()
    {
        // The boss AI runs only while the static playerFight flag is set, and the flag is polled
        // every frame.
        if (playerFight == false)
        {
            navMesh.enabled = false;
            behavior.enabled = false;
        }
        if (playerFight == true)
        {
            navMesh.enabled = true;
            behavior.enabled = true;
        }
    }
}
