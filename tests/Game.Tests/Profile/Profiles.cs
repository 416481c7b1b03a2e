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

        /// <summary>A new player's profile as Setup leaves it after the login: driving the first car the server gave them.</summary>
        public static Profile StartDriving()
        {
            new GameObject("Windows").AddComponent<WindowManager>();
            Profile profile = Start();
            profile.SetActiveCarId(OwnedCarsManager.Instance.OwnedCars[0].carId, true);
            return profile;
        }

        /// <summary>Logs out and in again, as the game does after a lost connection.</summary>
        public static void LogInAgain(Session session)
        {
            session.Hub.Disconnect(true);
            session.Hub.Connect();
            Session.RunUntil(() => session.Hub.State == EB.Sparx.HubState.Connected);
        }
    }
}
