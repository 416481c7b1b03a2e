/*
 * Tests how OwnedCarsManager and Profile keep the garage in step with the server. A recipe set on
 * the profile's active car is saved, and the server's reply replaces the local record. A save for
 * a car id the server rejects leaves the garage unchanged. A record saved without an id comes back
 * with a server-given id and is marked new on the profile. Every server answer arrives through a
 * callback, so each test steps frames with Session.RunUntil until that answer has landed.
 */
using SystemsTests;
using Xunit;

namespace ProfileTests
{
    [Collection("FrameLoop")]
    public class ActiveCarTests
    {
        [Fact]
        public void TheActiveCarsNewRecipeIsWhatTheServerKeeps()
        {
            // Gives the test a fresh persistent data path, so no profile saved by an earlier test
            // is loaded.
            Profiles.NewMachine();
            using (Session session = new Session(typeof(OwnedCarsManager)))
            {
                OwnedCarsManager cars = OwnedCarsManager.Instance;
                Profile profile = Profiles.StartDriving();
                OwnedCarsManager.CarRecord before = profile.ActiveCarRecord;

                // Builds the new recipe from the active record's hashtable, so it keeps that car's
                // recipe name (checked below) while only the suspension offset changes.
                CarDB.Recipe recipe = new CarDB.Recipe(before.ToHashtable());
                recipe.SetSuspensionOffset(-0.05f, 0.5f);
                profile.Recipe = recipe;
                // The server's answer replaces the record.
                Session.RunUntil(() => cars.GetCar(before.carId) != before);

                Assert.Same(cars.GetCar(before.carId), profile.ActiveCarRecord);
                Assert.Equal(new[] { -0.05f, 0.5f }, profile.Recipe._visualUpgradeSuspensionOffset);
                Assert.Equal(before.recipe.Name, profile.Recipe.Name);

                // The next login's garage has it.
                Profiles.LogInAgain(session);
                // LogInAgain reconnects the hub, and the garage loaded by that login must still
                // carry the saved offset.
                Assert.Equal(new[] { -0.05f, 0.5f }, profile.ActiveCarRecord.recipe._visualUpgradeSuspensionOffset);
            }
        }

        [Fact]
        public void ASaveTheServerRefusesLeavesTheGarageAsItWas()
        {
            using (new Session(typeof(OwnedCarsManager)))
            {
                OwnedCarsManager cars = OwnedCarsManager.Instance;
                OwnedCarsManager.CarRecord owned = cars.OwnedCars[0];
                // A car this player does not own (salvaged elsewhere, say).
                OwnedCarsManager.CarRecord gone = new OwnedCarsManager.CarRecord { carId = "car99", recipe = owned.recipe };

                // The bool is nullable so the wait can tell no answer yet (null) apart from a
                // refusal (false).
                bool? saved = null;
                cars.SaveCar(gone, ok => saved = ok);
                Session.RunUntil(() => saved != null);

                Assert.False(saved);
                Assert.Null(cars.GetCar("car99"));
                // OwnedCarIds still lists just the one owned car, so the refused record was not
                // added.
                Assert.Equal(new[] { owned.carId }, cars.OwnedCarIds);
            }
        }
    
        [Fact]
        public void ACarSavedForTheFirstTimeGetsItsIdFromTheServerAndIsNewOnTheProfile()
        {
            Profiles.NewMachine();
            using (new Session(typeof(OwnedCarsManager)))
            {
                OwnedCarsManager cars = OwnedCarsManager.Instance;
                Profile profile = Profiles.Start();
                OwnedCarsManager.CarRecord first = cars.OwnedCars[0];
                // The player's first car is not new.
                Assert.Equal(0, profile.NewCarCount());

                bool? saved = null;
                // The record has no carId, so the server gives it one and it is appended as the
                // second owned car.
                cars.SaveCar(new OwnedCarsManager.CarRecord { recipe = new CarDB.Recipe(first.ToHashtable()) }, ok => saved = ok);
                Session.RunUntil(() => saved != null);

                Assert.True(saved);
                Assert.Equal(2, cars.OwnedCars.Count);
                string carId = cars.OwnedCars[1].carId;
                Assert.NotEqual(first.carId, carId);
                Assert.Equal(first.recipe.Name, cars.GetCar(carId).recipe.Name);
                Assert.True(profile.IsNewCar(carId));
                // A new Profile started afterwards also sees the car as new, so the flag outlives
                // the profile object that set it.
                Assert.True(Profiles.Start().IsNewCar(carId));
            }
        }
    }
}
