using UnityEngine;

namespace NavmeshScripts
{
    /// <summary>
    /// Builds the dungeon's navmesh from the sources NavMeshSourceTag collects.
    /// </summary>
    public class LocalNavMeshBuilder : MonoBehaviour
    {
        public void UpdateNavMesh(bool async)
        {
        }
    }
}
