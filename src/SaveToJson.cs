/*
 * Overwrites the movement settings file with the given JSON text, using the same build-dependent
 * path as the readers; FileMode.Create truncates any existing file.
 */
using UnityEngine;
using System.IO;

public class SaveToJson : MonoBehaviour
{
    public void saveSettings(string Settings)
    {
        string savePath = null;
        if (MovementButton.build)
        {
            savePath = "D3_Data/StreamingAssets/JSONFiles/PlayerSettings.json";
        }
        else
        {
            savePath = "Assets/StreamingAssets/JSONFiles/PlayerSettings.json";
        }
        string newJson = Settings.ToString();
        using (FileStream fs = new FileStream(savePath, FileMode.Create))
        {
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(newJson);
            }
            fs.Close();
        }

    }
}
