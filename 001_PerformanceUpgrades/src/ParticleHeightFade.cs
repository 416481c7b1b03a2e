/*
 * Before each render, publishes this camera's camera-to-world matrix as global shader matrix
 * _Camera2World.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ParticleHeightFade : MonoBehaviour
{
    public void OnPreRender ()
    {
        Shader.SetGlobalMatrix("_Camera2World", GetComponent<Camera>().cameraToWorldMatrix);
    }
}
