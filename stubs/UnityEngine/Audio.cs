// Stand-in for the Unity engine: AudioSource, AudioSettings and AudioSpeakerMode. No sound is played: a source holds
// its settings and whether it was told to play.
namespace UnityEngine
{
    public enum AudioSpeakerMode
    {
        Raw = 0,
        Mono = 1,
        Stereo = 2,
        Quad = 3,
        Surround = 4,
        Mode5point1 = 5,
        Mode7point1 = 6,
        Prologic = 7
    }

    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;

        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }
}
