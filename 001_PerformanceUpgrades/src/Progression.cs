using System.Collections.Generic;

/// <summary>
/// The player's story progress in this session: how often each race was won and lost (counted when
/// the server has taken the result, see Profile.AddRaceWon/AddRaceLost) and the last story race won.
/// </summary>
public class Progression
{
    // Keys of one reward entry in the step data sent with an admin "step" redeem.
    public const string ITEM_CATEGORY_KEY = "category";
    public const string ITEM_TYPE_KEY = "type";
    public const string ITEM_DATA_KEY = "data";
    public const string ITEM_QUANTITY_KEY = "quantity";

    private static readonly Progression _instance = new Progression();

    private readonly Dictionary<string, Race> _races = new Dictionary<string, Race>();

    public static Progression Instance
    {
        get { return _instance; }
    }

    public string LastWonStoryRaceID { get; set; }

    public void AddRaceWon(string raceId)
    {
        GetOrAddRace(raceId).Won++;
    }

    public void AddRaceLost(string raceId)
    {
        GetOrAddRace(raceId).Lost++;
    }

    public int TotalWon(string raceId)
    {
        Race race = SafeGetRace(raceId);
        return race != null ? race.Won : 0;
    }

    public int TotalLost(string raceId)
    {
        Race race = SafeGetRace(raceId);
        return race != null ? race.Lost : 0;
    }

    /// <summary>A race is completed once it has been won.</summary>
    public bool IsRaceCompleted(string raceId)
    {
        return TotalWon(raceId) > 0;
    }

    /// <summary>Whether the race has been raced at all; false for a null or empty id.</summary>
    public bool SafeHasRaceProgress(string raceId)
    {
        return SafeGetRace(raceId) != null;
    }

    /// <summary>The progress of a race that has been raced, else null (also for a null or empty id).</summary>
    public Race SafeGetRace(string raceId)
    {
        Race race = null;
        if (!string.IsNullOrEmpty(raceId))
        {
            _races.TryGetValue(raceId, out race);
        }
        return race;
    }

    private Race GetOrAddRace(string raceId)
    {
        Race race = SafeGetRace(raceId);
        if (race == null)
        {
            race = new Race(raceId);
            _races[raceId] = race;
        }
        return race;
    }
}
