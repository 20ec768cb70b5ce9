/*
 * Tracks the player's keys, coins, ingots and lamp oil, and burns oil over time to dim the lamp
 * Light and finally put it out. Each Update adds the frame time to oiltime. Once oiltime reaches
 * oildelay (2 s) and the lamp counts as lit, one unit of oil burns. When oil hits zero, a tank
 * refills it to 100 and restores the lamp's starting brightness. With no tanks left, the lamp is
 * disabled. newStyle chooses what "lit" means: PlayerActionManager.LampActive, or the Light itself
 * being active and enabled.
 */
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class PlayerInventory : MonoBehaviour
    {
        public int keys = 4; //initial keys
        public int coins;
        public int goldKeys;
        public int oil = 100;
        public int oiltanks = 2;
        public int ingots;
        public bool bigingot;
        public bool newStyle = true;
        private float oiltime = 0;
        private int oildelay = 2;
        private float defIntensity;
        private float defRange;
        private PlayerActionManager playerActions;

        public Light lamp;

        // Start is called before the first frame update
        void Start()
        {
            playerActions = gameObject.GetComponent<PlayerActionManager>();
            // lamp must be assigned before Start, because ResetInventory reads its intensity and
            // range as the defaults.
            ResetInventory();
        }

        void Update()
        {
            if (newStyle)
            {
                //when using new oil system
                if ((oiltime += Time.deltaTime) >= oildelay)
                {
                    // oiltime keeps growing while the lamp is off. Turning the lamp on therefore
                    // burns a unit in the very next frame.
                    if (playerActions.LampActive)
                    {
                        oil--;
                        oiltime = 0;
                        UpdateLight();
                    }
                }
                if (oil <= 0)
                {
                    // Starting with 100 oil and 2 tanks gives 300 units in total, about 600
                    // seconds of lit lamp at the 2 s delay. After that, oiltanks goes to -1 each
                    // frame and is clamped back to 0, so the lamp stays off.
                    oiltanks -= 1;
                    if (oiltanks < 0)
                    {
                        oiltanks = 0;
                        lamp.enabled = false;
                        oil = 0;
                        UpdateLight();
                        return;
                    }
                    oil = 100;
                    lamp.intensity = defIntensity;
                    lamp.range = defRange;
                    return;
                }
                // Any frame with oil left turns a disabled lamp back on, including one disabled
                // elsewhere.
                if (!lamp.enabled)
                {
                    lamp.enabled = true;
                    return;
                }
            }
            else
            {
                //when using old oil system
                if ((oiltime += Time.deltaTime) >= oildelay)
                {
                    if (lamp.isActiveAndEnabled)
                    {
                        oil--;
                        oiltime = 0;
                        UpdateLight();
                    }
                }

                if (oil <= 0)
                {
                    oiltanks -= 1;
                    if (oiltanks < 0)
                    {
                        oiltanks = 0;
                        lamp.enabled = false;
                        oil = 0;
                        UpdateLight();
                        return;
                    }
                    oil = 100;
                    lamp.intensity = defIntensity;
                    lamp.range = defRange;
                    return;
                }
                if (!lamp.enabled)
                {
                    lamp.enabled = true;
                }
            }
        }

        void UpdateLight()
        {
            // Dimming applies only below 10 oil. For example, oil 5 gives intensity 0.52 and range
            // 20.25, and oil 0 gives 0.5 and 20. At 10 or more, the lamp is left as it is.
            if (oil < 10)
            {
                lamp.intensity = 0.5f + 0.004f * oil;
                lamp.range = 20f + 0.05f * oil;
            }
        }

        public void ResetInventory()
        {
            keys = 4;
            coins = 0;
            oil = 100;
            oiltanks = 2;
            goldKeys = 0;
            bigingot = false;
            ingots = 0;
            UpdateLight();

            // Oil is 100 at this point, so UpdateLight changed nothing and the lamp's current
            // values become the defaults used after each refill.
            defIntensity = lamp.intensity;
            defRange = lamp.range;
        }
    }
}
