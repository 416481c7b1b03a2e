// Stand-in for the Unity engine: UnityEngine.Screen. There is no window; the host sets the size and density the
// game sees.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;

        public static float dpi { get; set; } = 160f;
    }
}
