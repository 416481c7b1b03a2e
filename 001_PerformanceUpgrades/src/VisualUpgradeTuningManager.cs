/*
 * Keeps the client's visual upgrade tuning in step with the server. Connect applies any tuning
 * entries and database hash carried in the login data. Later, a "fetch" message or a direct call
 * asks VisualUpgradeTuningSparxAPI for the tuning database, passing the last known hash, and each
 * returned entry is deserialized and handed to CarDB. The stored hash is the only state carried
 * between fetches. Initialize must run before any fetch, because it creates the API object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using EB.Sparx;

public class VisualUpgradeTuningManager : SubSystem, Updatable
{
    public static VisualUpgradeTuningManager Instance { get; private set; }

    public VisualUpgradeTuningManager()
    {
        // The singleton is set at construction rather than in Initialize, so Instance is available
        // as soon as the object exists.
        Instance = this;
        _reportingClients = new List<IVisualUpgradeTuningClient>();
    }

    public void AddReportingClient(IVisualUpgradeTuningClient client)
    {
        if (client != null)
        {
            _reportingClients.Add(client);
        }
    }

    private void UpdateVisualUpgradeMetaData(List<VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes> vuTuningDataList)
    {
        foreach (VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes vuTuningData in vuTuningDataList)
        {
            CarDB.UpdateVisualUpgradeMetaData(vuTuningData);
        }
    }

    /// <summary>
    /// When the debug setting skips tuning, the callback gets false and no request is sent.
    /// Otherwise the callback gets true whenever the API answers, including its failure path, which
    /// hands back an empty Hashtable; the hash then becomes empty and no entries are applied.
    /// </summary>
    public void FetchVisualUpgradeTuningDB(EB.Action<bool> callback = null)
    {
        if ((bool)DebugSettings.DoNotLoadVuTuning)
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }
        _vuTuningSparxAPI.FetchVisualUpgradeTuningDB(_tuningDataHash,delegate(Hashtable tuningData){
            _tuningDataHash = EB.Dot.String("dbHash",tuningData,string.Empty);

            // update client tuning data
            UpdateVisualUpgradeMetaData(ExtractVisualUpgradeTuningData(EB.Dot.Array("tuningData", tuningData, new ArrayList())));

            //invoke callback
            if (callback != null)
            {
                callback(true);
            }
        });
    }

    public static List<VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes> ExtractVisualUpgradeTuningData(ArrayList tuninaData)
    {
        List<VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes> vuTuningList = new List<VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes>();
        // Entries keep their server order, and one that fails to deserialize is added as null.
        foreach(object data in tuninaData)
        {
            vuTuningList.Add(VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes.DeserializeData(data));
        }
        return vuTuningList;
    }

    public override void Initialize(Config config)
    {
        _vuTuningSparxAPI = new VisualUpgradeTuningSparxAPI(base.Hub.ApiEndPoint);
    }

    public bool UpdateOffline { get { return false; } }

    public override void Connect()
    {
        if (!(bool)DebugSettings.DoNotLoadVuTuning)
        {
            Hashtable vuTuning = EB.Dot.Object("vuTuning", base.Hub.LoginManager.LoginData, new Hashtable());
            _tuningDataHash = EB.Dot.String("dbHash", vuTuning, string.Empty);
            // With no hash in the login data, the hash of the client's own CarDB metadata is used,
            // so the next fetch sends the hash of the data the client already holds.
            if (string.IsNullOrEmpty(_tuningDataHash))
            {
                // API does not yet support send login event to dispatch the dbhash, so we fetch whatever is on the client
                _tuningDataHash = CarDB.CarMetaDataDBHash;
            }
            UpdateVisualUpgradeMetaData(ExtractVisualUpgradeTuningData(EB.Dot.Array("tuningData", vuTuning, new ArrayList())));
        }
        // The subsystem reports Connected even when tuning loading is switched off.
        State = SubSystemState.Connected;
    }

    public override void Async(string message, object payload)
    {
        // Messages are lowercased, so matching ignores case, and a fetch started here has no
        // callback.
        switch (message.ToLower())
        {
            case "fetch":
                FetchVisualUpgradeTuningDB();
                break;
        }
    }

    public void Update() { }
    
    public override void Disconnect(bool isLogout) { }

    public class VisualUpgradeTuningSet
    {
        public List<VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes> visualUpgradeTuningAttributes = new List<VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes>();
        public string name;
        public string hash;
    }

    private List<IVisualUpgradeTuningClient> _reportingClients;
    private VisualUpgradeTuningSparxAPI _vuTuningSparxAPI;
    private string _tuningDataHash = string.Empty;
}
