/*
 * Hub button that shows and toggles the player's movement mode, which is stored as JSON in a
 * settings file. Start picks the file path from the build flag, reads the file, and sets the
 * label, material and teleportActive from it. changeMovement flips the mode, updates the same
 * visuals, and writes the settings back through SaveToJson. ReadFromJson and SaveToJson also read
 * the static build flag set here, so Start must run before they are used.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class playerSettings
{
    public bool directMovment;
    public bool teleportingMovement;
}
public class MovementButton : Interactable {
    SaveToJson saveTo = new SaveToJson();
    public GameObject textObject;
    bool teleportActive;
    public GameObject teleportHand;
    string settingsJson;
    playerSettings settings;
    public VRController playerController;
    string path;
    string jsonString;
    public bool buildIn;
    /// <summary>
    /// Copied from buildIn in Start; when true, the path points under the built player's data
    /// folder instead of the Assets folder.
    /// </summary>
    public static bool build;

    public void Start()
    {

        build = buildIn;
        if (build)
        {
            path = "D3_Data/StreamingAssets/JSONFiles/PlayerSettings.json";
        }
        else
        {
            path = "Assets/StreamingAssets/JSONFiles/PlayerSettings.json";
        }

        jsonString = System.IO.File.ReadAllText(path);
        settings = JsonUtility.FromJson<playerSettings>(jsonString);

        // If the file sets neither flag, the button keeps its scene state and teleportActive stays
        // false.
        if (settings.directMovment == true)
        {
            GetComponent<MeshRenderer>().material = GetComponent<ColorToggle>().GreyMaterial;
            textObject.GetComponent<Text>().text = "Direct Movment ";
            teleportActive = false;
        }
        else if (settings.teleportingMovement == true)
        {
            GetComponent<MeshRenderer>().material = GetComponent<ColorToggle>().PinkMaterial;
            textObject.GetComponent<Text>().text = "Teleporting";
            teleportActive = true;
        }
    }

    public void changeMovement()
    {

        teleportActive = !teleportActive;

        if (teleportActive == true)
        {
            settings.directMovment = false;
            settings.teleportingMovement = true;
            textObject.GetComponent<Text>().text = "Teleporting";
            GetComponent<MeshRenderer>().material = GetComponent<ColorToggle>().PinkMaterial;
            settingsJson = JsonUtility.ToJson(settings);
            saveTo.saveSettings(settingsJson);
        }
        else if (teleportActive == false)
        {
            settings.directMovment = true;
            settings.teleportingMovement = false;
            playerController.enabled = true;

            textObject.GetComponent<Text>().text = "Direct Movment";
            GetComponent<MeshRenderer>().material = GetComponent<ColorToggle>().GreyMaterial;
            settingsJson = JsonUtility.ToJson(settings);
            saveTo.saveSettings(settingsJson);
        }
    }

}
