// Stand-in for the Unity engine: UnityEngine.Time, advanced by the frame loop (FrameLoop.Step); no clock is read.
// Inside a fixed step deltaTime and time are the fixed step's, as in the engine.
namespace UnityEngine
{
    public static class Time
    {
        static float _deltaTime, _time, _fixedTime;
        internal static bool _inFixedStep;
        internal static float _timeSinceLevelLoad;

        public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }

        public static float time { get { return _inFixedStep ? _fixedTime : _time; } }

        public static float fixedTime { get { return _fixedTime; } }

        public static float unscaledDeltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static float timeSinceLevelLoad { get { return _timeSinceLevelLoad; } }

        public static int frameCount { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        internal static void BeginFrame(float deltaTime)
        {
            frameCount++;
            unscaledDeltaTime = deltaTime;
            unscaledTime += deltaTime;
            realtimeSinceStartup += deltaTime;
            _deltaTime = System.Math.Min(deltaTime, maximumDeltaTime) * timeScale;
            _time += _deltaTime;
            _timeSinceLevelLoad += _deltaTime;
        }

        // True while another fixed step is due by the game time; advances the fixed time.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || _fixedTime + fixedDeltaTime > _time + 1e-5f) return false;
            _fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            _deltaTime = _time = _fixedTime = _timeSinceLevelLoad = 0f;
            _inFixedStep = false;
            unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            timeScale = 1f;
        }
    }
}
