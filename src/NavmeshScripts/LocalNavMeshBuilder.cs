using System.Collections.Generic;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using UnityEngine.AI;

namespace NavmeshScripts
{
    /// <summary>
    /// Builds the dungeon's navmesh from the sources NavMeshSourceTag collects (the navmap pieces
    /// under GlobalNavmap), over the bounds of the map of the DungeonGenerator on "Map".
    /// </summary>
    public class LocalNavMeshBuilder : MonoBehaviour
    {
        NavMeshData m_NavMesh;
        NavMeshDataInstance m_Instance;
        List<NavMeshBuildSource> m_Sources = new List<NavMeshBuildSource>();

        void OnEnable()
        {
            m_NavMesh = new NavMeshData();
            m_Instance = NavMesh.AddNavMeshData(m_NavMesh);
        }

        void OnDisable()
        {
            m_Instance.Remove();
        }

        public void UpdateNavMesh(bool async)
        {
            NavMeshSourceTag.Collect(ref m_Sources);
            if (async)
            {
                NavMeshBuilder.UpdateNavMeshDataAsync(m_NavMesh, NavMesh.GetSettingsByID(0), m_Sources, DungeonBounds());
            }
            else
            {
                NavMeshBuilder.UpdateNavMeshData(m_NavMesh, NavMesh.GetSettingsByID(0), m_Sources, DungeonBounds());
            }
        }

        /// <summary>
        /// From the centre of the first node to that of the last, plus half a node (and half a
        /// level) on every side.
        /// </summary>
        Bounds DungeonBounds()
        {
            DungeonGenerator gen = GameObject.Find("Map").GetComponent<DungeonGenerator>();
            Vector3 first = gen.getNodeCenter(0, 0, 0);
            Vector3 last = gen.getNodeCenter(gen.m.width - 1, gen.m.height - 1, gen.m.levels - 1);
            Vector3 size = new Vector3(gen.m.width * gen.nodeSize.x, gen.m.levels * (gen.nodeSize.y + gen.floorHeight * 2), gen.m.height * gen.nodeSize.z);
            return new Bounds(gen.transform.position + (first + last) * 0.5f, size);
        }
    }
}
