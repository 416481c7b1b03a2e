/*
 * Ties this object's ParticleSystem to PauseManager from Start to OnDestroy, pausing it and
 * restarting it only if it was playing.
 */
using UnityEngine;

public class PauseParticleSystem : MonoBehaviour, IPausable
{
    /// <summary>
    /// Records whether Pause found the system playing; Resume restarts only when it is true.
    /// </summary>
    private bool isPlaying = false;

    void Start()
    {
        Register();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (GetComponent<ParticleSystem>() != null)
        {
            if (GetComponent<ParticleSystem>().isPlaying)
            {
                isPlaying = true;
                // Passing true pauses child particle systems too, matching Play(true) in Resume.
                GetComponent<ParticleSystem>().Pause(true);
            }
            else
                isPlaying = false;
        }
    }

    public void Resume()
    {
        if (GetComponent<ParticleSystem>() != null && isPlaying)
            GetComponent<ParticleSystem>().Play(true);
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}
