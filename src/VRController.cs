/*
 * Moves a SteamVR player rig either by thumbstick or by handing control to a teleporter, based on
 * settings reloaded every frame from a ReadFromJson component. In stick mode it fits the
 * CharacterController to the head, moves in the stick direction relative to head yaw, snap-turns,
 * disables the teleporter once and samples the light level every 100 ms. In teleport mode it
 * enables the teleporter and disables itself. Contact with an attacking Bad Guy costs one health,
 * and at zero both hands stop interacting and scene index 2 loads.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valve.VR;
using Debug = UnityEngine.Debug;

public class VRController : MonoBehaviour
{
    public SteamVR_Action_Boolean m_RotateLeftPress = null;
    public SteamVR_Action_Boolean m_RotateRightPress = null;
    public SteamVR_Action_Vector2 m_MoveValue = null;
    public float m_RotateIncrement = 90f;
    public float m_Sensitivity = 0.1f;
    public float m_MaxSpeed = 1f;
    public int playerHealth = 10;

    public Hand Lefthand;
    public Hand Righthand;
    private float m_Speed = 0.0f;
    /// <summary>
    /// This flag limits damage to one point per trigger contact, and any trigger exit clears it.
    /// </summary>
    private bool hit = false;
    private ReadFromJson info;
    public static bool isActive = true;

    public GameObject teleportHand;

    private CharacterController m_CharacterController = null;
    private Transform m_CameraRig = null;
    private Transform m_Head = null;
    private bool teleporterDisabled = false;

    // Light Detection
    private float playerLightLevel;
    /// <summary>
    /// Accumulates milliseconds since the last light sample.
    /// </summary>
    private float lightLevelTimer;
    private const float lightLevelDelay = 100; // In milli-seconds

    private void Awake()
    {
        m_CharacterController = GetComponent<CharacterController>();
    }

    private void Start()
    {
        info = gameObject.AddComponent<ReadFromJson>();
        info.loadSettings();
        m_CameraRig = SteamVR_Render.Top().origin;
        m_Head = SteamVR_Render.Top().head;
        
    }

    private void Update()
    {
        // LoadScene does not return from Update, so the rest of this frame still runs.
        if (playerHealth <= 0)
        {
            Lefthand.StopInteraction();
            Righthand.StopInteraction();
            SceneManager.LoadScene(2);
        }
        
        info.loadSettings();
        if (info.dirMovment == true)
        {
            HandleHeight();
            CalculateMovement();
            SnapRotation();
            if (teleporterDisabled == false)
            {
                teleportHand.GetComponent<Teleporter>().enabled = false;
                teleporterDisabled = true;
            }

            // Calculate the player's current light level every 100 milli-seconds...
            lightLevelTimer += Time.deltaTime * 1000;
            if (lightLevelTimer >= lightLevelDelay)
            {
                lightLevelTimer = 0;
                playerLightLevel = LightLevelChecker.computeLightLevel();
            }
        }
        else if (info.teleMovment == true)
        {
            HandleHeight();
            teleportHand.GetComponent<Teleporter>().enabled = true;
            // Disabling this component stops its Update, so nothing here switches back to stick
            // movement afterwards.
            this.enabled = false;
        }
    }

    private void HandleHeight()
    {
        //Get the head position relative to the room play area clamped between 1-2 meters tall
        float headHeight = Mathf.Clamp(m_Head.localPosition.y, 1, 2);
        // A head at 1.7 m gives a height of 1.7, while a head at 0.8 m keeps the capsule at 1 m.
        m_CharacterController.height = headHeight;

        //Cut in half
        Vector3 newCenter = Vector3.zero;
        newCenter.y = m_CharacterController.height / 2;
        // Half the height plus skinWidth lifts the capsule bottom skinWidth above the rig origin;
        // height 1.7 with skin 0.08 puts the center at 0.93.
        newCenter.y += m_CharacterController.skinWidth;

        //Move with head
        newCenter.x = m_Head.localPosition.x;
        newCenter.z = m_Head.localPosition.z;

        m_CharacterController.center = newCenter;
    }

    private void CalculateMovement()
    {
        //Figure out move direction
        Quaternion orientation = CalculateOrientation();
        Vector3 movement = Vector3.zero;

        // Speed resets when the stick is centered, then grows each frame by magnitude times
        // sensitivity up to m_MaxSpeed. At full tilt with 0.1 and a maximum of 1, top speed comes
        // in 10 frames.
        if (m_MoveValue.axis.magnitude == 0)
        {
            m_Speed = 0;
        }

        m_Speed += m_MoveValue.axis.magnitude * m_Sensitivity;
        m_Speed = Mathf.Clamp(m_Speed, -m_MaxSpeed, m_MaxSpeed);
        movement += orientation * (m_Speed * Vector3.forward);
        
        m_CharacterController.Move(movement * Time.deltaTime);
    }

    private Quaternion CalculateOrientation()
    {
        // Atan2(x, y) measures the stick angle clockwise from straight up, so stick right gives 90
        // degrees. Adding that to head yaw makes pushing right move to the right of where the
        // player looks.
        float rotation = Mathf.Atan2(m_MoveValue.axis.x, m_MoveValue.axis.y);
        rotation *= Mathf.Rad2Deg;

        Vector3 orientationEuler = new Vector3(0, m_Head.eulerAngles.y + rotation, 0);
        return Quaternion.Euler(orientationEuler);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Bad Guy") && hit == false)
        {
            // Damage counts only while the parent's Animation plays its Attack clip.
            if (other.transform.parent.gameObject.GetComponent<Animation>().IsPlaying("Attack"))
            {
                playerHealth -= 1;
                print("PlayerHealth: " + playerHealth);
                hit = true;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        hit = false;
    }

    private void SnapRotation()
    {
        float snapValue = 0f;

        // Both snaps read the right-hand controller; if both are pressed in one frame, the right
        // snap wins because it is checked second.
        if (m_RotateLeftPress.GetStateDown(SteamVR_Input_Sources.RightHand))
        {
            snapValue = -Mathf.Abs(m_RotateIncrement);
        }

        if (m_RotateRightPress.GetStateDown(SteamVR_Input_Sources.RightHand))
        {
            snapValue = Mathf.Abs(m_RotateIncrement);
        }

        // Turning about the head position keeps the viewpoint fixed; with no press, snapValue is 0
        // and nothing turns.
        transform.RotateAround(m_Head.position, Vector3.up, snapValue);
    }
}
