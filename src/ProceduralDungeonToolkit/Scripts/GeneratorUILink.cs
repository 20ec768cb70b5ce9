using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// Drives the menu, play and death canvases for the DungeonGenerator on the same GameObject.
    /// Update polls the static kill flag every frame.
    /// </summary>
    public class GeneratorUILink : MonoBehaviour
    {
        public GameObject mainMenuCanvas;
        public GameObject playModeCanvas;
        public GameObject deathCanvas;
        public GameObject mainMenuCamera;
        public InputField seedField;
        public Slider progress;
        public Text progressInfo;

        /// <summary>
        /// Static so any script can set it without a reference. It stays set until ExitToMainMenu
        /// clears it, so PlayerDied runs again every frame until then.
        /// </summary>
        public static bool PlayerKilledFlag = false;

        // Check seed field for out of bounds values
        void Update()
        {
            // A lone "-" is skipped because it cannot be parsed while a negative seed is still
            // being typed.
            if (!(String.IsNullOrEmpty(seedField.text)) && seedField.text != "-")
            {
                // Parsing as double reads out-of-range input without int overflow, and holds the
                // int limits exactly, so "2147483648" is rewritten to 2147483647.
                double inp = double.Parse(seedField.text);
                if(inp > Int32.MaxValue)
                {
                    seedField.text = Int32.MaxValue.ToString();
                }
                else if(inp < Int32.MinValue)
                {
                    seedField.text = Int32.MinValue.ToString();
                }
            }

            if(GetComponent<DungeonGenerator>().generationCompleted && !PlayerKilledFlag)
                mainMenuCamera.SetActive(false);

            if (PlayerKilledFlag)
                PlayerDied();
        }

        public void ExitToMainMenu()
        {
            mainMenuCamera.SetActive(true);
            mainMenuCanvas.SetActive(true);
            playModeCanvas.SetActive(false);
            deathCanvas.SetActive(false);
            GetComponent<DungeonGenerator>().player.SetActive(false);

            GetComponent<DungeonGenerator>().RemoveGeneratedMapAndReset();

            PlayerKilledFlag = false;

        }

        public void PlayerDied()
        {
            GetComponent<DungeonGenerator>().player.SetActive(false);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            playModeCanvas.SetActive(false);
            mainMenuCamera.SetActive(true); // game cam is main menu cam, with the way the scene is currently setup
            mainMenuCanvas.SetActive(false);
            deathCanvas.SetActive(true); // game ui
        }
    }
}
