/*
 * Handles the player's per-frame input and the interaction prompt. Interactive objects register
 * themselves in the current* fields and write their prompt text into promptCollection. On F, this
 * script calls the first registered object's action, then passes the object to mplink when
 * networkedMode is on. Item spawners take precedence and are fed from itemQueue one at a time.
 * Other keys request regeneration and toggle the lamp, HUD, map and pause menu, and a timer
 * refreshes the light level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Scripts;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class PlayerActionManager : MonoBehaviour
    {
        public GameObject LampObject;
        public bool LampActive = true;
        public DoorOpener currentDoor;
        public InteractiveTorch currentTorch = null;
        public InteractiveLamp currentLamp = null;
        public ToggleLever currentLever = null;
        public LootableChest currentChest = null;
        /// <summary>
        /// rst is true once the spawner prompt has been cleared, so the clear runs once rather than
        /// every frame.
        /// </summary>
        public bool rst = true;
        public bool set = false;

        public GameObject promptObj;
        public GameObject canvas;
        public GameObject mapImage;
        public GameObject playMode;
        public GameObject pauseMenu;
        private float playerLightLevel = 0;

        private float lightLevelTimer = 0f;
        private const float lightLevelDelay = 100f;

        Text currentPrompt;

        public CustomItemSpawner currentSpawner = null;

        public List<CustomItemSpawner> itemQueue = null;

        public static bool pauseMode;

        public static bool networkedMode;

        public GeneratorMPLink mplink;

        public GeneratorUILink uilink;

        /// <summary>
        /// Holds one slot per object type, indexed by the ObjectTypeFlags byte. Each object writes
        /// its own text, so leaving one object's range does not wipe another object's prompt. A
        /// type value of 10 or more would throw.
        /// </summary>
        public string[] promptCollection;

        private bool lastMode;

        public bool hasPauseMenu;

        private void Awake()
        {
            promptCollection = new string[10];
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyUp(KeyCode.G))
            {
                DungeonGenerator.RegenerateRequest = true;
            }
            // UpdatePrompt leaves the text alone while a spawner is current, so the pickup prompt
            // set below stays.
            UpdatePrompt();
            // Chests and lamps do not block this branch, so a queued spawner can become current
            // while a chest is in range.
            if (currentDoor == null && currentLever == null && currentTorch == null)
            {
                if (currentSpawner != null)
                {
                    currentPrompt.text = "(F) - Pick up " + currentSpawner.spawnedItemSettings.type;
                    rst = false;
                    set = true;
                    
                }
                else if (itemQueue.Count > 0){
                    // itemQueue is read without a null check, so it must be assigned before the
                    // first frame. The spawner taken here shows its prompt on the next frame.
                    currentSpawner = itemQueue[0];
                    itemQueue.RemoveAt(0);
                }
                else if (!rst)
                {
                    currentPrompt.text = "";
                    rst = true;
                    set = false;
                } 
            }

            if (Input.GetKeyUp(KeyCode.F))
            {
                // Checks run in priority order: spawner, door, torch, lever, chest, lamp. One
                // press acts only on the first of these that is set.
                if (currentSpawner != null)
                {
                    currentSpawner.ItemPickedUp();
                    if (networkedMode)
                    {
                        mplink.PerformNetworkedAction(currentSpawner);
                    }
                    // After a pickup, the next queued spawner becomes current.
                    if (itemQueue.Count != 0)
                    {
                        currentSpawner = itemQueue[0];
                        itemQueue.RemoveAt(0);
                        set = false;
                    }
                } else if (currentDoor != null)
                {
                    // The local change happens before mplink is called.
                    if (currentDoor.IsOpen)
                    {
                        currentDoor.CloseDoor();
                        if (networkedMode)
                        {
                            mplink.PerformNetworkedAction(currentDoor);
                        }
                    }
                    else
                    {
                        currentDoor.OpenDoor();
                        if (networkedMode)
                        {
                            mplink.PerformNetworkedAction(currentDoor);
                        }
                    }
                } else if (currentTorch != null)
                {
                    currentTorch.ToggleTorch();
                    if (networkedMode)
                    {
                        mplink.PerformNetworkedAction(currentTorch);
                    }
                } else if (currentLever != null)
                {
                    currentLever.Toggle();
                    if (networkedMode)
                    {
                        mplink.PerformNetworkedAction(currentLever);
                    }
                }
                else if (currentChest != null)
                {
                    currentChest.OpenClose();
                    if (networkedMode)
                    {
                        mplink.PerformNetworkedAction(currentChest);
                    }
                }
                else if (currentLamp != null)
                {
                    currentLamp.ToggleLamp();
                    if (networkedMode)
                    {
                        mplink.PerformNetworkedAction(currentLamp);
                    }
                }
            }

            if (Input.GetKeyUp(KeyCode.L))
            {
                LampObject.SetActive(!LampObject.activeSelf);
                LampActive = LampObject.activeSelf;
            }

            if (Input.GetKeyUp(KeyCode.H))
            {
                canvas.SetActive(!canvas.activeSelf);
            }

            if (Input.GetKeyUp(KeyCode.M))
            {
                mapImage.SetActive(!mapImage.activeSelf);
            }

            if (Input.GetKeyUp(KeyCode.Escape) && hasPauseMenu)
            {
                SetPauseMode(!pauseMode, true);
            }

            // The timer counts milliseconds. At 60 frames a second, each frame adds about 16.7, so
            // the light level is recomputed every sixth frame, and any remainder is dropped on
            // reset.
            if ((lightLevelTimer += Time.deltaTime * 1000f) >= lightLevelDelay) {
                lightLevelTimer = 0f;
                playerLightLevel = LightLevelChecker.computeLightLevel ();
            }
        }

        /// <summary>
        /// With gameStarted false, both the pause menu and the play UI are hidden. The cursor is
        /// freed and shown only while paused.
        /// </summary>
        public void SetPauseMode(bool mode, bool gameStarted)
        {
            pauseMode = mode;
            pauseMenu.SetActive(pauseMode && gameStarted);
            playMode.SetActive(!pauseMode && gameStarted);
            Cursor.lockState = pauseMode ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = pauseMode;
            lastMode = mode;
        }

        // Start is called before the first frame update
        void Start()
        {
            currentPrompt = promptObj.GetComponent<Text>();
        }

        public void ChangePromptText(string text, byte type)
        {
            promptCollection[type] = text;
        }

        public void UpdatePrompt()
        {
            // While a spawner is current, its pickup prompt, set in Update, is kept.
            if (currentSpawner != null) return;
            // Uses the same priority as the F key handling, so the prompt shown matches the object
            // that F will act on.
            if (currentDoor != null) {currentPrompt.text = promptCollection[ObjectTypeFlags.Door];}
            else if (currentTorch != null) {currentPrompt.text = promptCollection[ObjectTypeFlags.Torch];}
            else if (currentLever != null) {currentPrompt.text = promptCollection[ObjectTypeFlags.Switch];}
            else if (currentChest != null) {currentPrompt.text = promptCollection[ObjectTypeFlags.LootChest];}
            else if (currentLamp != null) {currentPrompt.text = promptCollection[ObjectTypeFlags.Lamp];}
            else{currentPrompt.text = "";}
        }
    }
}
