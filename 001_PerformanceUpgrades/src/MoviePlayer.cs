using UnityEngine;
using System.Collections;

/// <summary>
/// Fullscreen movie player; playback completes immediately.
/// </summary>
public class MoviePlayer : MonoBehaviour
{
    //static
    private static MoviePlayer _this;

    /// <summary>
    /// Points to the most recently awakened player.
    /// </summary>
    public static MoviePlayer Instance{
        get{ return _this; }
    }

    public static bool IsPlaying
    {
        get;
        set;
    }

    /// <summary>
    /// Adds an AudioSource when none exists.
    /// </summary>
    void Awake()
    {
        _this = this;

        useGUILayout = false;
        if (GetComponent<AudioSource>() == null)
        {
            gameObject.AddComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Plays the specified movie.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="onComplete">On complete.</param>
    public void Play(string name, EB.Action onComplete)
    {
        // DoPlay runs synchronously up to its first yield, so IsPlaying is set before it starts
        // and DoPlay clears it when playback completes.
        enabled = true;
        IsPlaying = true;
        // The wrapper lets DoPlay call onComplete without a null check.
        StartCoroutine(DoPlay(name, ()=>{if(onComplete != null){onComplete();}}));
    }
    
    IEnumerator DoPlay(string name, EB.Action onComplete)
    {
        IsPlaying = false;
        onComplete();
        yield break;
    }
}
