// Stand-in for the Unity engine (UnityEngine.LayerMask): layer names and numbers. The engine's
// built-in layers keep their numbers; the project's layer settings are not in the repository,
// so the layers the code names take the user slots from 8 up.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] _names = BuildNames();

        static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] project = { "GUI", "ground", "environment", "vehicle", "traffic", "proxy", "ghost", "fx", "blur" };
            for (int i = 0; i < project.Length; i++) names[8 + i] = project[i];
            return names;
        }

        // -1 for a name that is no layer.
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < _names.Length; i++)
                if (_names[i] != null && _names[i] == layerName) return i;
            return -1;
        }

        // Empty for an unnamed or out-of-range layer.
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < _names.Length && _names[layer] != null ? _names[layer] : "";
        }
    }
}
