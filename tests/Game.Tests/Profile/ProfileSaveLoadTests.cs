/*
 * Tests that a Profile's saved state (active car, favourites, RankedRaceShown) survives a fresh
 * Profile load and a reconnect. It also checks that a new device identifier makes the profile fall
 * back to its defaults on the next login. Each test calls Profiles.NewMachine first, so it starts
 * with nothing saved.
 */
using EB.Sparx;
using SystemsTests;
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
                // A new player's profile starts from its defaults, and saves.
                Profile saved = Profiles.StartDriving();
                string carId = saved.ActiveCarId;
                saved.AddFavouriteCar(carId);
                saved.RankedRaceShown = true;

                // A second Profile component on the same machine loads what the first one saved.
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
                string carId = OwnedCarsManager.Instance.OwnedCars[0].carId;
                Profile profile = Profiles.Start();
                profile.AddFavouriteCar(carId);

                // On a login the profile is loaded again, with the garage of the same login.
                Profiles.LogInAgain(session);

                // The same profile object, loaded again by the login, still lists the favourite.
                Assert.True(profile.IsFavouriteCar(carId));
            }
        }

        [Fact]
        public void ANewPlayerOnThisMachineStartsFromTheDefaultsNotTheLastPlayersProfile()
        {
            Profiles.NewMachine();
            using (Session session = new Session(typeof(OwnedCarsManager)))
            {
                Profile profile = Profiles.StartDriving();
                profile.AddFavouriteCar(profile.ActiveCarId);
                profile.RankedRaceShown = true;

                // The debug menu's "Delete User Profile": this device becomes a new player.
                Device.NewUniqueIdentifier();
                Profiles.LogInAgain(session);

                // After the new identifier and login, the same profile object is back at its
                // defaults: an empty active car id, no favourites and the ranked flag cleared.
                Assert.Equal(string.Empty, profile.ActiveCarId);
                Assert.False(profile.IsFavouriteCar(OwnedCarsManager.Instance.OwnedCars[0].carId));
                Assert.False(profile.RankedRaceShown);
            }
        }
    }
}
