/*
 * Keyboard-driven first-person controls: key 0 lowers and hides the hand, key 1 raises it back,
 * two lean keys tilt a child pivot about its z axis, and a crouch key toggles the pivot down and
 * up. Each motion is a Lerp driven by the time elapsed since a recorded start time, so a move
 * lasts 1/speed seconds and then rests at its end. Update finds the child named LeanPivot and
 * records the start positions lazily, so hand and pivot must exist before the first frame.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class AdvancedFPSControl : MonoBehaviour
    {
        public const short ITEMID_EMPTY = 0;
        public const short ITEMID_SWORD = 1;

        public float maxAngle;
        public float holsterDistance;
        public float holsterSpeed;
        public float leanSpeed = 0.1f;
        public float crouchDistance = 0.3f;
        public float crouchSpeed = 0.9f;
        public float crouchWalkSpeed = 1.4f;

        public KeyCode leanRight;
        public KeyCode leanLeft;
        public KeyCode crouch;

        /// <summary>
        /// Index 0 holsters and index 1 draws.
        /// </summary>
        private KeyCode[] itemKeys = {KeyCode.Alpha0, KeyCode.Alpha1 };

        private bool leaningRight = false;
        private bool leaningLeft = false;
        private bool crouching = false;
        private bool crouched = false;
        private bool holstering = false;
        private bool holstered = false;
        private bool armed = true;

        private Transform pivot;

        public Transform hand;

        /// <summary>
        /// The pivot rotation is saved when a lean key is released, and the return to upright
        /// starts from it.
        /// </summary>
        private Quaternion currentRot = Quaternion.identity;

        private Vector3 handStart = Vector3.zero;
        private Vector3 pivotStart = Vector3.zero;

        private float leanStartTime;
        private float equipStartTime;
        private float crouchStartTime;

        private void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // This search runs every frame until the pivot is found; if several children share the
            // name, the last one wins.
            if (pivot == null)
            {
                for (int i = 0; i < gameObject.transform.childCount; i++)
                {
                    if (gameObject.transform.GetChild(i).name == "LeanPivot")
                    {
                        pivot = gameObject.transform.GetChild(i);
                    }
                }
            }

            // A zero vector stands for "not yet recorded", so a start local position of exactly
            // zero is read again every frame.
            if (handStart == Vector3.zero)
            {
                handStart = hand.localPosition;
            }

            if (pivotStart == Vector3.zero)
            {
                pivotStart = pivot.localPosition;
            }




            // Key 0 starts lowering and clears armed. Key 1 stops any lowering and clears
            // holstered, so the raise branch below runs.
            if (Input.GetKeyDown(itemKeys[0]))
            {
                holstering = true;
                equipStartTime = Time.time;
                armed = false;
            }
            else if (Input.GetKeyDown(itemKeys[1]))
            {
                holstering = false;
                holstered = false;
                equipStartTime = Time.time;
            }

            if (holstering)
            {
                // Lerp clamps t to 1, so with holsterSpeed 2 the hand reaches holsterDistance
                // below its start after 0.5 s, which makes the exact equality check below true.
                hand.localPosition = Vector3.Lerp(handStart, handStart - new Vector3(0, holsterDistance, 0), (Time.time - equipStartTime) * holsterSpeed);

                if (hand.localPosition == handStart - new Vector3(0, holsterDistance, 0))
                {
                    holstered = true;
                    holstering = false;
                    hand.gameObject.SetActive(false);
                }
            }

            // This raise branch reactivates the hand and lerps it up from the fully lowered point.
            // armed is set only on the frame after the hand lands exactly on handStart.
            if (!holstering && !armed && !holstered)
            {
                if (!hand.gameObject.activeSelf)
                {
                    hand.gameObject.SetActive(true);
                }

                if (hand.localPosition != handStart)
                {
                    hand.localPosition = Vector3.Lerp(handStart - new Vector3(0, holsterDistance, 0), handStart, (Time.time - equipStartTime) * holsterSpeed);
                }
                else
                {
                    armed = true;
                }
            }




            if (Input.GetKeyDown(leanLeft))
            {
                leanStartTime = Time.time;
                leaningLeft = true;
            }
            if (leaningLeft)
            {
                // The lean always lerps from upright toward maxAngle; with leanSpeed 0.1 it takes
                // 10 s to reach the full angle.
                pivot.localRotation = Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(0, 0, maxAngle), (Time.time - leanStartTime) * leanSpeed);
            }
            if (Input.GetKeyUp(leanLeft))
            {
                // Restarting the timer on release makes the return below ease from the reached
                // angle back to identity.
                currentRot = pivot.localRotation;
                leaningLeft = false;
                leanStartTime = Time.time;
            }

            if (Input.GetKeyDown(leanRight))
            {
                leanStartTime = Time.time;
                leaningRight = true;
            }
            if (leaningRight)
            {
                pivot.localRotation = Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(0, 0, -maxAngle), (Time.time - leanStartTime) * leanSpeed);
            }
            if (Input.GetKeyUp(leanRight))
            {
                leaningRight = false;
                currentRot = pivot.localRotation;
                leanStartTime = Time.time;
            }

            // With neither lean key held, the pivot eases from currentRot to upright over
            // 1/leanSpeed seconds. Before any lean, currentRot is identity, so this just keeps the
            // pivot level.
            if ((!leaningLeft) && (!leaningRight))
            {
                try
                {
                    pivot.localRotation = Quaternion.Lerp(currentRot, Quaternion.identity, (Time.time - leanStartTime) * leanSpeed);
                }
                catch { }
            }




            // A press during a crouch transition is ignored; otherwise it flips the target state
            // and restarts the timer.
            if (Input.GetKeyDown(crouch))
            {
                if (!crouching)
                {
                    crouched = !crouched;
                    crouching = true;
                    crouchStartTime = Time.time;
                }
            }

            if (crouching)
            {
                if (crouched)
                {
                    // With crouchSpeed 0.9 the drop takes about 1.1 s. crouching clears on the
                    // first frame the pivot sits exactly crouchDistance below its start.
                    if (pivot.localPosition != pivotStart - new Vector3(0, crouchDistance, 0))
                    {
                        pivot.localPosition = Vector3.Lerp(pivotStart, pivotStart - new Vector3(0, crouchDistance, 0), (Time.time - crouchStartTime) * crouchSpeed);
                    }
                    else
                    {
                        crouching = false;
                    }
                }
                else
                {
                    if (pivotStart != pivot.localPosition)
                    {
                        pivot.localPosition = Vector3.Lerp(pivotStart - new Vector3(0, crouchDistance, 0), pivotStart, (Time.time - crouchStartTime) * crouchSpeed);
                    }
                    else
                    {
                        crouching = false;
                    }
                }
            }
        }
    }
}
