using UnityEngine;

/// <summary>
/// A sound the game can play, found by its object's name (UIAudioBank) or set on scripts in the
/// inspector; the sound data itself is art and is not here. An AudioEmitter plays it.
/// </summary>
public class AudioEvent : MonoBehaviour
{
    /// <summary>
    /// A looping event plays until its emitter stops it; any other ends as soon as it has played.
    /// </summary>
    public bool m_Loop;

    /// <summary>
    /// The event's own pitch in semitones, which the game may shift from.
    /// </summary>
    public float m_PitchST;
}
