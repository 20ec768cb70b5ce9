/*
 * Each frame while toggled, copies the player's item counts from the linked PlayerInventory into
 * private fields, then, if a canvas is set, pushes oil to the oil bar's material and writes every
 * count into one text block. Each display is drawn only when its draw flag is on and its object is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProceduralDungeonToolkit.Scripts
{
    public class HUD : MonoBehaviour
    {

        public GameObject canvas;
        /// <summary>
        /// When false, Update copies nothing and the HUD keeps showing the last values it wrote.
        /// </summary>
        public bool toggled = true;

        private int keys;
        private int coins;
        private int oil;
        private int tanks;
        private int goldkeys;
        private int ingots;
        private bool bigingot;

        public bool drawOilBar;
        public bool drawItemCount;

        public GameObject oilBarObj;
        public GameObject itemCountObj;

        public PlayerInventory inventory;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (toggled)
            {
                keys = inventory.keys;
                coins = inventory.coins;
                oil = inventory.oil;
                tanks = inventory.oiltanks;
                goldkeys = inventory.goldKeys;
                ingots = inventory.ingots;
                bigingot = inventory.bigingot;

                // The null check only gates drawing; the counts above are still refreshed.
                if (canvas != null)
                {
                    // Oil is cast to float before dividing so the value is not cut to 0 by integer
                    // division; for example, oil 45 sets _MainValue to 0.45.
                    if(drawOilBar)
                        if(oilBarObj != null)
                            oilBarObj.GetComponent<RawImage>().material.SetFloat(Shader.PropertyToID("_MainValue"), (float)oil / 100);
                    if (drawItemCount)
                        if (itemCountObj != null)
                            itemCountObj.GetComponent<Text>().text = "Oil : " + oil + " / " + tanks + "\n\nKeys : " + keys + "\nGold Keys : " + goldkeys + "\nCoins : " + coins + "\nIngots : " + ingots + "\n\nBig Ingot " + (bigingot ? "Found!" : "Not Found");

                }
            }

        }
    }
}
