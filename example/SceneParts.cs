using UnityEngine;

namespace Example
{
    /// <summary>
    /// The plain parts the host's scenes are built from.
    /// </summary>
    static class SceneParts
    {
        // A new object under parent (or a root when parent is null), at its local position.
        internal static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3))
        {
            GameObject g = new GameObject(name);
            if (parent != null)
            {
                g.transform.SetParent(parent.transform);
            }
            g.transform.localPosition = localPosition;
            return g;
        }

        internal static BoxCollider Box(GameObject g, Vector3 size, bool trigger = false)
        {
            BoxCollider c = g.AddComponent<BoxCollider>();
            c.size = size;
            c.isTrigger = trigger;
            return c;
        }
    }
}
