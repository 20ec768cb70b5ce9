/*
 * While go is true, spawns a new fireball named FireBall every frame at a world-space offset from
 * this object: goDown lower, goLeftRight along x and goForward along z, with this object's
 * rotation.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class FireBallObjectTesting : MonoBehaviour
{
    public GameObject fireBall;
    public float goDown = 1.83f;
    public bool go;
    public float goLeftRight;
    public float goForward;
    public Vector3 Roation;
    public void Update()
    {
        
        if (go == true)
        {
            Vector3 pos = transform.position;
            pos.y -= goDown;
            pos.x += goLeftRight;
            pos.z += goForward;
            GameObject spawnedFireBall = Instantiate(fireBall, pos, transform.rotation);
            spawnedFireBall.name = "FireBall";
            spawnedFireBall.SetActive(true);
        }
        
    }
}
