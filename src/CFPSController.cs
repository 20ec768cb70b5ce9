/*
 * Drives a first-person player with a rigidbody from keyboard and mouse. Update reads input, turns
 * the body and camera, and stores a target velocity. FixedUpdate then applies that velocity along
 * with extra gravity, ladder climbing and footstep sounds. Ground checks combine a raycast, a
 * stairs box and a ladder capsule, and a jump pauses those checks for jmpDelay seconds. With
 * useAdvancedControls on, a pivot also leans until the head sphere meets geometry, and a crouch
 * toggle slides the pivot down by crouchDistance. While pauseMode is set, input is ignored and a
 * grounded player gets no horizontal velocity.
 */
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class CFPSController : MonoBehaviour
{
    /// <summary>
    /// Yaw in degrees, accumulated from horizontal mouse movement.
    /// </summary>
    private float INPUT_XROTATION;
    /// <summary>
    /// Pitch in degrees, accumulated from vertical mouse movement and clamped to -90 to 90 in
    /// InputLook.
    /// </summary>
    private float INPUT_YROTATION;

    public float INPUT_SENSITIVITY;

    public Transform PlayerCamera;
    public Transform FeetTransform;
    public Transform HeadTransform;
    public Collider HeadCollider;
    public bool FreeLook = false;
    private Rigidbody body;

    public float WALK_SPEED;
    public float RUN_SPEED;
    public float JUMP_SPEED;
    public float CLIMB_SPEED;
    public float CLIMB_TOPSPEED_ANGLE = 45f;
    public float CROUCHED_SPEED_SCALE;
    public float GRAVITY;
    public float GROUND_DETECTION_RANGE;
    private float setSpeed;
    private Vector3 INPUT_MOVEMENT;
    private Vector3 currentVelocity, currentDirection;
    private float jmpTimer;
    /// <summary>
    /// Seconds after a jump before ground checks resume in Update.
    /// </summary>
    private float jmpDelay = 0.25f;
    private bool doJmpCheck = true;

    public bool CROUCHING;
    public bool RUNNING;
    public bool CANJUMP;
    public bool JUMPING;

    public LayerMask stairsLayer;
    public LayerMask groundLayer;
    public LayerMask ladderLayer;

    Vector2 latestInput;

    [Header("Advanced FPS Controls")]
    public bool useAdvancedControls;
    public float maxAngle;
    public float crouchSpeed = 0.9f;
    public float leanSpeed = 0.1f;
    public float crouchDistance = 0.3f;
    public KeyCode leanRight, leanLeft, crouch;
    private bool leaningRight = false;
    private bool leaningLeft = false;
    private bool crouching = false;
    private bool crouched = false;
    public Transform pivot;
    private Vector3 pivotStart;
    private float startTime;
    private float equipStartTime;
    private float crouchStartTime;
    private Vector3 realVelocity;
    private bool needStop;
    private bool foundMaxLean;
    private bool pushingAway;
    private bool justJumped;
    public float currentRotationTime;
    private Quaternion currentRot = Quaternion.identity;
    private float currentClimbScale;
    /// <summary>
    /// Radius of the sphere at HeadTransform that stops a lean when it overlaps ground or
    /// BendCheckLayer colliders.
    /// </summary>
    public float HEADSIZE;
    public LayerMask BendCheckLayer;
    /// <summary>
    /// True while no collider in those layers overlaps the head sphere.
    /// </summary>
    public bool canKeepLeaning()
    {
        return Physics.OverlapSphere(HeadTransform.position, HEADSIZE, BendCheckLayer | groundLayer).Length < 1;
    }
    /// <summary>
    /// Set by FixedUpdate after it freezes the body as kinematic; the next FixedUpdate clears it
    /// and makes the body dynamic again.
    /// </summary>
    public bool restore = false;

    private void Awake()
    {
        // The look angles start from the camera's current rotation, so the first frame does not
        // snap; the pitch is wrapped to -180 to 180, so looking up is not clamped to straight down.
        INPUT_XROTATION = PlayerCamera.rotation.eulerAngles.y;
        INPUT_YROTATION = WrapAngle(PlayerCamera.rotation.eulerAngles.x);

        body = transform.GetComponent<Rigidbody>();

        Cursor.lockState = CursorLockMode.Locked;

        source = transform.GetComponent<AudioSource>();
    }
    AudioSource source;
    public AudioClip[] footsteps;

    int lastClipIndex;
    int clipIndex;
    /// <summary>
    /// World distance the player must cover on solid ground between two footstep sounds.
    /// </summary>
    public float stepDistance = 1f;
    Vector3 lastStepPos;

    public bool isPlayerOnStairs()
    {
        // Box of 0.7 by 0.2 by 0.7 units at the feet, turned with the player; any stairs-layer
        // collider inside counts.
        return Physics.OverlapBox(FeetTransform.position, new Vector3(0.35f, 0.1f, 0.35f), transform.rotation, stairsLayer).Length != 0;
    }

    public bool isPlayerOnLadder()
    {
        // Capsule from feet to head with radius 0.37; FixedUpdate also uses it to enable climbing.
        return Physics.OverlapCapsule(FeetTransform.position, HeadTransform.position, 0.37f, ladderLayer).Length != 0;
    }

    public bool isPlayerRaycastGrounded()
    {
        return Physics.Raycast(FeetTransform.position, transform.TransformDirection(Vector3.down), GROUND_DETECTION_RANGE, groundLayer);
    }

    /// <summary>
    /// Ladders count as ground here, so CANJUMP is true on a ladder; IsPlayerOnSolidGround leaves
    /// them out for footstep sounds.
    /// </summary>
    public bool IsPlayerOnGround()
    {
        return isPlayerRaycastGrounded() || isPlayerOnStairs() || isPlayerOnLadder();
    }

    public bool IsPlayerOnSolidGround()
    {
        return isPlayerRaycastGrounded() || isPlayerOnStairs();
    }

    private void Update()
    {
        // After a jump, ground checks are skipped until jmpTimer reaches jmpDelay, about 15 frames
        // at 60 fps, so the floor still under the feet at take-off is not read as a landing.
        if (!doJmpCheck)
        {
            if ((jmpTimer = jmpTimer + Time.deltaTime) >= jmpDelay)
            {
                doJmpCheck = true;
            }
        }
        if (doJmpCheck)
        {
            CANJUMP = IsPlayerOnGround();
            JUMPING = !CANJUMP;
            justJumped = false;
        }

        if (PlayerActionManager.pauseMode == false)
        {
            RUNNING = Input.GetKey(KeyCode.LeftShift);
            CROUCHING = crouched || crouching;

            // In mid-air the input and speed from take-off are kept, so Move holds the same
            // horizontal velocity.
            if (!JUMPING)
            {
                latestInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
                setSpeed = RUNNING ? RUN_SPEED : WALK_SPEED;
                setSpeed = CROUCHING ? setSpeed * CROUCHED_SPEED_SCALE : setSpeed;
            }
            Move(latestInput);
            // CANJUMP is not refreshed during the post-jump delay and may still be true, so
            // justJumped is what blocks a second jump until the delay ends.
            if (Input.GetKeyDown(KeyCode.Space) && !justJumped)
            {
                Jump();
            }

            InputLook(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")); 

            // In FreeLook the camera takes both angles directly; otherwise the body gets the yaw
            // and the camera copies the body's yaw together with the pitch.
            if (FreeLook)
            {
                PlayerCamera.rotation = Quaternion.Euler(INPUT_YROTATION, INPUT_XROTATION, 0);
            }
            else
            {
                transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, INPUT_XROTATION, 0);
                PlayerCamera.rotation = Quaternion.Euler(INPUT_YROTATION, transform.rotation.eulerAngles.y, 0);
            }
            if (useAdvancedControls == true)
            {
                // With no lean key held, or with the head blocked, the pivot eases back upright;
                // the first blocked frame restarts the lerp time from zero.
                if ((!leaningLeft && !leaningRight) || !canKeepLeaning())
                {
                    if (!canKeepLeaning() && !needStop)
                    {
                        needStop = true;
                        currentRotationTime = 0f;
                    }
                    // currentRotationTime grows by leanSpeed each frame, so with a leanSpeed of
                    // 0.1 the lerp factor reaches 1 after ten frames.
                    pivot.localRotation = Quaternion.Lerp(pivot.localRotation, Quaternion.identity, currentRotationTime += leanSpeed);
                    needStop = canKeepLeaning();
                }
                // The pivot's rest position is captured on the first advanced-controls frame,
                // while pivotStart is still zero.
                if (pivotStart == Vector3.zero) { pivotStart = pivot.localPosition; }
                if (Input.GetKeyDown(leanLeft))
                {
                    currentRotationTime = 0f;
                    leaningLeft = true;
                }
                if (leaningLeft == true && canKeepLeaning())
                {
                    // foundMaxLean stops the lean as soon as the head sphere first touches
                    // something, and it is cleared when the key is released.
                    if (!foundMaxLean)
                        pivot.localRotation = Quaternion.Lerp(pivot.localRotation, Quaternion.Euler(0, 0, maxAngle), currentRotationTime += leanSpeed);
                    if (!canKeepLeaning())
                    {
                        foundMaxLean = true;
                    }
                }
                if (Input.GetKeyUp(leanLeft))
                {
                    leaningLeft = false;
                    foundMaxLean = false;
                    currentRotationTime = 0f;
                }
                if (Input.GetKeyDown(leanRight))
                {
                    currentRotationTime = 0f;
                    leaningRight = true;
                }
                if (leaningRight == true && canKeepLeaning())
                {
                    if (!foundMaxLean)
                        pivot.localRotation = Quaternion.Lerp(pivot.localRotation, Quaternion.Euler(0, 0, -maxAngle), currentRotationTime += leanSpeed);
                    if (!canKeepLeaning())
                    {
                        foundMaxLean = true;
                    }
                }
                if (Input.GetKeyUp(leanRight))
                {
                    leaningRight = false;
                    foundMaxLean = false;
                    currentRotationTime = 0f;
                }
                // A crouch press is ignored while the pivot is still moving; each accepted press
                // flips the crouched state, and the head collider stays off while crouched.
                if (Input.GetKeyDown(crouch) && crouching == false)
                {
                    crouched = !crouched;
                    crouching = true;
                    crouchStartTime = Time.time;
                    HeadCollider.enabled = !crouched;
                }
                if (crouching == true)
                {
                    if (crouched == true)
                    {
                        // The lerp factor grows with time since the press, so with a crouchSpeed
                        // of 0.9 the move takes about 1.1 seconds; crouching ends once the
                        // distance to the target reads zero.
                        if (Vector3.Distance(pivot.localPosition, pivotStart - new Vector3(0.0f, crouchDistance, 0.0f)) != 0)
                            pivot.localPosition = Vector3.Lerp(pivotStart, pivotStart - new Vector3(0.0f, crouchDistance, 0.0f), (Time.time - crouchStartTime) * crouchSpeed);
                        else
                            crouching = false;
                    }
                    else
                    {
                        if (Vector3.Distance(pivotStart, pivot.localPosition) != 0)
                            pivot.localPosition = Vector3.Lerp(pivotStart - new Vector3(0.0f, crouchDistance, 0.0f), pivotStart, (Time.time - crouchStartTime) * crouchSpeed);
                        else
                            crouching = false;
                    }
                }

            }
        }
        else
        {
            // While paused, look input is zeroed, and a grounded player is given zero horizontal
            // velocity.
            InputLook(0, 0);
            if (CANJUMP)
            {
                Move(new Vector2(0, 0));
            }
        }
    }
    /// <summary>
    /// Adds scaled mouse deltas to yaw and pitch; mouse Y is inverted, and pitch is clamped so the
    /// view cannot pass straight up or straight down.
    /// </summary>
    void InputLook(float dx, float dy)
    {
        INPUT_XROTATION += dx * INPUT_SENSITIVITY;
        INPUT_YROTATION += -dy * INPUT_SENSITIVITY;
        if (INPUT_YROTATION > 90) { INPUT_YROTATION = 90; };
        if (INPUT_YROTATION < -90) { INPUT_YROTATION = -90; };
    }

    void Move(Vector2 direction)
    {
        // Clamping keeps diagonal input from exceeding setSpeed; for example, (1, 1) becomes about
        // (0.71, 0.71).
        direction = Vector2.ClampMagnitude(direction, 1);
        transform.eulerAngles = new Vector3(0, INPUT_XROTATION, 0);

        // The -100 vertical term has no effect, because FixedUpdate uses only x and z and keeps
        // the body's own vertical velocity.
        currentDirection = new Vector3(direction.x * setSpeed, -100, direction.y * setSpeed);
        currentDirection = transform.TransformDirection(currentDirection);
        currentVelocity = currentDirection;
    }
    void Jump()
    {
        if (CANJUMP)
        {
            currentDirection = new Vector3(0, JUMP_SPEED, 0);

            currentDirection = transform.TransformDirection(currentDirection);

            // VelocityChange adds JUMP_SPEED upward at once, regardless of mass.
            body.AddForce(currentDirection, ForceMode.VelocityChange);
            JUMPING = true;
            justJumped = true;
            doJmpCheck = false;
            jmpTimer = 0;
        }
    }
    void FixedUpdate()
    {
        if (restore == true)
        {
            body.isKinematic = restore = false;
        }
        // Extra downward acceleration of GRAVITY is added whenever the player is not grounded.
        if (!CANJUMP)
        {
            body.AddForce(new Vector3(0, -GRAVITY, 0), ForceMode.Acceleration);
        }
        body.velocity = new Vector3(currentVelocity.x, body.velocity.y, currentVelocity.z);
        // On the ground the vertical velocity is zeroed. If input has stopped but the body still
        // moves, it is made kinematic for one physics step to stop the slide, and restore undoes
        // that on the next step.
        if (CANJUMP && !JUMPING)
        {
            body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
            if (body.GetRelativePointVelocity(Vector3.zero).magnitude > 0 && currentVelocity.x == 0 && currentVelocity.z == 0)
            {
                body.isKinematic = true;
                restore = true;
                body.velocity = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }

        //Very experimental climbing
        if (isPlayerOnLadder() && !JUMPING)
        {
            // Climb scale comes from camera pitch: looking up gives a positive value and looking
            // down a negative one; for example, a pitch of -22.5 with CLIMB_TOPSPEED_ANGLE at 45
            // gives 0.5.
            currentClimbScale = -WrapAngle(PlayerCamera.localEulerAngles.x) / CLIMB_TOPSPEED_ANGLE;

            currentClimbScale = Mathf.Clamp(currentClimbScale, -1f, 1f);

            // Climbing downward is applied only when the raycast finds no ground below, so
            // downward climbing stops at the floor.
            if (currentClimbScale >= 0f || !isPlayerRaycastGrounded())
                body.velocity = new Vector3(body.velocity.x, latestInput.y * CLIMB_SPEED * currentClimbScale, body.velocity.z);
        }
        if (IsPlayerOnSolidGround())
            if (Vector3.Distance(lastStepPos, transform.position) > stepDistance)
            {
                source.Stop();
                // With three or more clips the same clip never plays twice in a row; with fewer
                // clips, repeats are allowed, which avoids an endless loop when only one clip
                // exists.
                if (footsteps.Length >= 3)
                {
                    do
                    {
                        clipIndex = Random.Range(0, footsteps.Length);
                    } while (lastClipIndex == clipIndex);
                    lastClipIndex = clipIndex;
                }
                else
                {
                    clipIndex = Random.Range(0, footsteps.Length);
                }
                source.clip = footsteps[clipIndex];

                source.Play();
                lastStepPos = transform.position;
            }
    }
    /// <summary>
    /// For the 0 to 360 angles Unity reports, this returns -180 to 180; for example, 350 becomes
    /// -10.
    /// </summary>
    float WrapAngle(float angle)
    {
        angle %= 360;
        if (angle > 180)
            return angle - 360;

        return angle;
    }
}
