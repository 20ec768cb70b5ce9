/*
 * Shows the shared static score on this object's TextMesh, refreshed every frame.
 */
using UnityEngine;

public class Score : MonoBehaviour
{
    static public int playerScore;

    public void Update()
    {
        gameObject.transform.GetComponent<TextMesh>().text = "Score: " + playerScore;
    }
}
