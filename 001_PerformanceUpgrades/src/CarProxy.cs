using UnityEngine;
using System;
using System.Collections.Generic;


// this will combine all meshes in the car to one object
// also, it will strip unused vertex features like normals, uvs, and vertex colors to save space.
public class CarProxy : MonoBehaviour
{
    /// <summary>
    /// Builds one position-only mesh from all car renderers and attaches it as a child "proxy"
    /// object on the "proxy" layer, tinted from the body material. Does nothing for a null object.
    /// </summary>
    public static void GenerateCarProxy(GameObject go, bool isAI)
    {
        if (go == null)
            return;

        // remove all textures and colors from meshes, we only need positions
        List<CombineInstance> combine = new List<CombineInstance>();
        MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();

        Material bodyMat = null;

        foreach (MeshFilter filter in meshFilters)
        {
            // exceptions
            if (filter.sharedMesh && filter.sharedMesh.name.Equals("geo_plane_square"))
                continue;

            // Filters without a MeshRenderer are skipped, so they neither add geometry nor supply
            // the body material.
            MeshRenderer renderer = filter.GetComponent<Renderer>() as MeshRenderer;
            if (renderer == null)
                continue;

            if (filter.sharedMesh)
            {
                //ID for body
                if (filter.gameObject.name.Equals("BODY_MESH") || filter.gameObject.name.Contains("_body_"))
                    bodyMat = renderer.sharedMaterial;
            }

            // can do a more complicated, precise hull for cars with multiple materials.
            if (renderer.sharedMaterials.Length == 1)
            {

                CombineInstance ci = new CombineInstance();
                ci.mesh = filter.sharedMesh;
                ci.subMeshIndex = 0;
                ci.transform = renderer.transform.localToWorldMatrix;
                combine.Add(ci);
            }
            else
            {
                // Each submesh is baked to world space and stripped on its own, which is why its
                // instance then uses the identity transform.
                for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    CombineInstance ci = new CombineInstance();
                    ci.mesh = filter.sharedMesh;
                    ci.subMeshIndex = i;
                    ci.transform = renderer.transform.localToWorldMatrix;

                    Mesh combineMesh = new Mesh();
                    combineMesh.CombineMeshes(new CombineInstance[] { ci }, true /* merge submeshes*/);
                    combineMesh = SOLTALIX.Rendering.EBMeshUtils.StripUnusedVerticesPositionOnly(combineMesh);

                    CombineInstance ci2 = new CombineInstance();
                    ci2.mesh = combineMesh;
                    ci2.subMeshIndex = 0;
                    ci2.transform = Matrix4x4.identity;

                    combine.Add(ci2);
                }
            }
        }

        // combine meshes into one
        Mesh finalMesh = new Mesh();
        finalMesh.CombineMeshes(combine.ToArray(), true /* merge submeshes*/);
        finalMesh = SOLTALIX.Rendering.EBMeshUtils.StripUnusedVerticesPositionOnly(finalMesh);
        finalMesh.name = "CarProxy";
        // Passing true releases the CPU-side copy, so the mesh can no longer be read or edited
        // after this.
        finalMesh.UploadMeshData(true);

        GameObject proxy = new GameObject("proxy", new Type[] { typeof( MeshFilter ), typeof( MeshRenderer ) });
        proxy.transform.parent = go.transform;
        proxy.layer = LayerMask.NameToLayer("proxy");

        proxy.GetComponent<MeshFilter>().sharedMesh = finalMesh;

        Shader proxyShader = Shader.Find(isAI ? "Hidden/Vehicle/ProxyAI" : "Hidden/Vehicle/ProxyPlayer");
        Material proxyMaterial = new Material(proxyShader);

        // get diffuse color from body mesh
        if (bodyMat != null)
        {
            // Averages the two body colours, e.g. red and blue give (0.5, 0, 0.5). Without a body
            // material the proxy keeps the shader's default colour.
            Color c1 = bodyMat.GetColor("_Color")*.5f;
            Color c2 = bodyMat.GetColor("_Color2")*.5f;

            proxyMaterial.SetColor("_ProxyColor", c1 + c2);
        }

        proxy.GetComponent<MeshRenderer>().sharedMaterial = proxyMaterial;
        proxy.GetComponent<MeshRenderer>().useLightProbes = true;
    }
}
