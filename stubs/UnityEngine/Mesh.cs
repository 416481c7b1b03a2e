// Stand-in for the Unity engine: Mesh (vertex and index data it is given, its bounds), MeshFilter (which mesh an
// object has), CombineInstance and MeshTopology. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        List<int[]> _subMeshes = new List<int[]> { new int[0] };
        Bounds _bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set
            {
                _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public int vertexCount { get { return _vertices.Length; } }

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Vector2[] uv2 { get; set; } = new Vector2[0];

        public Color[] colors { get; set; } = new Color[0];

        public int subMeshCount { get { return _subMeshes.Count; } }

        // All sub-meshes' indices together.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in _subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                _subMeshes.Clear();
                _subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
            }
        }

        public Bounds bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        public int[] GetIndices(int submesh) { return (int[])_subMeshes[submesh].Clone(); }

        /// <summary>
        /// The topology is ignored. A sub-mesh index past the end adds empty sub-meshes, where
        /// Unity needs subMeshCount set first.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            while (_subMeshes.Count <= submesh) _subMeshes.Add(new int[0]);
            _subMeshes[submesh] = indices != null ? (int[])indices.Clone() : new int[0];
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
            _bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds();
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Normals are only for drawing.
        public void RecalculateNormals() { }

        public void MarkDynamic() { }

        /// <summary>
        /// The data stays readable either way, unlike Unity, which frees it when the argument is
        /// true.
        /// </summary>
        public void UploadMeshData(bool markNoLogerReadable) { }

        // Puts the given meshes' sub-meshes, moved by their matrices, into this mesh (one sub-mesh if merged).
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int[]> parts = new List<int[]>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = vertices.Count;
                foreach (Vector3 v in ci.mesh._vertices) vertices.Add(ci.transform.MultiplyPoint(v));
                int[] indices = ci.mesh.GetIndices(ci.subMeshIndex);
                for (int i = 0; i < indices.Length; i++) indices[i] += offset;
                parts.Add(indices);
            }
            _vertices = vertices.ToArray();
            _subMeshes.Clear();
            if (mergeSubMeshes)
            {
                List<int> all = new List<int>();
                foreach (int[] p in parts) all.AddRange(p);
                _subMeshes.Add(all.ToArray());
            }
            else _subMeshes.AddRange(parts);
            if (_subMeshes.Count == 0) _subMeshes.Add(new int[0]);
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
