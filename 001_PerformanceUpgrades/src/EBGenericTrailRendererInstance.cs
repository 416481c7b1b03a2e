using UnityEngine;

/// <summary>
/// A trail (drift, light trails) that records where its object goes while playing. Nothing is
/// drawn here.
/// </summary>
public class EBGenericTrailRendererInstance : MonoBehaviour
{
    private bool _playing;

    public void Play()
    {
        _playing = true;
    }

    public void Stop()
    {
        _playing = false;
    }
}
