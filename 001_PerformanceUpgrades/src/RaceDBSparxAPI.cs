using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

/*
* Using the Sparx API to communicate with the server
* in order to perform operations concerning the RaceDB 
*/
public class RaceDBSparxAPI {

    #region Class
    public class RaceRewards {
        public int xp;
        public int upgradePoints;
        public int softCurrency;
        public int hardCurrency;
        public int respectPoints;
        public int elitePoints;
        public int grindXp;

        public string partId;
        public string carId;
        
        public List<EB.Sparx.RedeemerItem> Redeemers;

        public RaceRewards(Hashtable data) {
            this.xp = EB.Dot.Integer("xp", data, 0);
            this.upgradePoints = EB.Dot.Integer("up", data, 0);
            this.softCurrency = EB.Dot.Integer("sc", data, 0);
            this.hardCurrency = EB.Dot.Integer("hc", data, 0);
            this.respectPoints = EB.Dot.Integer("rp", data, 0); 
            this.elitePoints = EB.Dot.Integer("ep", data, 0);
            this.grindXp = EB.Dot.Integer("gxp", data, 0);

            this.partId = EB.Dot.String("part", data, string.Empty);
            this.carId = EB.Dot.String("car", data, string.Empty);

            this.Redeemers = EB.Dot.List<EB.Sparx.RedeemerItem>("redeemers", data, new List<RedeemerItem>(), false);
        }
    }
    #endregion

    EB.Sparx.EndPoint _endpointAPI;
    /// <summary>
    /// Added to every request in RunSparxRequest as "api".
    /// </summary>
    public static readonly int RACE_DB_SPARX_API_VERSION = 2;

    public RaceDBSparxAPI(EB.Sparx.EndPoint api) {
        _endpointAPI = api;
    }

    /*
    * Send a request to Sparx through the API to post a raceOutcome 
    * to mark it complete on the server
    */
    public void ReportRaceCompleted(string raceId, bool won, float[] raceTimes, float bonusMultiplier, string carId, EB.Action<ArrayList, RaceRewards> callback = null) {
        Hashtable parameters = new Hashtable {
            { "id", raceId },
            { "won", won },
            { "raceTimes", raceTimes },
            { "raceBonusMultiplier", bonusMultiplier },
            { "carId", carId }
        };

        Post("/racedb/raceCompleted", parameters, (EB.Sparx.Response response) => {
            if (callback != null) {
                if (response.sucessful == true) {
                    // A missing "raceRewards" gives a RaceRewards with all counts at zero and
                    // empty strings.
                    Hashtable raceRewardsHash = EB.Dot.Object("raceRewards", response.result as Hashtable, new Hashtable());
                    Hashtable carConditionHash = EB.Dot.Object("carCond", raceRewardsHash, null);

                    RaceRewards raceRewards = new RaceRewards(raceRewardsHash);

                    // The car condition is updated only when the server sent "carCond".
                    if (carConditionHash != null) {
                        // Update the car's condition.
                        OwnedCarsManager.Instance.UpdateCarCondition(carId, carConditionHash);
                    }

                    // Chapter data is updated before the callback runs, so the callback already
                    // sees the new chapters.
                    ArrayList chapters = EB.Dot.Array("chapterData", response.result, null);
                    if (chapters != null) {
                        RaceDB.SetChapterData(RaceDBManager.ExtractChapterData(chapters));
                    }

                    callback(EB.Dot.Array("raceData", response.result, new ArrayList()), raceRewards);
                }
                else {
                    Debug.LogError("No response from the server for ReportRaceCompleted");
                    callback(null, null);
                }
            }
        });
    }

    /*
    * Send a request to Sparx through the API to check if 
    * given raceIds correspond to finished races or not 
    */
    public void IsRaceCompleted(List<string> raceIds, EB.Action<ArrayList> callback = null) {
        Hashtable parameters = new Hashtable {
            {"raceIds", EB.JSON.Stringify(EB.Serialization.Serialize(raceIds))}
        };

        Fetch("/racedb/IsRaceCompleted", parameters, (EB.Sparx.Response response) => {
            if (callback != null) {
                if (response.sucessful == true) {
                    callback(EB.Dot.Array("result", response.result, new ArrayList()));
                }
                else {
                    Debug.LogError("No response from the server for IsRaceCompleted");
                    callback(new ArrayList());
                }
            }
        });
    }

    /*
    * Send a request to Sparx in order to fetch all completed races for the user 
    */
    public void FetchCompletedRaces(EB.Action<Hashtable> callback = null) {
        Fetch("/racedb/completedRaces", new Hashtable(), (EB.Sparx.Response response) => {
            if (callback != null) {
                if (response.sucessful == true) {
                    // This can be null if the result is not a Hashtable.
                    callback(response.result as Hashtable);
                }
                else {
                    Debug.LogError("CompletedRace list could not be retrieved from the server");
                    callback(new Hashtable());
                }
            }
        });
    }

    /*
    * Send a request to Sparx in order to fetch all possible races 
    */
    public void FetchNextAvailableRaces(EB.Action<ArrayList> callback = null) {
        Fetch("/racedb/nextRaces", new Hashtable(), (EB.Sparx.Response response) => {
            if (callback != null) {
                if (response.sucessful == true) {
                    callback(EB.Dot.Array("raceData", response.result, new ArrayList()));
                }
                else {
                    Debug.LogError("NextAvailbleRace list could not be retrieved from the server");
                    callback(new ArrayList());
                }
            }
        });
    }

	/*
	 * Send a request to Sparx in order to fetch all races currently in the DB. 
	 */
	public void DebugFetchEntireRaceDB(EB.Action<ArrayList> callback = null) {
		Fetch("/racedb/allRaces", new Hashtable(), (EB.Sparx.Response response) => {
			if (callback != null) {
				if (response.sucessful == true) {
					callback(EB.Dot.Array("raceData", response.result, new ArrayList()));
				}
				else {
					Debug.LogError("Entire RaceDB list could not be retrieved from the server");
					callback(new ArrayList());
				}
			}
		});
	}

    /// <summary>
    /// Post and Fetch differ only in the HTTP method of the request they build.
    /// </summary>
    private void Post(string query, Hashtable parameters, EB.Action<EB.Sparx.Response> callback = null) {
        EB.Sparx.Request request = _endpointAPI.Post(query);

        RunSparxRequest(request, parameters, (EB.Sparx.Response response) => {
            if (callback != null) {
                callback(response);
            }
        });
    }

    private void Fetch(string query, Hashtable parameters, EB.Action<EB.Sparx.Response> callback = null) {
        EB.Sparx.Request request = _endpointAPI.Get(query);

        RunSparxRequest(request, parameters, (EB.Sparx.Response response) => {
            if (callback != null) {
                callback(response);
            }
        });
    }

    /*
    *  Sparx manages each API request in its own coroutine.
    *  If multiple API request responses will modify the same object,
    *  we could get a situation where a race condition corrupts the one of the object's state.
    */
    private void RunSparxRequest(EB.Sparx.Request request, Hashtable parameters, EB.Action<EB.Sparx.Response> callback = null) {        
        // Changes the caller's table; Add throws if "api" is already present, so the same
        // Hashtable cannot be sent twice.
        parameters.Add("api", RACE_DB_SPARX_API_VERSION);

        foreach (DictionaryEntry entry in parameters) {
            request.AddData(entry.Key.ToString(), entry.Value);
        }

        _endpointAPI.Service(request, (EB.Sparx.Response response) => {
            if (callback != null) {
                callback(response);
            }
        });
    }
}
