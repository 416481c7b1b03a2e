using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

/// <summary>
/// A match is one race run for the server's record: activated when the race is picked, resolved
/// when it ends by reporting the result (/racedb/raceCompleted) for the race's rewards. A sim race
/// is resolved at once, its outcome from the player's car PI against the opponent's.
/// </summary>
public class MatchManager : SubSystem
{
    public class RaceResultsData
    {
        public string RaceId;
        public RaceDB.RaceData RaceData;
        public bool Won;

        /// <summary>
        /// The player's race samples, one row per sample.
        /// </summary>
        public List<float[]> RaceTimes;
        public float BonusMultiplier;
        public Hashtable EmblemRecipe;
    }

    private RaceDBSparxAPI _raceDBSparxAPI;

    public static MatchManager Instance { get; private set; }

    public MatchManager()
    {
        Instance = this;
    }

    public override void Initialize(Config config)
    {
        _raceDBSparxAPI = new RaceDBSparxAPI(Hub.ApiEndPoint);
    }

    public override void Connect()
    {
        State = SubSystemState.Connected;
    }

    public override void Disconnect(bool isLogout)
    {
        State = SubSystemState.Disconnected;
    }

    public override void Async(string message, object payload)
    {
    }

    /// <summary>
    /// Makes the race the profile's current match; false when there is no race. A ranked race (PVP or
    /// crew battle) is raced against the server's recorded opponent: it is fetched for the active car
    /// first, false when the server gives none.
    /// </summary>
    public void ActivateMatch(RaceDB.RaceData raceData, EB.Action<bool> callback)
    {
        bool activated = raceData != null;
        if (activated)
        {
            Profile.Instance.CurrentMatchId = raceData.RaceID;
            if (raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
            {
                RankedRacesManager.Instance.GetOpponent(Profile.Instance.ActiveCarId, raceData.RaceID, (err, opponent) => callback(opponent != null));
                return;
            }
        }
        callback(activated);
    }

    /// <summary>
    /// Reports the finished race with the active car; the callback gets the rewards the server
    /// gave (null when it refused or did not answer).
    /// </summary>
    public void ResolveMatch(RaceResultsData results, EB.Action<RaceDBSparxAPI.RaceRewards> callback)
    {
        float[] raceTimes = Flatten(results.RaceTimes);
        _raceDBSparxAPI.ReportRaceCompleted(results.RaceId, results.Won, raceTimes, results.BonusMultiplier, Profile.Instance.ActiveCarId,
            (ArrayList openRaces, RaceDBSparxAPI.RaceRewards rewards) =>
            {
                Profile.Instance.CurrentMatchId = string.Empty;
                callback(rewards);
            });
    }

    /// <summary>
    /// Runs the race without driving it: won when the car's PI is at least the opponent's, then
    /// reported like a driven race.
    /// </summary>
    public void SimulateMatch(string matchType, string raceId, string carId, EB.Action<bool, RaceDBSparxAPI.RaceRewards> callback)
    {
        RaceDB.RaceData raceData = RaceDB.GetRaceData(raceId);
        OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(carId);
        bool won = raceData != null && car != null && car.pi >= raceData.OpponentPI;
        _raceDBSparxAPI.ReportRaceCompleted(raceId, won, new float[0], 1.0f, carId,
            (ArrayList openRaces, RaceDBSparxAPI.RaceRewards rewards) =>
            {
                callback(won, rewards);
            });
    }

    private static float[] Flatten(List<float[]> rows)
    {
        List<float> values = new List<float>();
        if (rows != null)
        {
            foreach (float[] row in rows)
            {
                values.AddRange(row);
            }
        }
        return values.ToArray();
    }
}
