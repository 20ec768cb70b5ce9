/*
 * Draws a laser from the controller while a SteamVR boolean action is held, and hides it
 * otherwise. On each frame with the action held, ShootLaserFromTargetPosition sets the two line
 * points, ending at the first hit or at laserMaxLength. A second raycast along the same ray then
 * switches the material to Interact when the hit object is tagged Interactable. Awake must find
 * the pose before Update reads its input source.
 */
using UnityEngine;
using UnityEngine.UI;

public class LaserScript : MonoBehaviour
{
    public LineRenderer laserLineRenderer;
    public float laserWidth = 0.1f;
    public float laserMaxLength = 5f;
    public Valve.VR.SteamVR_Action_Boolean m_PickUpRay = null;
    private Valve.VR.SteamVR_Behaviour_Pose m_Pose = null;
    
    public Material Red;
    public Material Interact;
    
    void Awake()
    {
        m_Pose = GetComponent<Valve.VR.SteamVR_Behaviour_Pose>();
    }

    // Start is called before the first frame update
    void Start()
    {
        Vector3[] initLaserPositions = new Vector3[2] { Vector3.zero, Vector3.zero };
        laserLineRenderer.SetPositions(initLaserPositions);
        laserLineRenderer.SetWidth(laserWidth, laserWidth);
    }

    // Update is called once per frame
    void Update()
    {
        if(m_PickUpRay.GetState(m_Pose.inputSource))
        {
            ShootLaserFromTargetPosition(transform.position, transform.forward, laserMaxLength);
            laserLineRenderer.enabled = true;
            // Resetting to Red every frame means the Interact material lasts only while the ray
            // keeps hitting an Interactable.
            laserLineRenderer.material = Red;
            RaycastHit hit;
            if (Physics.Raycast(new Ray(transform.position, transform.forward), out hit, laserMaxLength))
            {
                
                if (hit.transform.CompareTag("Interactable"))
                {
                    laserLineRenderer.material = Interact;
                }
            }
        }
        else
        {
            laserLineRenderer.enabled = false;
            laserLineRenderer.material = Red;
        }
    }

    void ShootLaserFromTargetPosition(Vector3 targetPosition, Vector3 direction, float length)
    {
        Ray ray = new Ray(targetPosition, direction);
        RaycastHit raycastHit;
        // This is the end point when nothing is hit: with length 5 and a unit forward vector, the
        // line ends 5 m out.
        Vector3 endPosition = targetPosition + (length * direction);

        if (Physics.Raycast(ray, out raycastHit, length))
        {
            endPosition = raycastHit.point;
        }

        laserLineRenderer.SetPosition(0, targetPosition);
        laserLineRenderer.SetPosition(1, endPosition);
    }
}
