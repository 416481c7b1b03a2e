/*
 * Passes server tutorial data to TutorialManager.Instance. Data that reaches OnData overwrites the
 * tutorial database with the "data" table of the first "tutorialData" entry, and then user
 * tutorial data is refreshed. The Async messages "overwrite" and "merge" apply a payload table in
 * either mode. Connect and Disconnect both call TutorialManager.Instance.Initialize, and Connect
 * does so before the base class connects.
 */
using UnityEngine;
using System.Collections;
using EB.Sparx;
using System.Collections.Generic;

public class FastSparxTutorialManager : AutoRefreshingManager
{
	public static int apiVersion = 1;
	public static FastSparxTutorialManager Instance { get; private set; }
	
	List<ITutorialDBClient> _reportingClients;
	
	/// <summary>
	/// Registers with the base class under "tutorialdata" and the static apiVersion, which is read
	/// at construction.
	/// </summary>
	public FastSparxTutorialManager() : base("tutorialdata", apiVersion)
	{
		Instance = this;
		_reportingClients = new List<ITutorialDBClient>();
	}
	
	public void AddReportingClient(ITutorialDBClient client)
	{
		if(client != null)
		{
			_reportingClients.Add (client);
		}
	}
	
	public override void Initialize(EB.Sparx.Config config)
	{
		base.Initialize(config);
	}
	
	// IUpdateable
    public bool UpdateOffline { get { return false; } }
	
	// Sparx request manager messages
	public override void Async(string message, object payload)
	{
		Hashtable table = payload as Hashtable;
		// Payloads that are not a Hashtable are dropped, as are all messages while TutorialManager
		// has no instance.
		if (table == null || TutorialManager.Instance == null)
		{
			return;
		}
		
		switch(message.ToLower())
		{
			case "overwrite":
				UpdateTutorialDB(table, true);
				break;
				
			case "merge":
				UpdateTutorialDB(table, false);
				break;
		}
    }
	
	public override void OnData(Hashtable data, EB.Action<bool> callback)
	{
		// Reports success without touching the tutorial database, so the caller proceeds as if the
		// data had loaded.
		if(DebugSettings.DisableSparxTutorialTuning == true)
		{
			if(callback != null)
			{
				callback(true);
			}
			return;
		}
		
		// Pull out the tutorial data and send it to tutorial manager
		ArrayList tutorialDataArray = EB.Dot.Array("tutorialData", data, null);
		// Entries after index 0 are ignored, and an empty or missing array only logs an error.
		if (tutorialDataArray != null && tutorialDataArray.Count >= 1)
		{
			UpdateTutorialDB(EB.Dot.Object("data", tutorialDataArray[0], new Hashtable()), true); // Only the first entry is used
			TutorialManager.Instance.UpdateUserTutorialData();
		}
		else
		{
			Debug.LogError("No tutorial data received from the server");
		}
		
		// Reached on both branches above, so the callback reports true even when no tutorial data
		// arrived.
		if(callback != null)
		{
			callback(true);
		}
	}
	
	void UpdateTutorialDB(Hashtable data, bool overwrite)
	{
		if (overwrite)
		{
			TutorialManager.Instance.OverwriteTutorialDB(data);
		}
		else
		{
			TutorialManager.Instance.MergeTutorialDB(data);
		}
	}
	
	public override void Connect()
	{
		TutorialManager.Instance.Initialize();
		base.Connect();
	}
	
	public override void Disconnect(bool isLogout)
	{
		TutorialManager.Instance.Initialize();
	}
}
