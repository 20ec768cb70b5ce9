/*
 * Fills a box-shaped area with randomly chosen, randomly placed copies of prefabs that carry
 * SpawnableObjectParams. Placement happens either all at once or one object per physics step.
 * Begin picks the mode: AABB mode runs AABBSpawnObjects to the end inside that one call, testing
 * each candidate against earlier boxes and then sliding it along x with PerformSlideTowards.
 * Otherwise FixedUpdate calls PhysicsBasedSpawnObjects once per step until too many attempts in a
 * row fail. Three static lists record whether each spawner is idle, active or finished. Copies
 * become children of the spawner, so CleanTransform removes them.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaSpawner3D : MonoBehaviour
{
    /// <summary>
    /// Static, so one list is shared by every spawner; Awake adds each spawner here, and Begin or
    /// OnDisable takes it out.
    /// </summary>
    public static List<AreaSpawner3D> idleSceneSpawners = new List<AreaSpawner3D>();
    /// <summary>
    /// In AABB mode a spawner sits here only for the length of the Begin call; in physics mode it
    /// stays until FixedUpdate runs out of tries.
    /// </summary>
    public static List<AreaSpawner3D> activeSceneSpawners = new List<AreaSpawner3D>();
    /// <summary>
    /// Spawners move here when spawning ends; OnDisable clears the other two lists but not this
    /// one.
    /// </summary>
    public static List<AreaSpawner3D> finishedSceneSpawners = new List<AreaSpawner3D>();
    /// <summary>
    /// Seeded from the tick count and shared by all spawners; it only supplies seeds for spawners
    /// whose seed is 0.
    /// </summary>
    public static System.Random grandom = new System.Random(System.Environment.TickCount);
    /// <summary>
    /// Per-spawner generator, created by InitRNG; rngInit makes sure it is built once.
    /// </summary>
    private System.Random random;
    private bool rngInit;
    /// <summary>
    /// InitRNG writes the drawn seed back into this field, so the inspector shows the seed actually
    /// used. A fixed non-zero seed gives the same sequence of random draws each run.
    /// </summary>
    [Header("Spawner Seed. Leave at 0 to use a random seed.")]
    public int seed;

    /// <summary>
    /// Only the collider's size is read; positions are local offsets around the spawner's own
    /// origin, in the range minus to plus half of the shrunk size.
    /// </summary>
    public BoxCollider spawnArea;
    /// <summary>
    /// Each prefab needs a BoxCollider on its root, because every placement test reads
    /// GetComponent&lt;BoxCollider&gt;().
    /// </summary>
    public SpawnableObjectParams[] availableObjects;
    /// <summary>
    /// AABB mode ends after this many failed picks in total; physics mode ends after more than this
    /// many failures in a row, because success resets the count.
    /// </summary>
    [Range(1, 1000)]
    public int objectMaximumTries;
    /// <summary>
    /// Positions tried for one picked object before that pick counts as a failure.
    /// </summary>
    [Range(1, 1000)]
    public int positionMaximumTries;
    [Header("Enables AABB mode. Faster. Does not work well with randomly rotated objects.")]
    public bool AABBMode;
    [Header("Press N to attempt to add next object. Only relevant when AABB Mode is off.")]
    public bool singleStepDebugMode;
    /// <summary>
    /// Mask for OverlapBox; a placed copy blocks later ones only if its layer is in this mask.
    /// </summary>
    [Header("Avoidance Layer. Only relevant when AABB mode is off.")]
    public LayerMask avoidanceLayer;

    /// <summary>
    /// Physics mode's placed objects, kept across calls; AABB mode declares a local list with the
    /// same name, so the two never share entries.
    /// </summary>
    private List<GameObject> addedObjects;
    bool keepTrying;
    int failedTries;
    /// <summary>
    /// Latch for the N key, cleared only when a single-step attempt succeeds, so a failed attempt
    /// retries on the next physics step without another press.
    /// </summary>
    bool nextStep;

    /// <summary>
    /// Does its work on the first call only; changing seed afterwards has no effect.
    /// </summary>
    public void InitRNG()
    {
        if (!rngInit)
        {
            seed = seed == 0 ? grandom.Next() : seed;
            random = new System.Random(seed);
            rngInit = true;
        }
    }

    /// <summary>
    /// Removing from the idle list does nothing if the spawner is absent, so Begin can be called
    /// again, for example by the O key.
    /// </summary>
    public void Begin()
    {
        if (AABBMode)
        {
            idleSceneSpawners.Remove(this);
            activeSceneSpawners.Add(this);
            AABBSpawnObjects();
            activeSceneSpawners.Remove(this);
            finishedSceneSpawners.Add(this);
        }
        else
        {
            idleSceneSpawners.Remove(this);
            // The Contains check keeps a repeated Begin from adding a second entry. Resetting
            // failedTries and keepTrying restarts the physics run, and addedObjects is kept, so
            // objects from earlier runs stay in the scene and still block new ones.
            if (!activeSceneSpawners.Contains(this))
                activeSceneSpawners.Add(this);
            failedTries = 0;
            keepTrying = true;
        }
    }

    /*-----------------------------------------------------------*|
    | FUNCTION: AABBSpawnObjects() #OPTION 1                     |
    |-------------------------------------------------------------|
    | RETURNS: Nothing                                            |
    |-------------------------------------------------------------|
    | PARAM #1 - N/A                                              |
    |-------------------------------------------------------------|
    | Randomly spawns objects in specified area.                  |
    | Uses AABB intersection to prevent items from colliding with |
    | one another.                                                |
    |                                                             |
    | Does not work well with randomly rotated objects. Use       |
    | another algorithm such as PhysicsBasedSpawnObjects to       |
    | prevent overlaps in such cases.                             |
    |*-----------------------------------------------------------*/
    public void AABBSpawnObjects()
    {
        if (!rngInit)
        {
            InitRNG();
        }
        // Counts only failed picks: placements don't advance it, so the outer loop keeps placing
        // until objectMaximumTries picks have failed.
        int overallTries = 0;
        int tries = 0;
        float objectProbability;
        List<SpawnableObjectParams> objects;
        SpawnableObjectParams targetObject;

        Vector3 range = spawnArea.size;

        float direction = 0.0f;
        float axisA = 0.0f, axisB = 0.0f, axisC = 0.0f;
        Vector3 rotation = Vector3.zero;

        // A new list on each call, so an AABB run ignores objects placed by earlier runs or by
        // physics mode.
        List<GameObject> addedObjects = new List<GameObject>();
        float angle;
        Vector3 boundsSize = Vector3.zero;
        Bounds newBounds, placedBounds;
        bool fits = false;
        GameObject spawned;
        // Drawn once per run, so every object in this run slides the same way along x, toward
        // minus or plus x with even odds.
        SOPAnchor RandAnchor = random.Next() % 2 == 0 ? SOPAnchor.XNegative : SOPAnchor.XPositive;

        do
        {

            // Reset on every pass, because the code below shrinks it by the picked object's size.
            range = spawnArea.size;

            //Spawn parent inherits scale multipliers when used to instantiate objects.
            range.x *= transform.localScale.x;
            range.y *= transform.localScale.y;
            range.z *= transform.localScale.z;

            // One draw per pick; any prefab whose spawnChance is at least the draw is eligible.
            // For example, a draw of 0.4 admits chances 0.5 and 1 but not 0.3. The pick among
            // eligible prefabs is then uniform, so spawnChance decides eligibility, not weight.
            objectProbability = (float)random.NextDouble();
            objects = new List<SpawnableObjectParams>();
            for (int i = 0; i < availableObjects.Length; i++)
            {
                if (availableObjects[i].spawnChance >= objectProbability)
                    objects.Add(availableObjects[i]);
            }
            // An empty candidate list counts as a failed pick.
            if (objects.Count == 0)
            {
                overallTries++;
                continue;
            }
            targetObject = objects[random.Next(objects.Count)];


            boundsSize = targetObject.boundingBox.size;

            //Object parent inherit scale multipliers when added.
            boundsSize = new Vector3(boundsSize.x * targetObject.transform.localScale.x, boundsSize.y * targetObject.transform.localScale.y, boundsSize.z * targetObject.transform.localScale.z);

            //Inverse x and z values on rotation of 90 and 270.
            if (targetObject.transform.localEulerAngles.y == 90 || targetObject.transform.localEulerAngles.y == 270)
            {
                // Only an exact yaw of 90 or 270 swaps the sides; for example, size (2,1,4)
                // becomes (4,1,2).
                boundsSize = new Vector3(boundsSize.z, boundsSize.y, boundsSize.x);
            }

            //Shrink bounds based on the bounds of the object.
            range -= boundsSize;

            // After the shrink, half of range is the farthest a centre can sit while the whole
            // object stays inside. For example, an area 10 wide and an object 2 wide give range 8,
            // so the centre lies in -4 to 4 and the edges stay within -5 to 5. direction puts the
            // centre against the face named by the anchor.
            switch (targetObject.anchorPoint)
            {
                case SOPAnchor.XNegative:
                    direction = -(range.x / 2);
                    break;
                case SOPAnchor.XPositive:
                    direction = (range.x / 2);
                    break;
                case SOPAnchor.YNegative:
                    direction = -(range.y / 2);
                    break;
                case SOPAnchor.YPositive:
                    direction = (range.y / 2);
                    break;
                case SOPAnchor.ZNegative:
                    direction = -(range.z / 2);
                    break;
                case SOPAnchor.ZPositive:
                    direction = (range.z / 2);
                    break;
            }

            // Each picked object gets a fresh budget of positionMaximumTries positions.
            tries = 0;
            do
            {
                // Scaled to the limit, so the angle spreads evenly from 0 up to it.
                angle = (float)random.NextDouble() * targetObject.randomRotationLimit;
                // The anchor axis is fixed at direction, and the other two axes are drawn
                // uniformly across their half ranges. The object turns only about the anchor axis.
                // For example, XNegative with range (8,4,6) gives x = -4, y in -2 to 2 and z in -3
                // to 3.
                switch (targetObject.anchorPoint)
                {
                    case SOPAnchor.XPositive:
                    case SOPAnchor.XNegative:
                        {
                            axisB = (((float)random.NextDouble() - 0.5f) * 2) * (range.y / 2);
                            axisC = (((float)random.NextDouble() - 0.5f) * 2) * (range.z / 2);
                            axisA = direction;
                            rotation = new Vector3(angle, 0.0f, 0.0f);
                        }
                        break;
                    case SOPAnchor.YPositive:
                    case SOPAnchor.YNegative:
                        {
                            axisA = (((float)random.NextDouble() - 0.5f) * 2) * (range.x / 2);
                            axisC = (((float)random.NextDouble() - 0.5f) * 2) * (range.z / 2);
                            axisB = direction;
                            rotation = new Vector3(0.0f, angle, 0.0f);
                        }
                        break;
                    case SOPAnchor.ZNegative:
                    case SOPAnchor.ZPositive:
                        {
                            axisA = (((float)random.NextDouble() - 0.5f) * 2) * (range.x / 2);
                            axisB = (((float)random.NextDouble() - 0.5f) * 2) * (range.y / 2);
                            axisC = direction;
                            rotation = new Vector3(0.0f, 0.0f, angle);
                        }
                        break;
                }
                // The probe is a full copy used only to read the bounds of its turned collider, so
                // the prefab's own components also run for every probe.
                GameObject probe = GameObject.Instantiate(targetObject.gameObject);
                probe.transform.parent = transform;
                probe.transform.localPosition = new Vector3(axisA, axisB, axisC);
                // Both the probe and the final copy get an extra -90 degree yaw in AABB mode;
                // physics mode adds no such turn.
                probe.transform.localRotation = Quaternion.Euler(rotation + new Vector3(0, -90f, 0));
                // Collider.bounds is a world-axis box enclosing the turned collider, so its size
                // grows with the rotation.
                newBounds = probe.GetComponent<BoxCollider>().bounds;
                // The centre is replaced by the local position, to match the placed objects'
                // centres, which are also read as local positions below.
                newBounds.center = new Vector3(axisA, axisB, axisC);

                GameObject.Destroy(probe);

                // The first object of a run has nothing to hit, so its first position always fits.
                if (addedObjects.Count == 0)
                {
                    fits = true;
                }
                else
                {
                    
                    // fits ends true only if no placed box intersects; the first hit stops the
                    // scan.
                    foreach (GameObject pobj in addedObjects)
                    {
                        placedBounds = pobj.GetComponent<BoxCollider>().bounds;
                        placedBounds.center = pobj.transform.localPosition;
                        if (newBounds.Intersects(placedBounds))
                        {
                            fits = false;
                            break;
                        }
                        else
                        {
                            fits = true;
                        }
                    }
                }
            } while (++tries < positionMaximumTries && !fits);

            // When the loop ends, fits, newBounds and the axis values all belong to the last tried
            // position.
            if (fits)
            {
                spawned = GameObject.Instantiate(targetObject.gameObject);
                spawned.transform.parent = transform;
                // The copy slides from the chosen point toward RandAnchor in steps of 0.01 until
                // the next step would hit a box or pass the range edge. For example, an XNegative
                // object at x = -4 sliding toward minus x stops at once, because -4.01 is less
                // than -4.
                spawned.transform.localPosition = PerformSlideTowards(RandAnchor, new Vector3(axisA, axisB, axisC), range, newBounds, addedObjects, 0.01f);
                spawned.transform.localRotation = Quaternion.Euler(rotation + new Vector3(0, -90f, 0));
                // Recorded so that later picks in this run test against it.
                addedObjects.Add(spawned);
            }
            else
                overallTries++;

        } while (overallTries < objectMaximumTries);

    }

    /*-----------------------------------------------------------*|
    | FUNCTION: PhysicsBasedSpawnObjects() #OPTION 2              |
    |-------------------------------------------------------------|
    | RETURNS: Boolean - Whether an object was added successfully |
    |-------------------------------------------------------------|
    | PARAM #1 - N/A                                              |
    |-------------------------------------------------------------|
    | Randomly spawns objects in specified area.                  |
    | Uses Physics-based Box Overlap to prevent items from        |
    | colliding with one another.                                 |
    |                                                             |
    |*-----------------------------------------------------------*/
    public bool PhysicsBasedSpawnObjects()
    {
        // Physics mode draws from the same per-spawner generator, so its sequence continues from
        // any earlier AABB run.
        if (!rngInit)
        {
            InitRNG();
        }
        int tries = 0;
        float objectProbability;
        List<SpawnableObjectParams> objects;
        SpawnableObjectParams targetObject;

        Vector3 range = spawnArea.size;


        float direction = 0.0f;
        float axisA = 0.0f, axisB = 0.0f, axisC = 0.0f;
        Vector3 rotation = Vector3.zero;

        float angle;
        Vector3 boundsSize = Vector3.zero;
        Bounds newBounds;
        GameObject spawned;
        bool fits = false;



        // Created on the first call and kept across calls; here the list only collects placed
        // copies, and overlap is judged by the physics query, not by this list.
        if (addedObjects == null)
        {
            addedObjects = new List<GameObject>();
        }
        // Unlike AABB mode, neither the spawner's scale nor the 90/270 yaw side swap is applied to
        // range or boundsSize here.
        range = spawnArea.size;


        // Uses the same eligibility rule as AABB mode; with no eligible prefab the method returns
        // false, which FixedUpdate counts as a failure.
        objectProbability = (float)random.NextDouble();
        objects = new List<SpawnableObjectParams>();
        for (int i = 0; i < availableObjects.Length; i++)
        {
            if (availableObjects[i].spawnChance >= objectProbability)
                objects.Add(availableObjects[i]);
        }
        if (objects.Count == 0)
        {
            return false;
        }
        targetObject = objects[random.Next(objects.Count)];

        boundsSize = targetObject.boundingBox.size;

        //Object parent inherit scale multipliers when added.
        boundsSize.x *= targetObject.gameObject.transform.localScale.x;
        boundsSize.y *= targetObject.gameObject.transform.localScale.y;
        boundsSize.z *= targetObject.gameObject.transform.localScale.z;


        //Shrink bounds based on the bounds of the object.
        range -= boundsSize;

        switch (targetObject.anchorPoint)
        {
            case SOPAnchor.XNegative:
                direction = -(range.x / 2);
                break;
            case SOPAnchor.XPositive:
                direction = (range.x / 2);
                break;
            case SOPAnchor.YNegative:
                direction = -(range.y / 2);
                break;
            case SOPAnchor.YPositive:
                direction = (range.y / 2);
                break;
            case SOPAnchor.ZNegative:
                direction = -(range.z / 2);
                break;
            case SOPAnchor.ZPositive:
                direction = (range.z / 2);
                break;
        }

        tries = 0;
        // Each attempt samples a position and rotation exactly as AABB mode does, but tests
        // against the scene through physics.
        do
        {
            angle = (float)random.NextDouble() * targetObject.randomRotationLimit;
            switch (targetObject.anchorPoint)
            {
                case SOPAnchor.XPositive:
                case SOPAnchor.XNegative:
                    {
                        axisB = (((float)random.NextDouble() - 0.5f) * 2) * (range.y / 2);
                        axisC = (((float)random.NextDouble() - 0.5f) * 2) * (range.z / 2);
                        axisA = direction;
                        rotation = new Vector3(angle, 0.0f, 0.0f);
                    }
                    break;
                case SOPAnchor.YPositive:
                case SOPAnchor.YNegative:
                    {
                        axisA = (((float)random.NextDouble() - 0.5f) * 2) * (range.x / 2);
                        axisC = (((float)random.NextDouble() - 0.5f) * 2) * (range.z / 2);
                        axisB = direction;
                        rotation = new Vector3(0.0f, angle, 0.0f);
                    }
                    break;
                case SOPAnchor.ZNegative:
                case SOPAnchor.ZPositive:
                    {
                        axisA = (((float)random.NextDouble() - 0.5f) * 2) * (range.x / 2);
                        axisB = (((float)random.NextDouble() - 0.5f) * 2) * (range.y / 2);
                        axisC = direction;
                        rotation = new Vector3(0.0f, 0.0f, angle);
                    }
                    break;
            }
            GameObject probe = GameObject.Instantiate(targetObject.gameObject);
            probe.transform.parent = transform;
            probe.transform.localPosition = new Vector3(axisA, axisB, axisC);
            // No extra -90 degree yaw here, unlike AABB mode.
            probe.transform.localRotation = Quaternion.Euler(rotation);
            newBounds = probe.GetComponent<BoxCollider>().bounds;
            newBounds.center = new Vector3(axisA, axisB, axisC);
            // The tested box is the object's own size, given as half extents.
            if (Physics.OverlapBox(probe.transform.position, boundsSize * 0.5f, probe.transform.rotation, avoidanceLayer).Length == 0)
            {
                fits = true;
            }
            else
            {
                fits = false;
            }
            GameObject.Destroy(probe);
        } while (++tries < positionMaximumTries && !fits);


        // On success the new copy's collider is what later OverlapBox calls, on following physics
        // steps, will meet.
        if (fits)
        {
            spawned = GameObject.Instantiate(targetObject.gameObject);
            spawned.transform.parent = transform;
            spawned.transform.localPosition = new Vector3(axisA, axisB, axisC);
            // Turned as the tested copy was, relative to the spawner.
            spawned.transform.localRotation = Quaternion.Euler(rotation);
            addedObjects.Add(spawned);
            return true;
        }
        // Reached when all positionMaximumTries positions overlapped something.
        return false;

    }

    /*-----------------------------------------------------------*|
    | FUNCTION: PerformSlideTowards()                             |
    |-------------------------------------------------------------|
    | RETURNS: Vector3                                            |
    |-------------------------------------------------------------|
    | PARAM #1 - (SOPAnchor) Slide Direction                      |
    | PARAM #2 - (Vector3) Bounds Origin                          |
    | PARAM #3 - (Vector3) Spawner Bounds                         |
    | PARAM #4 - (Bounds) Queried Object Bounds                   |
    | PARAM #5 - (List<GameObject>) Contained Objects             |
    |-------------------------------------------------------------|
    | Uses PointContainment reversal tests to determine the       |
    | maximum position along a "slide" motion until point         |
    |                                                             |
    |*-----------------------------------------------------------*/
    public Vector3 PerformSlideTowards(SOPAnchor anchor, Vector3 opos, Vector3 range, Bounds bounds, List<GameObject> addedObjects, float stepSize)
    {
        // Steps origin along the anchor axis by stepSize, testing the box at each point against
        // the placed objects' local centres. It remembers the last point that was clear.
        bool blocked = false;
        Vector3 origin = opos, free = opos;
        do
        {
            // bounds is a struct parameter, so moving its centre leaves the caller's value
            // unchanged.
            bounds.center = new Vector3(origin.x, origin.y, origin.z);
            // With no placed objects, only the range edge stops the slide. For example, starting
            // at x = 1 with range.x 8, XPositive and step 0.01 takes about 300 steps and returns
            // about 4.
            if (addedObjects.Count == 0)
            {
                blocked = false;
            }
            else
            {
                Bounds b;
                foreach (GameObject obj in addedObjects)
                {
                    b = obj.GetComponent<BoxCollider>().bounds;
                    b.center = obj.transform.localPosition;
                    if (bounds.Intersects(b))
                    {
                        blocked = true;
                        break;
                    }
                    else
                    {
                        blocked = false;
                    }


                }
            }

            // If the starting point is already blocked, the loop ends at once and opos is returned
            // unchanged.
            if (!blocked)
            {
                free = origin;
                switch (anchor)
                {
                    case SOPAnchor.XNegative:
                        origin.x -= stepSize;
                        blocked = origin.x < -range.x / 2;
                        break;
                    case SOPAnchor.XPositive:
                        origin.x += stepSize;
                        blocked = origin.x > range.x / 2;
                        break;
                    case SOPAnchor.YNegative:
                        origin.y -= stepSize;
                        blocked = origin.y < -range.y / 2;
                        break;
                    case SOPAnchor.YPositive:
                        origin.y += stepSize;
                        blocked = origin.y > range.y / 2;
                        break;
                    case SOPAnchor.ZNegative:
                        origin.z -= stepSize;
                        blocked = origin.z < -range.z / 2;
                        break;
                    case SOPAnchor.ZPositive:
                        origin.z += stepSize;
                        blocked = origin.z > range.z / 2;
                        break;
                }
            }
        } while (!blocked);

        // The returned point is the last free position, one step before the first that intersects
        // or lies past the edge.
        return free;
    }

    /// <summary>
    /// Destroy takes effect only after the current frame's update, so childCount and the child
    /// indices stay stable and the loop reaches every child. The addedObjects list and the run
    /// state are left as they are.
    /// </summary>
    public void CleanTransform()
    {


        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

    }

    /// <summary>
    /// The finished list is not touched here.
    /// </summary>
    public void OnDisable()
    {
        if (AreaSpawner3D.activeSceneSpawners.Contains(this))
        {
            AreaSpawner3D.activeSceneSpawners.Remove(this);
        }

        if (AreaSpawner3D.idleSceneSpawners.Contains(this))
        {
            AreaSpawner3D.idleSceneSpawners.Remove(this);
        }

    }

    public void Awake()
    {
        AreaSpawner3D.idleSceneSpawners.Add(this);
    }

    /// <summary>
    /// P clears the spawned children, O starts a run through Begin, and N arms one single-step
    /// attempt.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            CleanTransform();
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            Begin();
        }

        // A press is kept until a physics step uses it, even when no step runs in its frame.
        nextStep |= Input.GetKeyDown(KeyCode.N);

    }

    /// <summary>
    /// Runs one physics-mode attempt per physics step while keepTrying is set; only Begin in
    /// non-AABB mode sets it.
    /// </summary>
    public void FixedUpdate()
    {
        if (keepTrying)
        {
            // Passes every step when single-step mode is off; when it is on, it passes only after
            // an N press.
            if ((singleStepDebugMode && nextStep) || !singleStepDebugMode)
            {
                if (!PhysicsBasedSpawnObjects())
                {
                    // failedTries counts failures in a row, and the run stops once the count
                    // exceeds objectMaximumTries. For example, with 10, the eleventh failure in a
                    // row gives 11 > 10 and ends the run.
                    keepTrying = (++failedTries > objectMaximumTries) ? false : true;
                    if (!keepTrying)
                    {
                        AreaSpawner3D.activeSceneSpawners.Remove(this);
                        AreaSpawner3D.finishedSceneSpawners.Add(this);
                        return;
                    }
                }

                else
                {
                    // A success clears the latch and restarts the failure count.
                    nextStep = false;
                    failedTries = 0;
                }
            }
        }
    }

}
