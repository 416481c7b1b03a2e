/*
 * Asks the server's ranked races endpoint for an opponent for a given car and race, retrying the
 * request up to three times. The callback gets either an error string or the result hashtable.
 */
using System;
using System.Collections;
using EB.Sparx;
using UnityEngine;

public class RankedRacesAPI : MonoBehaviour {
    #region Fields
    private const int RankedRacesAPIVersion = 1;
    private EB.Sparx.EndPoint _api;
    #endregion

    public RankedRacesAPI(EB.Sparx.EndPoint api) {
        this._api = api;
    }
    
    #region Interface
    //---------------------------------------------------------------------------------------
    //	GetOpponent
    //---------------------------------------------------------------------------------------
    public void GetOpponent(string carId, string raceId, EB.Action<string, Hashtable> callback) {
        EB.Sparx.Request matchRequest = this._api.Get("/rankedraces/findRankedOpponent");
        matchRequest.AddData("carId", carId);
        matchRequest.AddData("api", RankedRacesAPIVersion);
        matchRequest.AddData("raceId", raceId);
        // Allows three retries before the response is treated as failed.
        matchRequest.numRetries = 3;

        this._api.Service(matchRequest,
            delegate(EB.Sparx.Response result) {
                if (callback != null) { 
                    // Exactly one callback argument is non-null: the hashtable on success, or the
                    // error text on failure; nothing is called when callback is null.
                    if (result.sucessful) {
                        callback(null, result.hashtable);
                    } else {
                        callback(result.error.ToString(), null);
                    }
                }
            }
        );
    }
    #endregion
}
