/*
 * Keeps a shared registry of the meshes and terrains that should feed a runtime navmesh build, and
 * converts them into build sources on request. Each enabled component adds its own MeshFilter and
 * Terrain to two static lists and removes them when disabled. Collect then rebuilds the caller's
 * source list from whatever is registered at that moment, so callers run it right before a build.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace NavmeshScripts{
    /// <summary>
    /// The negative execution order makes these callbacks run ahead of scripts left at the default
    /// order 0, so tags enabled in the same frame are registered first.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class NavMeshSourceTag : MonoBehaviour
    {
        public static List<MeshFilter> m_Meshes = new List<MeshFilter>();
	        public static List<Terrain> m_Terrains = new List<Terrain>();

	        void OnEnable()
	        {
		        var m = GetComponent<MeshFilter>();
		        if (m != null)
			        m_Meshes.Add(m);

		        var t = GetComponent<Terrain>();
		        if (t != null)
			        m_Terrains.Add(t);
	        }

	        void OnDisable()
	        {
		        var m = GetComponent<MeshFilter>();
		        if (m != null)
			        m_Meshes.Remove(m);

		        var t = GetComponent<Terrain>();
		        if (t != null)
			        m_Terrains.Remove(t);
	        }

	        public static void Collect(ref List<NavMeshBuildSource> sources)
	        {
		        // The caller's list is reused: old sources are dropped, never merged with new
		        // ones.
		        sources.Clear();

		        for (int i = 0; i < m_Meshes.Count; ++i)
		        {
			        var mf = m_Meshes[i];
			        // A destroyed MeshFilter compares equal to null under Unity's overloaded ==,
			        // so a stale entry is skipped rather than read.
			        if (mf == null) continue;

			        var m = mf.sharedMesh;
			        if (m == null) continue;

			        var s = new NavMeshBuildSource();
			        s.shape = NavMeshBuildSourceShape.Mesh;
			        s.sourceObject = m;
			        s.transform = mf.transform.localToWorldMatrix;
			        s.area = 0;
			        sources.Add(s);
		        }

		        for (int i = 0; i < m_Terrains.Count; ++i)
		        {
			        var t = m_Terrains[i];
			        if (t == null) continue;

			        var s = new NavMeshBuildSource();
			        s.shape = NavMeshBuildSourceShape.Terrain;
			        s.sourceObject = t.terrainData;
			        // Only the terrain's position goes into the matrix; rotation and scale are
			        // fixed at identity and one.
			        s.transform = Matrix4x4.TRS(t.transform.position, Quaternion.identity, Vector3.one);
			        s.area = 0;
			        sources.Add(s);
		        }
	        }
    }
}
