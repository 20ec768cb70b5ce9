using UnityEngine;

public class Laser : MonoBehaviour
{
    public LineRenderer laserLineRenderer;
    public float laserWidth = 0.1f;
    public float laserMaxLength = 5f;
    
    public bool hitInteractable;
    public RaycastHit hitOut;
    public Valve.VR.SteamVR_Action_Boolean m_PickUpRay = null;
    private Valve.VR.SteamVR_Behaviour_Pose m_Pose = null;
    
    public Material Red;
    public Material Interact;
    
    void Awake()
    {
        m_Pose = GetComponent<Valve.VR.SteamVR_Behaviour_Pose>();
    }

    void Start()
    {
        // Both points start at the origin so nothing shows before the first trigger press.
        Vector3[] initLaserPositions = new Vector3[2] { Vector3.zero, Vector3.zero };
        laserLineRenderer.SetPositions(initLaserPositions);
        laserLineRenderer.SetWidth(laserWidth, laserWidth);
    }

    void Update()
    {
        //if the trigger is pressed
        if (m_PickUpRay.GetState(m_Pose.inputSource)) 
        {
            //turn the line on and shoot it out in the direction the controller is facing
            ShootLaserFromTargetPosition(transform.position, transform.forward, laserMaxLength);
            laserLineRenderer.enabled = true;
            laserLineRenderer.material = Red;
            hitInteractable = false;
            
            //draw a ray that goes from the controller, looking for objects within the laser's length
            RaycastHit hit;
            // Casts along the same ray as the drawn beam. Highlights only colliders on layer 8
            // that are not named "Slot".
            if (Physics.Raycast(new Ray(transform.position, transform.forward), out hit, laserMaxLength))
            {
                //if the object is an interactable, change the laser material
                if (hit.collider.gameObject.layer == 8 && hit.collider.gameObject.name != "Slot")
                {
                    laserLineRenderer.material = Interact;
                    hitInteractable = true;
                    // hitOut keeps the last qualifying hit and is not cleared on release; only
                    // hitInteractable is reset.
                    hitOut = hit;
                }
            }
        }
        else
        {
            //turn laser off
            laserLineRenderer.enabled = false;
            laserLineRenderer.material = Red;
            hitInteractable = false;
        }
    }
    
    //draw the ray
    void ShootLaserFromTargetPosition(Vector3 targetPosition, Vector3 direction, float length)
    {
        Ray ray = new Ray(targetPosition, direction);
        RaycastHit raycastHit;
        // Without a hit the beam ends at full length, e.g. 5 units ahead of the controller.
        Vector3 endPosition = targetPosition + (length * direction);

        if (Physics.Raycast(ray, out raycastHit, length))
        {
            // A hit shortens the beam so it stops at the surface.
            endPosition = raycastHit.point;
        }

        laserLineRenderer.SetPosition(0, targetPosition);
        laserLineRenderer.SetPosition(1, endPosition);
    }
}
