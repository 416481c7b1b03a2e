/*
 * A SubSystem that keeps the static RaceDB in step with the server. On Connect it resets RaceDB
 * and fills it from the "nextRaces" block of the login data, and later Async messages refresh it,
 * refetch it or patch a single race. Server fetches go through a RaceDBSparxAPI that is created in
 * Initialize, so Initialize has to run before any fetch. Reporting a completed race is handed on
 * to MatchManager.ResolveMatch. OnRaceDBRePopulated fires after each next-available repopulation,
 * and OnRaceDBAsync fires after each Async message with the message's lower-cased name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB;
using EB.Sparx;
using PerformanceUpgrades;

/*
 * A manager that interacts with the Current Race Database and with Sparx API to update this information
 */
public class RaceDBManager : SubSystem, EB.Sparx.Updatable {

    /// <summary>
    /// Filled by AddReportingClient.
    /// </summary>
    List<IRaceDBClient> _reportingClients;
    /// <summary>
    /// Null until Initialize creates it from the hub's API endpoint.
    /// </summary>
    RaceDBSparxAPI _raceDBSparxAPI;

    // Events
    public event EB.Action<string> OnRaceDBAsync;
    /// <summary>
    /// Raised by RepopulateNextAvailableRaceDB, and not by the debug full-database reload.
    /// </summary>
    public event EB.Action OnRaceDBRePopulated;


	/// <summary>
	/// Each construction overwrites the static Instance with the newest manager.
	/// </summary>
	public RaceDBManager() {
        Instance = this;
        _reportingClients = new List<IRaceDBClient>();
	}

    public static RaceDBManager Instance { get; private set; }

    /// <summary>
    /// Null clients are ignored; adding the same client twice adds it twice.
    /// </summary>
    public void AddReportingClient(IRaceDBClient client) {
        if (client != null) {
            _reportingClients.Add(client);
        }
    }

    /*
    * Reports a raceOutcome, triggering the server to update statistics 
    * etc based on the result and awarding the player if appropriate.  
    */
    public void ReportRaceCompleted(string raceId, bool won, List<float[]> raceTimes, float bonusMultiplier, string carId, Hashtable emblemRecipe, MonoBehaviour monobehaviour, EB.Action<RaceDBSparxAPI.RaceRewards> callback = null) {
        RaceDB.RaceData raceData = RaceDB.GetRaceData(raceId);
        MatchManager.RaceResultsData raceResultsData = new MatchManager.RaceResultsData();
        raceResultsData.RaceId = raceId;
        raceResultsData.RaceData = raceData;
        raceResultsData.Won = won;
        raceResultsData.RaceTimes = raceTimes;
        raceResultsData.BonusMultiplier = bonusMultiplier;
        raceResultsData.EmblemRecipe = emblemRecipe;

        EB.Debug.Log("RaceDBManager.ReportRaceCompleted(..): won: " + won);

        // Resolve Match
        MatchManager.Instance.ResolveMatch(raceResultsData, BlockingUiAction.Wrap<RaceDBSparxAPI.RaceRewards>(monobehaviour, FastBlockerFlag.DelayedServerCommunication, (raceRewards) => {
            // Runs through a BlockingUiAction bound to the given MonoBehaviour with the
            // DelayedServerCommunication flag; the optional callback receives the rewards that
            // ResolveMatch produced.
            EB.Debug.Log("RaceDBManager.ReportRaceCompleted(..): raceRewards: " + raceRewards);
            if (callback != null) {
                callback(raceRewards);
            }
        }));
    }

    /*
    * Triggers the API to call Sparx in order to fetch the nextAvailableRaces
    * to keep the next available races automatically updated. 
    */
    public void FetchNextAvailableRacesAndUpdateRaceDB(EB.Action<List<RaceDB.RaceData>> callback = null) {
        // Always wipes the next-available data before refilling it. A failed request makes
        // RaceDBSparxAPI return an empty list, so the data is cleared and the callback receives an
        // empty list.
        _raceDBSparxAPI.FetchNextAvailableRaces((ArrayList availableRaces) => {
            List<RaceDB.RaceData> nextAvailableRaces = ExtractRaceData(availableRaces);

            RepopulateNextAvailableRaceDB(nextAvailableRaces, true);

            if (callback != null) {
                callback(nextAvailableRaces);
            }
        });
    }

