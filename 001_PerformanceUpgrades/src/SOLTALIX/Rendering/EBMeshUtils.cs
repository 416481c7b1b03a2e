/*
 * Builds a compact, position-only copy of a mesh. Each triangle index gets a new slot the first
 * time it is used, so vertices that no triangle references are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLTALIX.Rendering
{
    public static class EBMeshUtils
    {
        /// <summary>
        /// A mesh of only the positions the triangles use, re-indexed, with nothing else (no uvs,
        /// colours or normals).
        /// </summary>
        public static Mesh StripUnusedVerticesPositionOnly(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            // Maps an old index to its new one, so a vertex shared by several triangles keeps one
            // slot. For example, triangles [5,2,5] give vertices [v5,v2] and indices [0,1,0].
            Dictionary<int, int> remap = new Dictionary<int, int>();
            List<Vector3> used = new List<Vector3>();
            int[] newTriangles = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                int newIndex;
                if (!remap.TryGetValue(triangles[i], out newIndex))
                {
                    newIndex = used.Count;
                    remap[triangles[i]] = newIndex;
                    used.Add(vertices[triangles[i]]);
                }
                newTriangles[i] = newIndex;
            }

            // mesh.triangles joins all submeshes into one list, so the copy has a single submesh.
            Mesh stripped = new Mesh();
            stripped.name = mesh.name;
            stripped.vertices = used.ToArray();
            stripped.triangles = newTriangles;
            stripped.RecalculateBounds();
            return stripped;
        }
    }
}
