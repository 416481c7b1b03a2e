/*
 * Draws several debug menu pages with Unity's immediate-mode GUI: tutorials, jumping to a race,
 * completing races, gameplay options and engine tuner switches. Most buttons flip values in
 * DebugSettings or GameplayTuning. Completing tutorial groups starts a callback chain. Tutorial
 * completion leads to collecting the races linked to completed sequential tutorials, and those
 * races are then reported as won one after another. The shared _raceCompleteRequestInProgress flag
 * hides the completion buttons while that chain runs and is cleared when the last race is
 * reported. A separate _fetchingEntireRaceDB flag limits the race database fetch to one request at
 * a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QaEnvironment = PerformanceInfo.eENVIRONMENT;

public partial class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Runs on every GUI pass and lists each TUTORIAL_TYPE value with its groups from
	/// TutorialManager.Instance._tutorials, which must hold a list for every enum value or the
	/// indexer throws.
	/// </summary>
	private void Draw_Tutorials()
	{
		// Saves the background colour so that only the Reload button is red; it is restored right
		// after that button.
		Color oldColor = GUI.backgroundColor;
		GUI.backgroundColor = Color.red;

		if( GUILayout.Button( "--- Reload ---", GUILayout.MinWidth( 100f ) ) )
		{
			Reload();
		}
		
		GUI.backgroundColor = oldColor;
		
		
		if( GUILayout.Button( "Tutorial Info Toggle" ) )
		{
			DebugSettings.ShowTutorialInfo = !DebugSettings.ShowTutorialInfo;
		}
		
		// The completion buttons are not drawn while _raceCompleteRequestInProgress is true, so a
		// second chain of race reports cannot start over a pending one.
		if( !_raceCompleteRequestInProgress )
		{
			if( GUILayout.Button( "Set All Sequential Tutorials Completed" ) ) 
			{
				SetAllSequentialTutorialsComplete();
			}
			
			if( GUILayout.Button( "Set All Contextual Tutorials Completed" ) ) 
			{
				SetAllContextualTutorialsComplete();
			}
		}
		
		GUILayout.Space( 30 );
		
		foreach( TutorialManager.TUTORIAL_TYPE tutorialType in Enum.GetValues( typeof( TutorialManager.TUTORIAL_TYPE ) ) )
		{
			GUILayout.Label( tutorialType.ToString() );
			
			for( int i = 0; i < TutorialManager.Instance._tutorials[ tutorialType ].Count; i++ ) 
			{
				TutorialManager.TutorialGroup tutorialGroup = TutorialManager.Instance._tutorials[ tutorialType ][ i ];
				string status = string.Empty;
				
				// The colour is picked by status: green for completed and yellow for running.
				// Other statuses keep the current GUI.color, which is reset to white after each
				// group's button.
				if (tutorialGroup.Status == TutorialManager.TUTORIAL_STATUS.COMPLETED)
				{
					GUI.color = Color.green;
					status = " - Completed";
				}
				else if (tutorialGroup.Status == TutorialManager.TUTORIAL_STATUS.RUNNING)
				{
					GUI.color = Color.yellow;
					status = " - Runing...";
				}
				
                if (!_raceCompleteRequestInProgress)
                {
                    if (GUILayout.Button("Tutorial Group Id:" + tutorialGroup.GroupId + " - " + tutorialGroup.GroupName + status))
                    {
                        // Clicking group i completes that group and every earlier group of the
                        // same type that is not already completed. For example, clicking index 2
                        // when only group 0 is completed gathers groups 1 and 2.
                        List<TutorialManager.TutorialGroup> tutorialGroupsToComplete = new List<TutorialManager.TutorialGroup>();
                        for (int j = 0; j <= i; j++)
                        {
                            TutorialManager.TutorialGroup tutorialGroupToComplete = TutorialManager.Instance._tutorials[tutorialType][j];
                            if (tutorialGroupToComplete.Status != TutorialManager.TUTORIAL_STATUS.COMPLETED)
                            {
                                tutorialGroupsToComplete.Add(tutorialGroupToComplete);
                            }
                        }

                        // The bool passed to the completion callback is ignored. Once the groups
                        // are done, the races tied to completed sequential tutorials are reported.
                        TutorialManager.Instance.CompleteTutorialGroups(tutorialGroupsToComplete, 0, EB.SafeAction.Wrap<bool>(this, (tutorialGroupsCompleted) =>
                        {
                            this.CompleteRacesForCompletedTutorials();
                        }));
                    }
                }
				GUI.color = Color.white;
			}
			
			GUILayout.Space( 30 );
		}
	}
	
	/// <summary>
	/// Builds a distinct list of JumpToRaceID values from completed sequential tutorials. Null or
	/// empty IDs are skipped and repeated IDs are added once, keeping tutorial order.
	/// </summary>
	private void CompleteRacesForCompletedTutorials()
	{
		List<string> raceList = new List<string>();
        foreach (TutorialManager.Tutorial tutorial in TutorialManager.Instance.GetAllTutorials(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL))
        {
            if (tutorial.Status == TutorialManager.TUTORIAL_STATUS.COMPLETED &&
                !string.IsNullOrEmpty(tutorial.JumpToRaceID) &&
                !raceList.Contains(tutorial.JumpToRaceID))
            {
                raceList.Add(tutorial.JumpToRaceID);
            }
        }

		// Outside Live, a win is first recorded for the race currently loaded in RaceManager with
		// fixed result data, and the list is only reported once that call's callback fires. In
		// Live, reporting starts at once.
		if (PerformanceManager.Instance.Environment != QaEnvironment.Live)
		{
			Profile.Instance.AddRaceWon(
				RaceManager.Instance.RaceData.RaceID,
				RaceManager.Instance.RaceData,
				new List<float[]>() {
				new float[] { 50, 50, 4, 5, 10 }
				},
				1,
				new Hashtable(),
				EB.SafeAction.Wrap<RaceDBSparxAPI.RaceRewards>(this, rewards =>
				{
					this.ReportRaceCompleted( raceList, 0 );
				})
				);
		}
		else
		{
			this.ReportRaceCompleted( raceList, 0 );
		}
	}
	
	/// <summary>
	/// Reports races strictly one at a time, since each next call is made from the previous race's
	/// callback. When index reaches the count, the flag is cleared and the chain ends; an empty
	/// list clears it at once. With three races, indices 0, 1 and 2 are reported and the call with
	/// 3 clears the flag.
	/// </summary>
	private void ReportRaceCompleted( List<string> raceList, int index )
	{
        if (index >= raceList.Count)
        {
            _raceCompleteRequestInProgress = false;
            return;
        }

		// The next index is only requested if this race's callback is invoked. When match
		// activation fails, no callback runs and the chain stops at that race.
		this.ReportRaceCompleted( raceList[ index ], 
		( RaceDBSparxAPI.RaceRewards raceRewards ) => 
		             {
						this.ReportRaceCompleted( raceList, index + 1 );
					 }
					 );
	}
	
	/// <summary>
	/// Reports one race as won and passes the rewards, or null, to the optional callback. Outside
	/// Live, the race already loaded in RaceManager is not reported again and the callback gets
	/// null at once.
	/// </summary>
	private void ReportRaceCompleted( string raceId, EB.Action<RaceDBSparxAPI.RaceRewards> callback = null )
	{
		if (PerformanceManager.Instance.Environment != QaEnvironment.Live && RaceManager.Instance.RaceData.RaceID.Equals(raceId))
		{
			if( callback != null )
			{
				callback( null );
			}
		}
		else
		{
			// For an unknown race ID the callback still receives null, so a running chain moves on
			// to the next race.
			RaceDB.RaceData raceToWin = RaceDB.GetRaceData( raceId );
            if( raceToWin == null )
            {
				if( callback != null )
				{
					callback( null );
				}
				return;
            }

			// The match is activated before the win is recorded. The win uses the race ID, no race
			// data and a fixed result array, and it forwards the caller's callback.
			MatchManager.Instance.ActivateMatch( raceToWin, ( success ) =>
			                                    {
				if( success )
				{

					Profile.Instance.AddRaceWon(
						raceId,
						null,
						new List<float[]>() {
						new float[] { 2, 3, 4, 5, 10 }
						},
						1,
						new Hashtable(),
						callback
						);
				}
				else
				{
					// A failed activation is only logged; the callback is not called.
					EB.Debug.LogError( "Could not activate match {0}", raceId );
				}
			} );
		}
	}


	/// <summary>
	/// The garage button is always drawn, while the race list appears only after RaceDB holds race
	/// IDs.
	/// </summary>
	private void Draw_JumpToRace()
	{
		if( GUILayout.Button( "***** Jump to garage *****", GUILayout.MinWidth( 100 ) ) )
		{
			// Clears any race chosen earlier from this list before loading the garage.
			DebugSettings.JumpToRaceId = string.Empty;
			
			// Hides the menu and releases the blocking UI before the scene load starts.
			Show = false;
			ToggleBlockingUI( false );

			// Don't show startup info
			Setup.Instance.introDone = true;

			LoadGarage();
		}
		
		// While no race IDs are known, the entire race database is requested once.
		// _fetchingEntireRaceDB stops repeated GUI passes from sending more requests until the
		// callback clears it, and this pass draws no list.
		if( RaceDB.DebugGetEntireRaceIDList().Count == 0 )
		{
			if (!_fetchingEntireRaceDB)
			{
				_fetchingEntireRaceDB = true;
				
				RaceDBManager.Instance.DebugFetchEntireRaceDBAndUpdateRaceDB((List<RaceDB.RaceData> raceDataList) => 
				{
					_fetchingEntireRaceDB = false;
				});
			}

			return;
		}
		
		// highlight next races
		List<string> nextAvailableRaceIds = RaceDB.GetNextAvailableRaceIDList();
		
		List<string> raceIDList = RaceDB.DebugGetEntireRaceIDList();

		foreach( string id in raceIDList )
		{				
			// Races in the next-available list are drawn green; the colour is reset to white after
			// each button.
			if( nextAvailableRaceIds.Contains( id ) )
			{
				GUI.color = Color.green;				
			}
			
			if( GUILayout.Button( id, GUILayout.MinWidth( 100 ) ) )
			{
				DebugSettings.JumpToRaceId = id;

				Show = false;
				ToggleBlockingUI( false );
				
				// Don't show startup info
				Setup.Instance.introDone = true;

				LoadRaceScene();
			}
			
			GUI.color = Color.white;
		}
	}

	/// <summary>
	/// Nothing is drawn while a race report chain is running, and buttons are offered only for the
	/// next available races.
	/// </summary>
	private void Draw_CompleteRace()
	{
        if (_raceCompleteRequestInProgress)
        {
            return;
        }

		List<string> nextAvailableRaceIds = RaceDB.GetNextAvailableRaceIDList();
		
		foreach( string id in nextAvailableRaceIds )
		{
			if( GUILayout.Button( id, GUILayout.MinWidth( 100 ) ) )
			{
				// need to check if it is a test race
				if (PerformanceManager.Instance.Environment != QaEnvironment.Live)
				{
					LoadGarage();
				}
				else
				{
					ReportRaceCompleted( id, ( raceRewards ) =>
					                    {
						_raceCompleteRequestInProgress = false;
					} );
				}
			}
		}
	}
	
	/// <summary>
	/// Each toggle and slider writes straight into DebugSettings or GameplayTuning.Instance on the
	/// pass where it is used.
	/// </summary>
	private void Draw_GameplayOptions()
	{
		// The engine is looked up under the scene object named LOCATOR_PLAYER and stays null when
		// that object is absent.
		CarEngine playerCarEngine = null;
		
		GameObject playerLocator = GameObject.Find( "LOCATOR_PLAYER" );
		
		if( playerLocator != null )
		{
			playerCarEngine = playerLocator.GetComponentInChildren<CarEngine>();
		}

		if( GUILayout.Button( "Auto Launch and Shift Player - Enabled: " + DebugSettings.AutoLaunchAndShiftPlayer ) )
		{
			DebugSettings.AutoLaunchAndShiftPlayer = !DebugSettings.AutoLaunchAndShiftPlayer;
		}
		
		if( GUILayout.Button( "Spawn Traffic Next To AI car: " + DebugSettings.SpawnTrafficNextToAI ) )
		{
			DebugSettings.SpawnTrafficNextToAI = !DebugSettings.SpawnTrafficNextToAI;
		}
		
		if( GUILayout.Button( "Kill Traffic Rigidbody: " + DebugSettings.KillTrafficRigidbody ) )
		{
			DebugSettings.KillTrafficRigidbody = !DebugSettings.KillTrafficRigidbody;
		}


		if( GUILayout.Button( "Engine Info: " + DebugSettings.EngineInfo ) )
		{
			// Cycles to the next enum value and wraps the last one to the first, which assumes
			// values numbered 0 to n-1. With three values, 2 becomes (2 + 1) % 3 = 0.
			int enumCount = Enum.GetValues( typeof( DebugSettings.ENGINE_INFO ) ).Length;
			
			DebugSettings.EngineInfo = (DebugSettings.ENGINE_INFO)( (int)( DebugSettings.EngineInfo + 1 ) % enumCount );
		}

		if( GUILayout.Button( "Scene Camera Follower: " + DebugSettings.SceneCameraFollower ) )
		{
			int enumCount = Enum.GetValues( typeof( DebugSettings.SCENE_CAMERA_FOLLOWER ) ).Length;
			
			DebugSettings.SceneCameraFollower = (DebugSettings.SCENE_CAMERA_FOLLOWER)( (int)( DebugSettings.SceneCameraFollower + 1 ) % enumCount );

			// The scene camera viewer is set up again so the newly chosen follower mode takes
			// effect at once.
			RaceManager.Instance.DebugSetupSceneCameraViewer();
		}
			
		GUILayout.Label( ( "Lane Change Speed - Max: " + GameplayTuning.Instance.LANE_CHANGE_MAX_SPEED ) );
		
		// GUILayout.HorizontalSlider keeps each value inside the given range: 0.1 to 15 for lane
		// change speeds, 0 to 200 and 0 to 500 for the engine speed thresholds.
		GameplayTuning.Instance.LANE_CHANGE_MAX_SPEED = GUILayout.HorizontalSlider( GameplayTuning.Instance.LANE_CHANGE_MAX_SPEED, 0.1f, 15.0f );
		
		GUILayout.Label( ( "Lane Change Speed - Min: " + GameplayTuning.Instance.LANE_CHANGE_MIN_SPEED ) );
		
		GameplayTuning.Instance.LANE_CHANGE_MIN_SPEED = GUILayout.HorizontalSlider( GameplayTuning.Instance.LANE_CHANGE_MIN_SPEED, 0.1f, 15.0f );
		
		GUILayout.Label( ( "Lane Change Speed - Lower Engine Speed Threshold: " + GameplayTuning.Instance.LANE_CHANGE_MIN_ENGINE_SPEED ) );
		
		GameplayTuning.Instance.LANE_CHANGE_MIN_ENGINE_SPEED = GUILayout.HorizontalSlider( GameplayTuning.Instance.LANE_CHANGE_MIN_ENGINE_SPEED, 0, 200 );
		
		GUILayout.Label( ( "Lane Change Speed - Upper Engine Speed Threshold: " + GameplayTuning.Instance.LANE_CHANGE_MAX_ENGINE_SPEED ) );
		
		GameplayTuning.Instance.LANE_CHANGE_MAX_ENGINE_SPEED = GUILayout.HorizontalSlider( GameplayTuning.Instance.LANE_CHANGE_MAX_ENGINE_SPEED, 0, 500 );
		
		if (GUILayout.Button( "Toggle AI waypoint follow - Enabled: " + DebugSettings.CreateObstacles ))
		{
            DebugSettings.CreateObstacles = !DebugSettings.CreateObstacles;
		}
		
		if (GUILayout.Button( "Raycast Spline Points - Enabled: " + DebugSettings.RaycastSplinePoints ))
		{
			DebugSettings.RaycastSplinePoints = !DebugSettings.RaycastSplinePoints;
		}
		

		
		// The drift sensitivity sliders are drawn only when a GameplayTuning instance exists, each
		// on its own row with its label.
		if( GameplayTuning.Instance != null )
		{
			GUILayout.BeginHorizontal();
			
			GUILayout.Label( "Drift Touch Sensitivity: " + GameplayTuning.Instance.DRIFT_TOUCH_INPUT_SENSITIVITY );
			
			GameplayTuning.Instance.DRIFT_TOUCH_INPUT_SENSITIVITY = GUILayout.HorizontalSlider( GameplayTuning.Instance.DRIFT_TOUCH_INPUT_SENSITIVITY, 0.1f, 2.0f );
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label( "Drift Steer Sensitivity: " + GameplayTuning.Instance.DRIFT_STEER_SENSITIVITY );
			
			GameplayTuning.Instance.DRIFT_STEER_SENSITIVITY = GUILayout.HorizontalSlider( GameplayTuning.Instance.DRIFT_STEER_SENSITIVITY, 0.1f, 2.0f );
			
			GUILayout.EndHorizontal();
		}

		if( GUILayout.Button( "Show Drift Lines: " + ( DebugSettings.DriftShowLines ? "Show" : "Hide" ) ) )
		{
			DebugSettings.DriftShowLines = !DebugSettings.DriftShowLines;

			
			// Turning the lines on also turns on the finger arc and sets the meter style to NONE.
			// Turning the lines off leaves both settings as they are.
			if( DebugSettings.DriftShowLines )
			{
				// show finger too
				DebugSettings.DriftShowFingerArc = true;
				DebugSettings.DriftMeterStyle = DebugSettings.DRIFT_BALANCE_METER_STYLE.NONE;
			}
		}
		
		if( GUILayout.Button( "Show Drift Arc: " + ( DebugSettings.DriftShowFingerArc ? "Show" : "Hide" ) ) )
		{
			DebugSettings.DriftShowFingerArc = !DebugSettings.DriftShowFingerArc;
		}
		
		if( GUILayout.Button( "Drift Balance Meter Mode: " + DebugSettings.DriftMeterStyle ) )
		{
			int enumCount = Enum.GetValues( typeof( DebugSettings.DRIFT_BALANCE_METER_STYLE ) ).Length;
			
			DebugSettings.DriftMeterStyle = (DebugSettings.DRIFT_BALANCE_METER_STYLE)( (int)( DebugSettings.DriftMeterStyle + 1 ) % enumCount );
			
			// deactivate both indicators, replace with style
			switch( DebugSettings.DriftMeterStyle )
			{
			case DebugSettings.DRIFT_BALANCE_METER_STYLE.ANGLE:
			case DebugSettings.DRIFT_BALANCE_METER_STYLE.OFFSET:
				DebugSettings.DriftShowFingerArc = false;
				break;
			case DebugSettings.DRIFT_BALANCE_METER_STYLE.STEER_ANGLE:
				DebugSettings.DriftShowFingerArc = true;
				break;
			}
		}

        if (GUILayout.Button("Traffic Density: " + DebugSettings.TrafficDensity.ToString()))
        {
            // Steps to the next traffic level and wraps to NONE after the last one. With four
            // levels, index 3 plus 1 is 4, which is more than 3, so NONE is chosen.
            if ((int) DebugSettings.TrafficDensity + 1 > Enum.GetValues(typeof(TrafficManager.TrafficLevel)).Length - 1)
            {
                DebugSettings.TrafficDensity = TrafficManager.TrafficLevel.NONE;
            }
            else
            {
                DebugSettings.TrafficDensity = (TrafficManager.TrafficLevel)((int)DebugSettings.TrafficDensity + 1);
            }

            // TRAFFIC TIP: Rebuild the generated traffic to display the new traffic level
            DebugSettings.OverwriteTrafficDensity = true;
            
            GameObject spline = TrackGenerator.Instance.Spline.gameObject;

            if (spline != null)
            {
                TrafficManager trafficManager = spline.GetComponent<TrafficManager> ();

                if (trafficManager != null && trafficManager._initialized) 
                {
                    trafficManager._initialized = false;
                    trafficManager.InitializeTraffic (true, false);
                }
            }
        }

		// Both HUD buttons store the setting and then apply it to the HudUI found in the scene, if
		// one exists.
		if( GUILayout.Button( "Hud Visible: " + ( !DebugSettings.DisableHud ) ) )
		{
			DebugSettings.DisableHud = !DebugSettings.DisableHud;

			HudUI hud = (HudUI)HudUI.FindObjectOfType(typeof(HudUI));
			if (hud != null)
			{
				hud.ToggleHud( ! DebugSettings.DisableHud );
			}
		}

		if( GUILayout.Button( "Hud Video Capture Mode: " + DebugSettings.HudVideoCaptureMode ) )
		{
			DebugSettings.HudVideoCaptureMode = !DebugSettings.HudVideoCaptureMode;

			HudUI hud = (HudUI)HudUI.FindObjectOfType(typeof(HudUI));
			if (hud != null)
			{
				hud.HideHUDForVideoCapture( DebugSettings.HudVideoCaptureMode );
			}
		}

		if( GUILayout.Button( "Toggle Collision Controller GUI - Enabled: " + DebugSettings.ShowCollisionControllerGUI ) )
		{
			DebugSettings.ShowCollisionControllerGUI = !DebugSettings.ShowCollisionControllerGUI;
		}

		GUILayout.Label("CHASE MODE");
		if (GUILayout.Button("Fire Chase Mode Win Event"))
		{
			// Activates the OnChaseModeWin sequence event with no target object, as if the chase
			// had been won.
			EB.Sequence.Component.Activate (null, "OnChaseModeWin", typeof(SequenceEvent_GameEvent));
		}

		if (GUILayout.Button("Enable Next Hit Win"))
		{
			ChaseModeController chaseController = RaceManager.Instance.PlayerRacerInfo._chaseModeController;
			if (chaseController != null)
			{
				// Makes the player's next collision count as a chase win, but only when the player
				// has a chase mode controller.
				chaseController.WinOnNextCollision = true;
			}
		}

		GUILayout.Label ("PID ADJUSTMENTS");

		// The PID buttons only flip DebugSettings flags, and each label shows the current choice.
		if (GUILayout.Button ("Use Pid: " + DebugSettings.UsePID)) {
			DebugSettings.UsePID = !DebugSettings.UsePID;
		}

		if (GUILayout.Button ("Updating PID In " + (DebugSettings.UpdatePIDInFixedUpdate ? " FixedUpdate" : "Update"))) {
			DebugSettings.UpdatePIDInFixedUpdate = !DebugSettings.UpdatePIDInFixedUpdate;
		}

		if (GUILayout.Button ("PID Uses " + (DebugSettings.PIDUsesTimeDeltaTime ? " Time.deltaTime" : "Time.fixedDeltaTime") )) {
			DebugSettings.PIDUsesTimeDeltaTime = !DebugSettings.PIDUsesTimeDeltaTime;
		}

		if (GUILayout.Button ("PID Uses " + (DebugSettings.PIDUsesTimeDeltaTime ? " Time.deltaTime" : "Time.fixedDeltaTime") )) {
			DebugSettings.PIDUsesTimeDeltaTime = !DebugSettings.PIDUsesTimeDeltaTime;
		}
	}
	
	/// <summary>
	/// Switches the suspension and friction parts of the engine tuner on or off.
	/// </summary>
	private void Draw_EngineTuner( )
	{
		if( GUILayout.Button( "Toggle Engine Tuner Suspension: " + DebugSettings.EngineTunerSuspensionEnabled ) )
		{
			DebugSettings.EngineTunerSuspensionEnabled = !DebugSettings.EngineTunerSuspensionEnabled;
		}
		
		if( GUILayout.Button( "Toggle Engine Tuner Friction: " + DebugSettings.EngineTunerFrictionEnabled ) )
		{
			DebugSettings.EngineTunerFrictionEnabled = !DebugSettings.EngineTunerFrictionEnabled;
		}
	}
	
	/// <summary>
	/// Thumbnail state flags are kept in a dictionary stored under "Enabled_ThumbnailInfo_States"
	/// in _carThumbnailData. Reading a state with no entry throws KeyNotFoundException, and a
	/// stored value of another type makes the cast throw.
	/// </summary>
	bool GetThumbnailInfoStateDisplaying( CarThumbnailManager.ThumbnailInfo.State state )
	{
		Dictionary< CarThumbnailManager.ThumbnailInfo.State, bool > states = ( Dictionary< CarThumbnailManager.ThumbnailInfo.State, bool > )_carThumbnailData[ "Enabled_ThumbnailInfo_States" ];
		return states[ state ];
	}

	/// <summary>
	/// Writes into the same dictionary that GetThumbnailInfoStateDisplaying reads, so a new value
	/// is seen there at once. A state without an entry is added rather than rejected.
	/// </summary>
	void SetThumbnailInfoStateDisplaying( CarThumbnailManager.ThumbnailInfo.State state, bool val )
	{
		Dictionary< CarThumbnailManager.ThumbnailInfo.State, bool > states = ( Dictionary< CarThumbnailManager.ThumbnailInfo.State, bool > )_carThumbnailData[ "Enabled_ThumbnailInfo_States" ];
		states[ state ] = val;
	}
}
