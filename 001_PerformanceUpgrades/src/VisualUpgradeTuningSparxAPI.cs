/*
 * Wraps the server endpoint for visual upgrade tuning data. VisualUpgradeAttributes maps short
 * server keys to named fields through Serializable tags and is filled by
 * Serialization.Deserialize. FetchVisualUpgradeTuningDB sends the client's database hash as a GET
 * through Fetch and RunSparxRequest, which add an api version parameter to the request. It always
 * reduces the reply to a Hashtable for its callback, and that table is empty on failure.
 */
using UnityEngine;
using EB;
using EB.Sparx;
using System.Collections;
using System.Reflection;

public class VisualUpgradeTuningSparxAPI
{
    [Serializable(Tag = "tuningData")]
    public class VisualUpgradeAttributes
    {
        [Serializable(Tag = "id")]
        public string visualUpgradeName;
        [Serializable(Tag = "vuc")]
        public int visualUpgradeCategory;
        [Serializable(Tag = "scn")]
        public string visualUpgradeSubCategoryName;
        [Serializable(Tag = "uin")]
        public string visualUpgradeUIName;
        [Serializable(Tag = "ip")]
        public string visualUpgradeUIIconPath;
        [Serializable(Tag = "l")]
        public bool visualUpgradeLocked;
        [Serializable(Tag = "sb")]
        public float visualUpgradeStyleBonus;
        [Serializable(Tag = "oem")]
        public bool visualUpgradeOEM;
        [Serializable(Tag = "so")]
        public int visualUpgradeUIScreenOrder;
        [Serializable(Tag = "dt")]
        public int visualUpgradeDeviceType;
        [Serializable(Tag = "h")]
        public bool visualUpgradeHidden;
        [Serializable(Tag = "nw")]
        public bool visualUpgradeNew;
        [Serializable(Tag = "tp")]
        public string visualUpgradeTexturePath;
        
        /// <summary>
        /// Returns null after logging when the data cannot be deserialized, so callers must allow
        /// null entries.
        /// </summary>
        public static VisualUpgradeAttributes DeserializeData(object data)
        {
            VisualUpgradeAttributes ret = new VisualUpgradeAttributes();
            if (Serialization.Deserialize(data,ref ret))
            {
                return ret; 
            }
            UnityEngine.Debug.LogError("There was a problem deserializing visualUpgradeTuning data");
            return null;
        }

        /// <summary>
        /// Uses reflection to list every public instance field as one "name: value" line, adds a
        /// separator, and writes it all in a single log call.
        /// </summary>
        public void DebugPrintValues()
        {
            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            string debugValues = string.Empty;
            foreach (FieldInfo fieldInfo in fields)
            {
                debugValues += fieldInfo.Name + ": " + fieldInfo.GetValue(this) + "\n";
            }
            debugValues += "-----------------------------------\n-----------------------------------\n";
            UnityEngine.Debug.Log("VisualUpgradeTuningAttribute Values \n" + debugValues);
        }
    }

    public VisualUpgradeTuningSparxAPI(EndPoint api)
    {
        _endpointAPI = api;
    }

    /// <summary>
    /// On success the callback receives the response's "result" table, or an empty one if that key
    /// is missing. On failure it receives an empty table, so it cannot tell a failure from an empty
    /// result. With no callback, the reply is dropped.
    /// </summary>
    public void FetchVisualUpgradeTuningDB(string tuningDataHash, Action<Hashtable> callback = null)
    {
        Hashtable parameters = new Hashtable(){{"dbHash",tuningDataHash}};
        Fetch("/performance_upgrades/vuTuningData", parameters, delegate(Response response)
        {
            if (callback != null)
            {
                if (response.sucessful)
                {
                    callback(Dot.Object("result", response.result, new Hashtable()));
                }
                else
                {
                    //Something bad probably happened, let the game continue with current tuning
                    UnityEngine.Debug.LogError("No response from the server for vuTuningData");
                    callback(new Hashtable());
                }
            }
        });
    }
  
    private void Post(string query, Hashtable parameters, Action<Response> callback = null)
    {
        Request request = _endpointAPI.Post(query);
        RunSparxRequest(request, parameters, delegate(Response response)
        {
            if (callback != null)
            {
                callback(response);
            }
        });
    }

    private void Fetch(string query, Hashtable parameters, Action<Response> callback = null)
    {
        Request request = _endpointAPI.Get(query);
        RunSparxRequest(request, parameters, delegate(Response response)
        {
            if (callback != null)
            {
                callback(response);
            }
        });
    }
    
    /// <summary>
    /// Adds the api version to the caller's own Hashtable, so that table is changed. Hashtable.Add
    /// throws if an "api" key is already present, so a parameters table must not contain that key
    /// or be reused for a second request. Each entry is then sent as request data under its key's
    /// string form.
    /// </summary>
    private void RunSparxRequest(Request request, Hashtable parameters, Action<Response> callback = null)
    {
        parameters.Add("api", CAR_TUNING_SPARX_API_VERSION);
        foreach(DictionaryEntry entry in parameters)
        {
            request.AddData(entry.Key.ToString(), entry.Value);
        }
        _endpointAPI.Service(request, delegate(Response response)
        {
            if (callback != null)
            {
                callback(response);
            }
        });
    }

    private EndPoint _endpointAPI;
    /// <summary>
    /// Sent as the "api" parameter on every request made through RunSparxRequest.
    /// </summary>
    private readonly int CAR_TUNING_SPARX_API_VERSION = 1;
}
