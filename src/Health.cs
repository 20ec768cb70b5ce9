using UnityEngine;

public class Health : MonoBehaviour
{
    public VRController Player;

    // Update is called once per frame
    public void Update()
    {
        // Rewrites the TextMesh from Player.playerHealth every frame.
        gameObject.transform.GetComponent<TextMesh>().text = "Health: " + Player.playerHealth;
    }
}
