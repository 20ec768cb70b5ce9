/*
 * Estimates how much light reaches the player. Each checker sits at a light source and registers
 * itself in a static list. computeLightLevel adds up every checker's share, and the action manager
 * polls it on a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class LightLevelChecker : MonoBehaviour {
        private const int maxCheckers = 50;
        private const float pollingDelay = 100f;
        private static float timer = new float();
        private static float ctime = new float();

        public static float totalLightLevel = new float();

        public static List<LightLevelChecker> lightCheckers = new List<LightLevelChecker>();
        
        static bool timerUpdated = false;

        public GameObject playerObj;
        VRController playerInfo;

        public float lightIntensity;

        public float lightRange;

        RaycastHit hitInfo;

        void Update () {
        }

        void Start () {
            playerInfo = playerObj.GetComponent<VRController>();
            // Every checker registers here until it is destroyed; computeLightLevel sums over the
            // whole list.
            lightCheckers.Add (this);
        }

        void OnDisable () {
        }

        void OnDestroy () {
            lightCheckers.Remove (this);
        }

        public static float computeLightLevel () {
            totalLightLevel = 0;
            foreach (LightLevelChecker chk in lightCheckers) {
                totalLightLevel += chk.getCurrentLightLevel ();
            }
            return totalLightLevel;
        }

        /// <summary>
        /// Casts a ray toward the player, up to lightRange. If nothing is hit, or the hit
        /// collider's name does not contain the player object's name, the light is blocked and
        /// gives 0.
        /// </summary>
        private float getCurrentLightLevel () {
            
            Vector3 direction = (playerObj.transform.position - transform.position).normalized;
            Physics.Raycast(transform.position, direction, out hitInfo, lightRange);
            if (hitInfo.collider == null || !hitInfo.collider.name.Contains (playerObj.name)) {
                return 0;
            }
            // Uses inverse-square falloff with clamping. At distance 0.5 the factor is 4, so it is
            // capped to full intensity. At 5 it is 0.04 times intensity, and at 20 it is 0.0025,
            // which is under 0.01 and gives 0.
            float resLightLevel = 1f / (hitInfo.distance * hitInfo.distance);
            if (resLightLevel > 1) {
                return lightIntensity;
            }
            else if (resLightLevel < 0.01f) {
                return 0;
            } else {
                return resLightLevel * lightIntensity;
            }
        }
    }
}
