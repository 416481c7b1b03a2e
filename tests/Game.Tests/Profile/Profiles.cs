using System.IO;
using SystemsTests;
using UnityEngine;

namespace ProfileTests
{
    /// <summary>The game's Profile as Setup starts it: on a machine of its own, loaded once it starts.</summary>
    public static class Profiles
    {
        /// <summary>A machine with nothing saved yet (players of other tests' servers share ids).</summary>
        public static void NewMachine()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("ProfileTests-").FullName;
        }

        public static Profile Start()
        {
            Profile profile = new GameObject("Profile").AddComponent<Profile>();
            Session.RunUntil(() => profile.UserSettings != null);
            return profile;
        }
    }
}
