using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Hand trigger for the death scene. It tracks touched interactables and the current button, and
/// acts on that button when TryInteraction is called.
/// </summary>
public class DieController : MonoBehaviour {

    /// Interactables the hand is in contact with
    public List<Interactable> contactInteractables = new List<Interactable>();
    bool inButton;
    GameObject buttonObject;



    /// <summary>
    /// Called when a Collider other enters the trigger.
    /// </summary>
    /// <param name="other">The other Collider involved in this collision.</param>
    private void OnTriggerEnter(Collider other)
    {
        // Only one button is remembered. Entering a second button replaces the first, and leaving
        // either one clears it.
        if (other.gameObject.transform.tag == "Button")
        {
            inButton = true;
            buttonObject = other.gameObject;
        }
        // Every entering collider is added, as null when it has no Interactable. Each exit removes
        // one matching entry.
        AddInteractable(other.gameObject);
    }

    /// <summary>
    /// Adds Interactables to list
    /// </summary>
    /// <param name="newObject"></param>
    void AddInteractable(GameObject newObject)
    {
        Interactable inter = newObject.GetComponent<Interactable>();
        contactInteractables.Add(inter);
    }

    /// <summary>
    /// OnTriggerExit is called when the Collider other has stopped touching the trigger.
    /// </summary>
    /// <param name="other">The other Collider involved in this collision.</param>
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.transform.tag == "Button")
        {
            inButton = false;
            buttonObject = null;
        }

        RemoveInteractable(other.gameObject);
    }

    /// <summary>
    /// Removes Interactable from list
    /// </summary>
    /// <param name="newObject"></param>
    void RemoveInteractable(GameObject newObject)
    {
        Interactable inter = newObject.GetComponent<Interactable>();
        contactInteractables.Remove(inter);
    }
    public void TryInteraction()
    {
        if (inButton)
        {
            // Buttons are matched by GameObject name, so renaming one in the scene disconnects it.
            if (buttonObject.name == "Quit Button")
            {
                Application.Quit();
            }
            if (buttonObject.name == "Restart Button")
            {
                buttonObject.GetComponent<ColorToggle>().ToggleColor();
                // Loads scene index 0 from the build settings.
                SceneManager.LoadScene(0);
            }
        }
    }
}
