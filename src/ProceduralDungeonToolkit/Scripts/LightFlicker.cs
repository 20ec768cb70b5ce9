/*
 * Every flickdelay seconds, changes the light's intensity by a random step and clamps it to within
 * maxChange of the intensity read in Start.
 */
using System;
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class LightFlicker : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and seeded from the current millisecond.
        /// </summary>
        static System.Random rand = new System.Random(DateTime.Now.Millisecond);

        public Light lightSource;
        public float intensity;
        public int max;
        public float maxChange;
        float flicktimer = 0;
        public float flickdelay;
        private float defaultIntensity;


        // Use this for initialization
        void Start()
        {
            defaultIntensity = lightSource.intensity;
        }

        // Update is called once per frame
        void Update()
        {
            flicktimer += Time.deltaTime;
            if (flicktimer >= flickdelay)
            {
                flicktimer = 0;
                // Next(max*2+1)-max gives a whole number from -max to max, scaled by 1% of
                // intensity; with max 5 and intensity 2, the step is -0.1 to 0.1 in 0.02
                // increments.
                float step = (float)((rand.Next(max * 2 + 1) - max) * (0.01 * intensity));
                lightSource.intensity += step;
                if (lightSource.intensity < defaultIntensity - maxChange)
                    lightSource.intensity = defaultIntensity - maxChange;
                else if (lightSource.intensity > defaultIntensity + maxChange)
                    lightSource.intensity = defaultIntensity + maxChange;
            }
        }
    }
}
