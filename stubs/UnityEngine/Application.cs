// Stand-in for the Unity engine: UnityEngine.Application. A playing build, not the editor; the host sets
// persistentDataPath, reads quitRequested after Quit and calls Exit as the run ends.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string _persistentDataPath;

        public static bool isPlaying { get { return true; } }

        public static bool isEditor { get { return false; } }

        // The folder the program runs from.
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        // Where the game keeps its saved data; the host sets it (default: "PersistentData" beside the program).
        public static string persistentDataPath
        {
            get { return _persistentDataPath ?? Path.Combine(dataPath, "PersistentData"); }
            set { _persistentDataPath = value; }
        }

        // Set by Quit; the host ends the run when it sees it.
        public static bool quitRequested { get; set; }

        public static void Quit() { quitRequested = true; }

        // The player quitting, however the run ends: the engine saves PlayerPrefs then.
        public static void Exit() { PlayerPrefs.Save(); }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }
}
