using UnityEngine;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts
{
    /** Moves cage's bars between their open and closed positions */
    public class CellOpener : MonoBehaviour
    {
        //Translations for the cell depending on the state
        public Vector3 openTranslation;
        public Vector3 closedTranslation;

        private Transform cellBars; //Cell Bars Transform object

        void Awake()
        {
            try
            {
                // The bars must be the second child of the first child. Otherwise cellBars stays
                // null and ToggleCell throws.
                cellBars = transform.GetChild(0).GetChild(1);
            }catch { }
        }

        void Start()
        {
            
        }

        public bool open = false;

        void Update()
        {
            
        }

        public void ToggleCell()
        {
            // The bars jump straight to the new position with no animation. The flag flips first,
            // so a call from closed moves them to openTranslation.
            open = !open;
            if (open)
            {
                //Go to open state
                cellBars.transform.localPosition = openTranslation;
            }
            else
            {
                //Go to close state
                cellBars.transform.localPosition = closedTranslation;
            }
        }
    }
}
