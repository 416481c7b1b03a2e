/*
 * Keeps CarDB's car metadata in step with server tuning data. On Connect it calls CarDB.Initialize
 * and, unless DoNotLoadCarTuning is set, applies the tuning list and hash carried in the login
 * data. It then loads engine part parameters, sets the updated flag and raises
 * OnCarTuningCompleted. A later "fetch" message through Async calls FetchCarTuningDB, which sends
 * the stored hash through CarTuningSparxAPI and applies the returned list the same way. Initialize
 * must run before any fetch, because it creates the API object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class CarTuningManager : SubSystem, Updatable
{
	public class CarTuningSet
	{
		public string name;
		public string hash;
		public List<CarTuningSparxAPI.CarTuningAttributes> carTuningAttributes = new List<CarTuningSparxAPI.CarTuningAttributes>();
	}

	
	public EB.Action OnCarTuningCompleted;
	private List<ICarTuningClient> _reportingClients;
	
	
	/// <summary>
	/// Sent as "dbHash" with each fetch and replaced by the "dbHash" the server returns; if the
	/// reply lacks that key, it becomes string.Empty.
	/// </summary>
	string _tuningDataHash = string.Empty;
	CarTuningSparxAPI _carTuningSparxAPI;
	bool _carTuningUpdated = false;
	
	public static CarTuningManager Instance { get; private set; }
	public bool CarTuningUpdated {get{return _carTuningUpdated;}}
	
	public CarTuningManager()
	{
		Instance = this;
		_reportingClients = new List<ICarTuningClient>();
	}
	
	public void AddReportingClient(ICarTuningClient client)
	{
		if(client != null)
		{
			_reportingClients.Add (client);
		}
	}
	
	void UpdateCarMetaData(List<CarTuningSparxAPI.CarTuningAttributes> carTuningDataList)
	{
		foreach (CarTuningSparxAPI.CarTuningAttributes tuningData in carTuningDataList)
		{
			CarDB.UpdateCarMetaData(tuningData);
		}
	}
	
	public void FetchCarTuningDB(EB.Action<bool> callback = null)
	{
		if(DebugSettings.DoNotLoadCarTuning == true)
		{
			if(callback != null)
			{
				callback(false);
			}
			
			return;
		}
		
		// When the request fails, CarTuningSparxAPI hands this lambda an empty Hashtable. The hash
		// then resets to empty, no entries are applied, and the callback still receives true.
		_carTuningSparxAPI.FetchCarTuningDB(_tuningDataHash, tuningData =>
		{
			_tuningDataHash = EB.Dot.String("dbHash", tuningData, string.Empty);
			UpdateCarMetaData(ExtractCarTuningData(EB.Dot.Array("tuningData", tuningData, new ArrayList())));
			
			if(callback != null)
			{
				callback(true);
			}
			
			if(OnCarTuningCompleted != null)
			{
				OnCarTuningCompleted.Invoke();
			}
		});
	}
	
	/// <summary>
	/// Produces one entry per input element; an element that fails to deserialize is added as null
	/// and later passed to CarDB.UpdateCarMetaData as it is.
	/// </summary>
	public static List<CarTuningSparxAPI.CarTuningAttributes> ExtractCarTuningData(ArrayList tuninaData)
	{
		List<CarTuningSparxAPI.CarTuningAttributes> tuningAttributes = new List<CarTuningSparxAPI.CarTuningAttributes>();
		
		foreach (object tuningData in tuninaData)
		{
			tuningAttributes.Add(CarTuningSparxAPI.CarTuningAttributes.DeserializeData(tuningData));
		}
		
		return tuningAttributes;
	}
	
	/// <summary>
	/// This is the only place _carTuningSparxAPI is assigned, so FetchCarTuningDB depends on
	/// Initialize having run first.
	/// </summary>
	public override void Initialize(EB.Sparx.Config config)
	{
		_carTuningSparxAPI = new CarTuningSparxAPI(Hub.ApiEndPoint);
	}
	
	// IUpdateable
    public bool UpdateOffline { get { return false; } }
	
	public override void Connect()
	{
		// Initialize the database
		_carTuningUpdated = false;
		CarDB.Initialize();

		if(DebugSettings.DoNotLoadCarTuning == false)
		{
			// Load the car tuning data update
			Hashtable carTuningDataUpdate = EB.Dot.Object("carTuningData", Hub.LoginManager.LoginData, new Hashtable());
			_tuningDataHash = EB.Dot.String("dbHash", carTuningDataUpdate, string.Empty);
			// If the login data has no tuning hash, CarDB's own hash is used, so the next fetch
			// reports the version CarDB already holds.
			if(string.IsNullOrEmpty(_tuningDataHash))
			{
				_tuningDataHash = CarDB.CarMetaDataDBHash;
			}
			UpdateCarMetaData(ExtractCarTuningData(EB.Dot.Array("tuningData", carTuningDataUpdate, new ArrayList())));
		}

		// Load the car tuning parameters
		
		Hashtable carPartsData = EB.Dot.Object("parts", Hub.LoginManager.LoginData, new Hashtable());
		CarDB.UpdateEngineCarPartParameterDB(EB.Dot.Object("tuningData", carPartsData, new Hashtable()));
		
		// Set even when tuning loading is skipped by DoNotLoadCarTuning, since the part parameters
		// above are still loaded.
		_carTuningUpdated = true;
		if(OnCarTuningCompleted != null)
		{
			OnCarTuningCompleted.Invoke();
		}
		
		State = SubSystemState.Connected;
	}
	
	
	// Sparx request manager messages
	public override void Async(string message, object payload)
	{
		// Matched case-insensitively, so "Fetch" also triggers a fetch; the payload is ignored and
		// other messages do nothing.
		switch(message.ToLower())
		{
			case "fetch":
				FetchCarTuningDB();
				break;
		}
    }
	
	public void Update()
	{
		
	}
	
	public override void Disconnect(bool isLogout)
	{
		_carTuningUpdated = false;
		CarDB.Initialize();
	}
}
