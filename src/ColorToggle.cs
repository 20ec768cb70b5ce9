/*
 * Switches the mesh between the pink and grey materials on each call; the first call picks pink
 * because isPink starts as false.
 */
using UnityEngine;

public class ColorToggle : MonoBehaviour
{
    public Material PinkMaterial;
    public Material GreyMaterial;
    private bool isPink;

    public void ToggleColor()
    {
        MeshRenderer mesh = GetComponent<MeshRenderer>();
        isPink = !isPink;

        if (isPink)
        {
            mesh.material = PinkMaterial;
        }
        else
        {
            mesh.material = GreyMaterial;
        }
    }
    
}
