/*
 * Edit-mode helper that shows a box of six grid-material planes, sized to nodeSize, around a host
 * object. Inside the box sits a copy of the CustomObject's slot prefab, placed at
 * currentTranslation and currentRotation, so offsets can be judged against one grid cell. All
 * state is static, so every instance shares one preview. Initiate builds the preview once, when
 * active and not yet initialized. Clear destroys the planes and the prefab copy and resets
 * initialized. In play mode, Initiate tears the preview down and turns active off.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    [ExecuteInEditMode]
    public class VisualTranslationEditor : MonoBehaviour
    {
        /// <summary>
        /// Must be set true, with nodeSize and currentObj assigned, before Initiate builds
        /// anything.
        /// </summary>
        public static bool active = false;
        public static GameObject translationHelper;

        public static CustomObject currentObj; //Currently debugged object
        public static GameObject currentPrefab;
        public static Vector3 nodeSize;

        public static Vector3 currentTranslation = new Vector3(0, 0, 0);
        public static Vector3 currentRotation = new Vector3(0, 0, 0);

        public static bool initialized;

        public static bool cleared = false;

        public static Material planeMat;
        static GameObject[] faces;

        void Start()
        {

        }

        void OnGUI()
        { 
        }

        void Update()
        {

        }

        public static void Initiate(GameObject gameObject)
        {
            if (!initialized && active)
            {
                planeMat = Resources.Load<Material>("PDTFiles/Shaders/GridMat");

                //Creates plane visuals representing nodeSize
                faces = new GameObject[6];
                {
                    //Bottom Face
                    faces[0] = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    faces[0].transform.parent = gameObject.transform;
                    faces[0].transform.localPosition = new Vector3(0, -nodeSize.y / 2f, 0);
                    // Unity's Plane primitive is 10 by 10 units, so scaling by size/10 makes it
                    // span the node exactly. For example, nodeSize.x 4 gives a scale of 0.4.
                    faces[0].transform.localScale = new Vector3(nodeSize.x / 10f, 1, nodeSize.z /10f);
                    faces[0].GetComponent<MeshRenderer>().material = planeMat;
                }
                {
                    //Top Face
                    faces[1] = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    faces[1].transform.parent = gameObject.transform;
                    faces[1].transform.localPosition = new Vector3(0, nodeSize.y / 2f, 0);
                    faces[1].transform.localScale = new Vector3(nodeSize.x / 10f, 1, nodeSize.z / 10f);
                    // Flipped 180 degrees on X so its normal points down into the box, mirroring
                    // the bottom face.
                    faces[1].transform.localEulerAngles = new Vector3(180, 0, 0);
                    faces[1].GetComponent<MeshRenderer>().material = planeMat;
                }
                {
                    //Right Face
                    faces[2] = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    faces[2].transform.parent = gameObject.transform;
                    faces[2].transform.localPosition = new Vector3(nodeSize.x / 2f, 0, 0);
                    // A 90-degree turn about Z makes the plane's local X run along world Y, so the
                    // height goes in the X scale. The normal then points in -X, into the box.
                    faces[2].transform.localScale = new Vector3(nodeSize.y / 10f, 1, nodeSize.z / 10f);
                    faces[2].transform.localEulerAngles = new Vector3(0, 0, 90);
                    faces[2].GetComponent<MeshRenderer>().material = planeMat;
                }
                {
                    //Left Face
                    faces[3] = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    faces[3].transform.parent = gameObject.transform;
                    faces[3].transform.localPosition = new Vector3(-nodeSize.x / 2f, 0, 0);
                    faces[3].transform.localScale = new Vector3(nodeSize.y / 10f, 1, nodeSize.z / 10f);
                    // The opposite turn points this normal in +X, toward the centre.
                    faces[3].transform.localEulerAngles = new Vector3(0, 0, -90);
                    faces[3].GetComponent<MeshRenderer>().material = planeMat;
                }
                {
                    //Front Face
                    faces[4] = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    faces[4].transform.parent = gameObject.transform;
                    faces[4].transform.localPosition = new Vector3(0, 0, nodeSize.z / 2f);
                    // A -90-degree turn about X makes local Z run along world Y, so the height
                    // goes in the Z scale. The normal faces -Z, inward.
                    faces[4].transform.localScale = new Vector3(nodeSize.x / 10f, 1, nodeSize.y / 10f);
                    faces[4].transform.localEulerAngles = new Vector3(-90, 0, 0);
                    faces[4].GetComponent<MeshRenderer>().material = planeMat;
                }
                {
                    //Back Face
                    faces[5] = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    faces[5].transform.parent = gameObject.transform;
                    faces[5].transform.localPosition = new Vector3(0, 0, -nodeSize.z / 2f);
                    faces[5].transform.localScale = new Vector3(nodeSize.x / 10f, 1, nodeSize.y / 10f);
                    faces[5].transform.localEulerAngles = new Vector3(90, 0, 0);
                    faces[5].GetComponent<MeshRenderer>().material = planeMat;
                }

                //Creates instance of prefab currently being translated
                currentPrefab = Instantiate(currentObj.slot);
                currentPrefab.transform.parent = gameObject.transform;
                currentPrefab.transform.localPosition = currentTranslation;
                // Applied as local values under the host, so they are offsets from the cell
                // centre.
                currentPrefab.transform.localRotation = Quaternion.Euler(currentRotation.x, currentRotation.y, currentRotation.z);

                initialized = true;
            }
            // In play mode, a preview built above in the same call is removed at once and active
            // is switched off, so nothing remains.
            if (Application.isPlaying)
            {
                if (initialized)
                {
                    Clear();
                    active = false;
                }
            }
        }

        public static void Clear()
        {
            // Returns without doing anything if Initiate has never built the planes.
            if (faces == null) return;

            for (int i = 0; i < 6; i++)
            {
                DestroyImmediate(faces[i]);
            }

            // The prefab copy goes with the planes. Resetting initialized lets the next Initiate
            // rebuild both.
            DestroyImmediate(currentPrefab);

            initialized = false;
        }
    }
}
