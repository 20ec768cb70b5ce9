/*
 * Counts the colliders inside a trigger volume; IsTriggered stays true while any remain. Two
 * entries therefore need two exits before it clears.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts {
    public class TriggerManager : MonoBehaviour
    {
        private bool isTriggered;
        private int colliders;

        public bool IsTriggered{
            get{
                return isTriggered;
            }
        }

        public int Colliders{
            get{
                return colliders;
            }
        }

        void OnTriggerEnter(Collider other){
            isTriggered = true;
            colliders++;
        }

        void OnTriggerExit(Collider other){
            colliders--;
            // Clamped at zero, so an exit without a matching enter cannot drive the count
            // negative.
            if(colliders <= 0){
                colliders = 0;
                isTriggered = false;
            }
        }
    }
}
