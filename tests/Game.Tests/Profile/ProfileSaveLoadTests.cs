using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace ProfileTests
{
    [Collection("FrameLoop")]
    public class ProfileSaveLoadTests
    {
        [Fact]
        public void ASavedProfileComesBackOnTheNextLoad()
        {
            Profiles.NewMachine();
            using (new Session(typeof(OwnedCarsManager)))
            {
                new GameObject("Windows").AddComponent<WindowManager>();
                string carId = OwnedCarsManager.Instance.OwnedCars[0].carId;
                // A new player's profile starts from its defaults, and saves.
                Profile saved = Profiles.Start();
                saved.SetActiveCarId(carId, true);
                saved.AddFavouriteCar(carId);
                saved.RankedRaceShown = true;

                Profile loaded = Profiles.Start();

                Assert.Equal(carId, loaded.ActiveCarId);
                Assert.True(loaded.IsFavouriteCar(carId));
                Assert.True(loaded.RankedRaceShown);
            }
        }

        [Fact]
        public void LoggingInAgainKeepsTheFavouriteCars()
        {
            Profiles.NewMachine();
            using (Session session = new Session(typeof(OwnedCarsManager)))
            {
                new GameObject("Windows").AddComponent<WindowManager>();
                string carId = OwnedCarsManager.Instance.OwnedCars[0].carId;
                Profile profile = Profiles.Start();
                profile.AddFavouriteCar(carId);

                // On a login the profile is loaded again, with the garage of the same login.
                session.Hub.Disconnect(true);
                session.Hub.Connect();
                Session.RunUntil(() => session.Hub.State == HubState.Connected);

                Assert.True(profile.IsFavouriteCar(carId));
            }
        }
    
        [Fact]
        public void ANewPlayerOnThisMachineStartsFromTheDefaultsNotTheLastPlayersProfile()
        {
            Profiles.NewMachine();
            using (Session session = new Session(typeof(OwnedCarsManager)))
            {
                new GameObject("Windows").AddComponent<WindowManager>();
                Profile profile = Profiles.Start();
                profile.SetActiveCarId(OwnedCarsManager.Instance.OwnedCars[0].carId, true);
                profile.AddFavouriteCar(profile.ActiveCarId);
                profile.RankedRaceShown = true;

                // The debug menu's "Delete User Profile": this device becomes a new player.
                Device.NewUniqueIdentifier();
                session.Hub.Disconnect(true);
                session.Hub.Connect();
                Session.RunUntil(() => session.Hub.State == HubState.Connected);

                Assert.Equal(string.Empty, profile.ActiveCarId);
                Assert.False(profile.IsFavouriteCar(OwnedCarsManager.Instance.OwnedCars[0].carId));
                Assert.False(profile.RankedRaceShown);
            }
        }
    }
}
