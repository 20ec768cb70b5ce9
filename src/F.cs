using UnityEngine;

/// <summary>
/// Moves forward at movmentSpeed units per second and destroys itself on entering any trigger.
/// </summary>
public class F : MonoBehaviour
{
    public int movmentSpeed;
    // Update is called once per frame
    void Update()
    {
        transform.position += transform.forward * Time.deltaTime * movmentSpeed;
    }

    private void OnTriggerEnter(Collider other)
    {
        Destroy(this.gameObject);
    }
}
