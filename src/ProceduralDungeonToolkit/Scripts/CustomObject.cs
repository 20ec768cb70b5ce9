using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// This class is for storing information about a prefab that is intended to be used to
/// decorate levels. It stores the position and rotation to offset the prefab, and the probability
/// of it even appearing, as well as the conditions required to appear.
/// </summary>
namespace ProceduralDungeonToolkit.Scripts
{
    [System.Serializable]
    public class CustomObject
    {
        [SerializeField]
        public int id;
        [SerializeField]
        public string name;
        [SerializeField]
        public GameObject slot;
        [SerializeField]
        public string prefabName; //For visualizing in editor.
        [SerializeField]
        public string savePathName;
        [SerializeField]
        public bool selfAvoidance; //This defines whether instances of this object can spawn next to each other.
        [SerializeField]
        public bool useChance; //This defines whether this obstacle should always spawn when it can, or if it uses random chance.
        [SerializeField]
        public bool autoDirectional;
        [SerializeField]
        public float genChance; //This chance is discriminatory.
        [SerializeField]
        public float scaledChance; //This is the fallback to remove bias. It sets the chance to 1 divided by the number of valid attempts at this object.
        [SerializeField]
        public NeighborRequirements genRequirements;
        [SerializeField]
        public bool useAvoidanceList; //Whether to use the below list or not.
        [SerializeField]
        public List<string> avoidanceList; //Ignored if useChance is false.
        [SerializeField]
        public int globalPriority; //The priority of this object, globally. 0 = no priority. 1-infinity = increasing chance of selection.
        [SerializeField]
        public OrientationEnum orientation;
        [SerializeField]
        public bool relativeTranslation;
        [SerializeField]
        public bool relativeRotation;
        /// <summary>
        /// Values saved under the field name "translationv3" still load into translation. Removing
        /// this attribute drops those saved values.
        /// </summary>
        [FormerlySerializedAs("translationv3")]
        [SerializeField]
        public Vector3 translation;
        /// <summary>
        /// Values saved under the name "translationv4" load into this field. Keep the attribute for
        /// older assets to load.
        /// </summary>
        [FormerlySerializedAs("translationv4")]
        [SerializeField]
        public Vector4 oldTranslation;
        [SerializeField]
        public Vector3 maxTranslation;
        [SerializeField]
        public Vector3 minTranslation;
        [SerializeField]
        public Vector3 rotation;
        [SerializeField]
        public Vector3 maxRotation;
        [SerializeField]
        public Vector3 minRotation;
        [SerializeField]
        public bool toggle;
        [SerializeField]
        public bool randTransToggle;
        [SerializeField]
        public bool randRotToggle;
        [SerializeField]
        public List<CustomObjectVariation> variations;
        [SerializeField]
        public List<NeighborRequirements> extraPatterns;
        [SerializeField]
        public PatternSelectionMode extraPatternMode;
        [SerializeField]
        public bool AvoidanceDebug;

        /// <summary>
        /// obj must not be null, since its name is read at once. The lists and requirement patterns
        /// are created here, so an object built this way starts with one empty extra pattern and
        /// uses every extra pattern by default.
        /// </summary>
        public CustomObject(int id, string name, GameObject obj)
        {
            this.id = id;
            this.name = name;
            slot = obj;
            prefabName = obj.name;
            translation = Vector3.zero;
            maxTranslation = Vector3.zero;
            minTranslation = Vector3.zero;
            minRotation = Vector3.zero;
            maxRotation = Vector3.zero;
            rotation = Vector3.zero;
            genRequirements = new NeighborRequirements();
            extraPatterns = new List<NeighborRequirements>();
            // Seeds one blank pattern so extraPatterns is never empty right after this
            // constructor.
            extraPatterns.Add(new NeighborRequirements());
            extraPatternMode = PatternSelectionMode.All;
            AvoidanceDebug = false;
        }

        /// <summary>
        /// Leaves every field at its default, so genRequirements, extraPatterns, variations and
        /// avoidanceList stay null until deserialized or assigned.
        /// </summary>
        public CustomObject()
        {

        }

        public void setTranslationV3(Vector3 v)
        {
            translation = v;
        }

        public int getID()
        {
            return id;
        }
    }

    [System.Serializable]
    public class CustomObjectVariation
    {
        [SerializeField]
        public float chance;
        [SerializeField]
        public GameObject obj;
        [SerializeField]
        public string name;
        [SerializeField]
        public string prefabName;
    }

    [System.Serializable]
    public class CustomObjectList
    {
        [SerializeField]
        public CustomObject[] customObjects;
    }

    /// <summary>
    /// Asset wrapper that lets the object list be saved and loaded as a Unity asset.
    /// </summary>
    public class CustomObjectListContainer : ScriptableObject
    {
        [SerializeField]
        public CustomObjectList list;
    }

}