	/*
	 * Fetches the entire RaceDB from the server for debugging purposes. 
	 */
	public void DebugFetchEntireRaceDBAndUpdateRaceDB(EB.Action<List<RaceDB.RaceData>> callback = null) {
		// Replaces the debug full-race database and does not raise OnRaceDBRePopulated.
		_raceDBSparxAPI.DebugFetchEntireRaceDB((ArrayList races) => {
			List<RaceDB.RaceData> completeRaceDBFromServer = ExtractRaceData(races);

			DebugRepopulateCompleteRaceDB(completeRaceDBFromServer);

			if (callback != null) {
				callback(completeRaceDBFromServer);
			}
		});
	}
    /*
     * Helper method that takes the raceData from Sparx and populates the NextAvailableRaceDB 
     */
	private void RepopulateNextAvailableRaceDB(List<RaceDB.RaceData> raceDataList, bool wipe = true) {
        // With wipe false, only the categories that appear in the new data are cleared; for
        // example, data holding only category A leaves category B's entries in place. The
        // Hashtable is used as a set of categories.
        if (!wipe) {
            Hashtable raceCategories = new Hashtable();

            foreach (RaceDB.RaceData raceData in raceDataList) {
                RaceDB.RACE_CATEGORY raceCategory = raceData.RaceCategory;

                if (!raceCategories.ContainsKey(raceCategory)) {
                    raceCategories[raceCategory] = true;
                }
            }

            RaceDB.ClearNextAvailableRaceDB(raceCategories);
        }
        else {
            // With wipe true, null is passed in place of a category set.
            RaceDB.ClearNextAvailableRaceDB(null);
        }


        // Each race is also written to the original database with false, while the
        // opponent-updated path writes with true.
        foreach (RaceDB.RaceData raceData in raceDataList) {
            RaceDB.AddRaceDataToNextAvailableRaceDB(raceData);
            RaceDB.AddRaceDataToOriginalRaceDB (raceData, false);
        }
		
		// Raised after the clear and all adds have finished, so listeners see the complete new
		// set.
		if(OnRaceDBRePopulated != null) {
			OnRaceDBRePopulated();
		}
    }

	private void DebugRepopulateCompleteRaceDB(List<RaceDB.RaceData> raceDataList) {
		RaceDB.DebugClearCompleteRaceDB();

		foreach (RaceDB.RaceData raceData in raceDataList) {
			RaceDB.DebugAddRaceDataToEntireRaceDB(raceData);
		}
	}

    /*
    * Transforms the ArrayList into proper race data classes 
    */
    static public List<RaceDB.RaceData> ExtractRaceData(ArrayList availableRaces) {
        // Makes one RaceData per element, in order; each element is passed to the constructor as a
        // raw object.
        List<RaceDB.RaceData> raceDataList = new List<RaceDB.RaceData>();

        foreach (object raceData in availableRaces) {
            raceDataList.Add(new RaceDB.RaceData(raceData));
        }

        return raceDataList;
    }

    static public List<RaceDB.ChapterData> ExtractChapterData(ArrayList chapters) {
        var chapterData = new List<RaceDB.ChapterData>();

        foreach (object chapter in chapters) {
            chapterData.Add(new RaceDB.ChapterData(chapter));
        }

        return chapterData;
    }

    /// <summary>
    /// Same conversion as ExtractRaceData, producing CompletedRace entries.
    /// </summary>
    static private List<RaceDB.CompletedRace> ExtractCompletedRaces(ArrayList completedRaces) {
        List<RaceDB.CompletedRace> raceDataList = new List<RaceDB.CompletedRace>();

        foreach (object completedRace in completedRaces) {
            raceDataList.Add(new RaceDB.CompletedRace(completedRace));
        }

        return raceDataList;
    }

    public RaceDB.SimRaceSettings ExtractSimRaceSettings(object simSettings) {
        RaceDB.SimRaceSettings data = new RaceDB.SimRaceSettings(simSettings);
        return data;
    }

	/*
	 *  ---------- SubSystem ----------
	 */

