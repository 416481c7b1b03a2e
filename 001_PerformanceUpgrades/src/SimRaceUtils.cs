/// <summary>
/// Fills the sim race screens' racer panels: the player's name, crew tag and active car, and the
/// opponent from the ranked opponent when there is one, else from the race data.
/// </summary>
public static class SimRaceUtils
{
    public static void SetPlayerData(SimRacePlayerInfo playerInfo)
    {
        CarDB.Recipe recipe = Profile.Instance.GetActiveRecipe();
        CarDB.CarMetaData carMetaData = Profile.Instance.GetActiveCarMetadata();
        OwnedCarsManager.CarRecord car = Profile.Instance.ActiveCarRecord;
        playerInfo.SetData(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name, CrewTag(), recipe, carMetaData, car != null ? car.pi : 0, Profile.Instance.ActiveCarId);
    }

    public static void SetupOpponentData(SimRacePlayerInfo opponentInfo, RaceDB.RaceData raceData, RankedRacesManager.OpponentInfo rankedOpponent)
    {
        if (rankedOpponent != null)
        {
            CarDB.CarMetaData rankedCar = CarDB.GetCarMetaData(rankedOpponent.carName);
            string tag = string.IsNullOrEmpty(rankedOpponent.crewTag) ? string.Empty : rankedOpponent.crewTag + ".";
            opponentInfo.SetData(rankedOpponent.name, tag, CarDB.GetRecipe(rankedCar), rankedCar, rankedOpponent.carPI);
            return;
        }

        CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(raceData.OpponentCar);
        opponentInfo.SetData(raceData.OpponentName, string.Empty, CarDB.GetRecipe(carMetaData), carMetaData, raceData.OpponentPI);
    }

    /// <summary>
    /// The player's crew tag with its separating dot, or nothing outside a crew.
    /// </summary>
    private static string CrewTag()
    {
        EB.Sparx.AlliancesDB alliances = EB.Sparx.Hub.Instance.AlliancesManager.DB;
        if (alliances != null && alliances.currentAlliance != null)
        {
            return alliances.currentAlliance.tag + ".";
        }
        return string.Empty;
    }
}
