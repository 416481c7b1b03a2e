using UnityEngine;

/// <summary>
/// Plays AudioEvents from its object: the one set in m_AudioEvent (on Play, at Start with
/// m_PlayAtStart, or when its UI object is clicked) or one handed to Play. Nothing is heard here;
/// the emitter keeps which event plays, its volume and pitch.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
    /// <summary>
    /// How an emitter plays its event, by the names its callers give; every mode plays the event
    /// the same way here.
    /// </summary>
    public enum PlayMode
    {
        OneShot,
        ONESHOT,
        Once,
        Single,
        Forced,
        Force,
        Immediate,
        Restart,
        RESTART,
        INTERRUPT_ANY,
        Trigger,
        All,
        Publish,
        FirstAvailable,
        NextInLoop,
        PlayOnePerGroup,
        PlayWithNoEcho,
        Looping,
        LIFETIME,
        FadeOnOff,
        kWorld,
        kLocal,
        UseEmitter,
        Unscoped,
        UILibrary,
        FE,
        Checked,
        A,
        download_or_synth,
    }

    public AudioEvent m_AudioEvent;
    public PlayMode m_PlayMode = PlayMode.OneShot;
    public bool m_PlayAtStart;

    /// <summary>
    /// A UI object's emitter plays its event when clicked unless this is set.
    /// </summary>
    public bool IgnoreOnClickMessages;

    private AudioEvent _playing;
    private float _volumeScalar = 1f;
    private float _pitchScalar = 1f;

    private void Start()
    {
        if (m_PlayAtStart)
        {
            Play();
        }
    }

    private void OnClick()
    {
        if (!IgnoreOnClickMessages)
        {
            Play();
        }
    }

    public void Play()
    {
        Play(m_AudioEvent);
    }

    /// <summary>
    /// A looping event keeps playing until Stop or FadeOut; a one-shot has ended once played.
    /// </summary>
    public void Play(AudioEvent audioEvent)
    {
        _playing = audioEvent != null && audioEvent.m_Loop ? audioEvent : null;
    }

    public void Stop()
    {
        _playing = null;
    }

    public void FadeOut(float fadeOutTime)
    {
        Stop();
    }

    public bool GetIsPlaying()
    {
        return _playing != null;
    }

    public bool GetIsPlaying(AudioEvent audioEvent)
    {
        return audioEvent != null && _playing == audioEvent;
    }

    public void SetVolumeScalar(float volume)
    {
        _volumeScalar = volume;
    }

    public void SetPitchScalar(float pitch)
    {
        _pitchScalar = pitch;
    }

    /// <summary>
    /// Pitch in semitones: 12 is one octave up.
    /// </summary>
    public void SetPitchST(float semitones)
    {
        _pitchScalar = Mathf.Pow(2f, semitones / 12f);
    }
}
