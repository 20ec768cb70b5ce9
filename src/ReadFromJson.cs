/*
 * Reads the movement settings file at the path chosen by MovementButton's static build flag, so
 * that flag must be set first, then copies the two movement flags out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

/// <summary>
/// Loads the saved movement choice into dirMovment and teleMovment when loadSettings is called.
/// </summary>
public class ReadFromJson : MonoBehaviour
{
    public object jsonInfoObject;
    string path;
    string jsonString;
    public bool dirMovment;
    public bool teleMovment;
    public bool build;
    /// <summary>
    /// Mirrors the fields written from MovementButton's settings; JsonUtility matches fields by
    /// name, so these names must stay the same.
    /// </summary>
    [System.Serializable]
    public class playerSettings
    {
        public bool directMovment;
        public bool teleportingMovement;
    }

    public void loadSettings()
    {
        if (MovementButton.build)
        {
            path = "D3_Data/StreamingAssets/JSONFiles/PlayerSettings.json";
        }
        else
        {
            path = "Assets/StreamingAssets/JSONFiles/PlayerSettings.json";
        }

        jsonString = File.ReadAllText(path);

        playerSettings settings = JsonUtility.FromJson<playerSettings>(jsonString);

        dirMovment = settings.directMovment;
        teleMovment = settings.teleportingMovement;
    }

}
