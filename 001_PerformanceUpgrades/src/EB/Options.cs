using UnityEngine;

namespace EB
{
    /// <summary>
    /// The player's settings, kept in PlayerPrefs. Changing one raises SettingsChanged.
    /// </summary>
    public static class Options
    {
        private const string MusicKey = "options_music";
        private const string SFXKey = "options_sfx";
        private const string UseImperialKey = "options_imperial";

        public static event EB.Action SettingsChanged;

        /// <summary>
        /// Music volume, 0 to 1; 1 until set.
        /// </summary>
        public static float Music
        {
            get { return PlayerPrefs.GetFloat(MusicKey, 1f); }
            set { PlayerPrefs.SetFloat(MusicKey, value); Changed(); }
        }

        /// <summary>
        /// Sound effect volume, 0 to 1; 1 until set.
        /// </summary>
        public static float SFX
        {
            get { return PlayerPrefs.GetFloat(SFXKey, 1f); }
            set { PlayerPrefs.SetFloat(SFXKey, value); Changed(); }
        }

        /// <summary>
        /// Miles instead of kilometres; false until set.
        /// </summary>
        public static bool UseImperial
        {
            get { return PlayerPrefs.GetFloat(UseImperialKey, 0f) != 0f; }
            set { PlayerPrefs.SetFloat(UseImperialKey, value ? 1f : 0f); Changed(); }
        }

        private static void Changed()
        {
            PlayerPrefs.Save();
            if (SettingsChanged != null)
            {
                SettingsChanged();
            }
        }
    }
}
