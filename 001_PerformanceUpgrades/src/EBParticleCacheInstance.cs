using UnityEngine;

/// <summary>
/// A cached particle effect placed in a scene object; Play plays its particle systems.
/// </summary>
public class EBParticleCacheInstance : MonoBehaviour
{
    public void Play()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }
    }
}