	#region SubSystem
	public override void Initialize(EB.Sparx.Config config) { 
        // NOTE: The Sparx API is available here.
        _raceDBSparxAPI = new RaceDBSparxAPI(Hub.ApiEndPoint);
    }

    public bool UpdateOffline {
        get { return false; }
    }

	/// <summary>
	/// Reset comes first. Missing login keys fall back to empty collections, so empty login data
	/// still leaves the subsystem Connected with an empty database.
	/// </summary>
	public override void Connect() {
        RaceDB.Reset();

        // Fetch data from Login response.
        Hashtable results = Dot.Object("nextRaces", Hub.LoginManager.LoginData, new Hashtable());
        ArrayList raceData = Dot.Array("raceData", results, new ArrayList());
        // Update RaceDB with raceData
        RepopulateNextAvailableRaceDB(ExtractRaceData(raceData), true);

        // Update chapter info.
        RaceDB.SetChapterData(
            ExtractChapterData(
                Dot.Array("chapterData", results, new ArrayList())));

        // Update Race Info(difficulty) in Sim mode
        RaceDB.SetSimRaceSettings(
            ExtractSimRaceSettings(
                Dot.Object("simMultipliers", results, new Hashtable())));

        State = SubSystemState.Connected;
	}

	public override void Async(string message, object payload) {
        // Lower-casing makes matching case-insensitive; unrecognised messages change nothing but
        // still raise OnRaceDBAsync.
        switch (message.ToLower()) {
            case "refresh":
                // "wipeExisting" defaults to true, giving a full replace unless the server asks
                // for a per-category merge.
                bool wipe = Dot.Bool("wipeExisting", payload, true);
                RepopulateNextAvailableRaceDB(ExtractRaceData(Dot.Array("raceData", payload, new ArrayList())), wipe);
                
                // Unlike Connect, chapter data and sim settings are only replaced when the payload
                // actually includes them.
                ArrayList chapters = Dot.Array("chapterData", payload, null);
                if (chapters != null) {
                    RaceDB.SetChapterData(ExtractChapterData(chapters));
                }

                Hashtable simMultipliers = Dot.Object("simMultipliers", payload, null);
                if (simMultipliers != null) {
                    RaceDB.SetSimRaceSettings(ExtractSimRaceSettings(simMultipliers));
                }

                break;

            case "fetch":
                FetchNextAvailableRacesAndUpdateRaceDB();
                break;

            case "opponent-updated":
                // Ignore updates if the Setup is restarting.
                if (Setup.Instance == null || !Setup.Instance.Restarting) {
                    // The raceId picks which known race to patch; the other fields default to
                    // empty values.
                    string raceId = Dot.String("raceId", payload, string.Empty);
                    Hashtable opponentCar = Dot.Object("opponentCar", payload, new Hashtable());
                    Hashtable opponent = opponentCar;

                    // A race id that is not in RaceDB leaves everything unchanged.
                    RaceDB.RaceData raceData = RaceDB.GetRaceData(raceId);
                    if (raceData != null) {
                        // Update Race Info
                        raceData.UpdateRaceIcon(Dot.String("raceIcon", payload, string.Empty));

                        // Update Opponent
                        raceData.UpdateOpponentName(Dot.String("opponentName", payload, string.Empty));
                        raceData.UpdateOpponentVisualUpgrades(Dot.String("opponentVisuals", payload, string.Empty));
                        raceData.UpdateTextureMapping(Dot.String("textureMap", payload, string.Empty));
                        raceData.UpdateOpponent(opponent);

                        // Save updated race data
                        raceData.UpdateObjective((Hashtable) payload);
                        // The patched race is written back to both databases, with true for the
                        // original one.
                        RaceDB.AddRaceDataToNextAvailableRaceDB(raceData);
                        RaceDB.AddRaceDataToOriginalRaceDB(raceData, true);
                    }
                }
                break;
        }

        if (OnRaceDBAsync != null) {
            OnRaceDBAsync(message.ToLower());
        }
	}

	// Updatable {}
	public void Update() {
    }
		
	/// <summary>
	/// Clears RaceDB on every disconnect, whether or not it is a logout.
	/// </summary>
	public override void Disconnect(bool isLogout) {
        RaceDB.Reset();
	}
	#endregion
}
