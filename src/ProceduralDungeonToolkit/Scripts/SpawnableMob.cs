/*
 * Moves a NavMeshAgent mob toward a target object. Spawn prepares the mob: it snaps it onto the
 * navmesh, finds the target by name if none is set, and counts it in
 * DungeonGenerator.SpawnableMobCount. Update steers the mob each frame. After a start delay, it
 * tests range, view angle and a raycast that must hit the target first. While the target is seen,
 * its position is recorded, and the agent heads to the last recorded position every frame. In
 * multiplayer mode, Spawn removes the component instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;

namespace ProceduralDungeonToolkit.Scripts
{
    [DefaultExecutionOrder(100)]
    public class SpawnableMob : MonoBehaviour
    {
        /// <summary>
        /// A single generator shared by all mobs, seeded from the current millisecond (0 to 999).
        /// </summary>
        static System.Random rand = new System.Random(DateTime.Now.Millisecond);
        [SerializeField]
        public GameObject toFollow;
        Vector3 lastKnownPos;
        public LayerMask InteractLayers;
        [SerializeField]
        public string followName = "Player Character";

        private RaycastHit currentRayCast;
        public float followdelay = 1000f;
        private float followtimer = 0;

        public GameObject visionOrigin;

        public float visionRange = 12f;

        public float visionFOV = 30;

        private float startTimer = 0;

        public float startDelay = 1f;

        public bool randomDelay;

        public int maxDelay = 1;

        private Vector3 patrolPoint1;
        private Vector3 patrolPoint2;
        private bool p1active = false;
        public bool patrol = false;
        private bool started = false;

        public float stopDistance = 0;

        public static Vector3[] mapPoints;

        private static Vector3 relayedPlayerPosition;

        public bool randomizePriority = false;


        public void Spawn()
        {
            //Disable in multiplayer mode
            if (DungeonGenerator.MultiplayerMode)
            {
                // Only this component is removed; the GameObject itself stays.
                Destroy(this);
                return;
            }
            //Reset timer
            startTimer = 0;
            started = false;
            //Start delay if it should be randomized
            if (randomDelay)
            {
                // The upper bound of Next is exclusive, so the delay is a whole number of seconds
                // from 0 to maxDelay - 1. The default of 1 always gives 0.
                startDelay = rand.Next(0, maxDelay);
            }
            // project position onto navmesh, so we can move our kinematic character around
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 3f, NavMesh.AllAreas))
            {
                // The search radius is 3 units. If no navmesh point lies within it, the agent is
                // neither moved nor enabled here.
                gameObject.GetComponent<NavMeshAgent>().Warp(hit.position);
                //re-enable
                gameObject.GetComponent<NavMeshAgent>().enabled = true;
            }
            //Getting the object for following
            if (toFollow == null)
            {
                toFollow = GameObject.Find(followName);
            }
            // The target must exist by now, either assigned or found by followName, because its
            // position is read at once.
            lastKnownPos = toFollow.transform.position;
            gameObject.GetComponent<NavMeshAgent>().autoRepath = false;

            // Clears the shared static for every mob, not just this one.
            mapPoints = null;

            if (randomizePriority)
            {
                // Gives a priority from 1 to 99, so mobs yield to each other in varied order.
                gameObject.GetComponent<NavMeshAgent>().avoidancePriority = rand.Next(1, 100);
            }

            DungeonGenerator.SpawnableMobCount++;
        }

        //Starting state
        public Animation anim;
        public bool fastTransition;
        public bool withinStopDistance = false;
        public bool canKillPlayer = false;

        public void Update()
        {
            // Only instantiated copies, whose names contain "Clone", act. The template object does
            // nothing.
            if (!name.Contains("Clone")) return;
            
            //Navmesh Agent for movement
            try
            {
                if (!gameObject.GetComponent<NavMeshAgent>().enabled)
                {
                    gameObject.GetComponent<NavMeshAgent>().enabled = true;
                }
            }catch { }
            //Wait for the start delay, then follow the player while seen, else to where it was last seen
            startTimer += Time.deltaTime;
            // The delay is in seconds of accumulated frame time since Spawn reset startTimer.
            if (startTimer < startDelay || toFollow == null) return;
            Vector3 toPlayer = toFollow.transform.position - visionOrigin.transform.position;
            // visionFOV is measured from forward, so the default 30 gives a 60-degree cone. The
            // raycast must hit the collider whose transform is toFollow's own; a wall in between,
            // or a hit on a child collider, means not seen.
            seeingPlayer = toPlayer.magnitude <= visionRange && Vector3.Angle(visionOrigin.transform.forward, toPlayer) <= visionFOV
                && Physics.Raycast(visionOrigin.transform.position, toPlayer, out currentRayCast, visionRange)
                && currentRayCast.transform == toFollow.transform;
            if (seeingPlayer) lastKnownPos = toFollow.transform.position;
            // The destination is set every frame even while the target is unseen, so the mob walks
            // to where it last saw the target.
            gameObject.GetComponent<NavMeshAgent>().SetDestination(lastKnownPos);
        }

        bool seeingPlayer;
        private bool attacked;

        public UnityEngine.UI.Text testText;
    }
}
