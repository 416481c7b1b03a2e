// Stand-in for the Unity engine: AudioSource, AudioSettings and AudioSpeakerMode. No sound is played: a source holds
// its settings and whether it was told to play, and each frame the scripts on a playing source's object get the
// frame's buffer through OnAudioFilterRead, as the engine's audio hands it down a source's filters.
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

        // Once a frame (FrameLoop): the frame's samples at the output rate, interleaved for the speaker mode, start as
        // silence (no clip is played) and go through OnAudioFilterRead of each script on a playing source's object.
        internal static void ReadFilters(float deltaTime)
        {
            int channels = AudioSettings.speakerMode == AudioSpeakerMode.Mono ? 1 : 2;
            int samples = (int)(AudioSettings.outputSampleRate * deltaTime);
            if (samples == 0) return;
            foreach (AudioSource source in FrameLoop.SceneComponents<AudioSource>())
            {
                if (!source.isPlaying || !source.enabled) continue;
                float[] data = new float[samples * channels];
                foreach (Component c in source._gameObject._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb._destroyed || !mb.isActiveAndEnabled) continue;
                    ScriptMessages.Call(mb, "OnAudioFilterRead", new object[] { data, channels });
                }
            }
        }
    }
}
