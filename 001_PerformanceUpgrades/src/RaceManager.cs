/*
 * Runs a single race between the local player and one opponent car and decides who won it. Two
 * RacerInfo slots, indexed by PLAYER_TYPE, hold each car's component references; Start creates
 * them and ResetReferences replaces them between races. A race normally goes through
 * InitializeRace (loads RaceData for Profile's current race id), then the
 * InitializePlayerCarForRace and InitializeOpponentCarForRace coroutines (attach controllers and
 * an AI driver chosen by race type), RunPostInitialize, StartRace (frees rigidbody constraints and
 * launches both cars), and EndRace for each car that crosses the line. EndRace settles _playerWon
 * and passes it to ReportResults, whose server callback sets the flag that QuitRace waits on
 * before firing OnExitRace. Update and LateUpdate track spline distances and anim-node speeds only
 * while GameState is IN_RACE.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using EB;
using SerializableAttribute = System.SerializableAttribute;
using Time = UnityEngine.Time;
using static RaceDBSparxAPI;
using Debug = EB.Debug;

/// <summary>
/// Awake stores this object in the static Instance, so the last RaceManager to wake is the one
/// every RaceManager.Instance caller reaches; members such as IsRollingStart and QuitAndReloadRace
/// also read back through Instance.
/// </summary>
public class RaceManager : MonoBehaviour {
    /// <summary>
    /// IN_GARAGE makes Update and LateUpdate return at once; GameState is set from outside, and
    /// QuitRace puts it back to IN_GARAGE after the exit sequence fires.
    /// </summary>
    public enum GAME_STATE {
		IN_GARAGE,
		IN_RACE
	};

	/// <summary>
	/// The numeric values double as indices into _racerInfoList (PLAYER is 0, OPPONENT is 1), and
	/// EndRace hard-codes the same layout with isOpponent ? 1 : 0, so reordering these members
	/// would swap the two cars' data.
	/// </summary>
	public enum PLAYER_TYPE {
		PLAYER,
		OPPONENT
	};

	/// <summary>
	/// Recomputed every Update from the sign of DistanceFromOpponent and put back to TIE by
	/// StartRace; it only changes while the opponent has an AI driver.
	/// </summary>
	public enum PLAYER_VS_OPPONENT_STATUS{
		TIE,
		PLAYER_BEHIND,
		PLAYER_AHEAD
	};


    /// <summary>
    /// Component references for one car, filled in by InitializePlayerCarForRace or
    /// InitializeOpponentCarForRace. Which fields stay null depends on race type and stripExtras:
    /// the opponent in a ranked non-drift race gets a RankedRaceDriver but no AI driver or launch
    /// controller, _collisionController is only set outside drift and drag races, and
    /// _chaseModeController only in takedown races.
    /// </summary>
    [Serializable]
    public class RacerInfo
    {
        public CarDB.CarMetaData    _carMetaData; 
        public CarEngine            _carEngine;
        public AiDriver             _aiDriver;
        public GameObject           _carGameObj;
        public GameObject           _animNodeObj;
        public CarController        _carController;
        public CarDB.Recipe         _recipe;
        public PlayerController     _playerController;
        public LaunchController     _launchController;
        public ChaseModeController  _chaseModeController;
        public CollisionController  _collisionController;
        public CarPerformanceUpgrade _carPerformanceUpgrade;

        /// <summary>
        /// Only the opponent's copy is written, through OpponentName by SetOpponentName.
        /// </summary>
        public string               _name = string.Empty;
        public RankedRaceDriver     _rankedRaceDriver;
        /// <summary>
        /// Written by EndRace: the player's copy takes CarEngine.EngineSpeed, while a ranked
        /// opponent's copy takes OpponentAnimNodeSpeedKMH divided by 3.6, turning km/h into metres
        /// per second.
        /// </summary>
        public float                _speedAtFinishLine;
        /// <summary>
        /// Distance along the track spline, recomputed each Update as ActualMainSplineTime times
        /// SplineLength; a spline time of 0.25 on a 2000-unit spline gives 500.
        /// </summary>
        public float                _splineDistance;
    }

    /// <summary>
    /// Within this class NOT_STARTED is set by InitializeRace and ResetReferences, STARTED by
    /// StartRace, and FINISHED by EndRace for the player, by QuitRace and by OnBeChasedCaught;
    /// ROLLING_STARTED is not assigned here.
    /// </summary>
    public enum RACE_STATE 
    {
        NOT_STARTED,
        ROLLING_STARTED,
        STARTED,
        FINISHED
    }

    /// <summary>
    /// Only STREET_TO_GETAWAY races use this: the ModeState setter performs the switch into the
    /// getaway half when the value changes, and InitializeRace resets the field to FIRST_MODE
    /// directly.
    /// </summary>
    public enum MODE_STATE
    {
        FIRST_MODE,
        SECOND_MODE

    }

    /// <summary>
    /// Raised by StartRace, by EndRace when the player finishes, by OnBeChasedCaught and by
    /// ResetReferences; ForceQuitRace and ForceFinishDontQuit raise it with FINISHED without
    /// writing _raceState, and QuitRace changes _raceState without raising it.
    /// </summary>
    public event EB.Action<RACE_STATE> OnRaceStateChanged;

    /// <summary>
    /// This event is fired after a request is sent out to the server to either award or remove wallet amounts
    /// after the race has finished.
    /// 
    /// The callback for this event will pass which racer finished the race.
    /// </summary>
    public event EB.Action<PLAYER_TYPE> OnFinishedRace;

    /// <summary>
    /// This event is fired when it's time to initialize the race. This event should be used to handle initializing
    /// race specific stuff.
    /// </summary>
    public event EB.Action OnInitializeRace;

    /// <summary>
    /// Assigned in Awake; nothing in this class clears it.
    /// </summary>
    public static RaceManager Instance { get; private set; }

    public bool IsOnlineOpponent { get; set; }

    private TrafficManager       _trafficManager                  = null;
    /// <summary>
    /// Upper bound handed to each AI driver's SetMaxFinishSplineTime when the race starts; QuitRace
    /// drops it to 0 on exit.
    /// </summary>
    private float _finishSplineTime                               = 1f;

    /// <summary>
    /// Cleared by StartRace and again by EndRace just before reporting; set true by the
    /// ReportResults callbacks, or directly by EndRace when a racer slot is missing. QuitRace
    /// checks this flag every frame before leaving, so a report that never returns holds the exit.
    /// </summary>
    private bool _resultsReportedToTheServer = false;
    public bool ResultsReportedToTheServer { get { return _resultsReportedToTheServer; } }

    private SafeBool _usedDoubleNOS = false;
    private SafeBool _usedSuperNOS = false;

    private RaceDB.RaceData _raceData;

    private bool                _playingFlyThroughAnimation      = false;
    private bool _playerWon                                      = false;

    private bool _playerFinishedRace = false;
    private bool _opponentFinishedRace = false;

    /// <summary>
    /// Filled by InitializeRace for STATHAM races or through the GateList setter; SetupGates reads
    /// its Count, so a list must be present first.
    /// </summary>
    private List<Gate> _gateList = null;

    /// <summary>
    /// Read by the ModeState setter: true hides the opponent car when a street-to-getaway race
    /// switches modes, false keeps it but locks its lane and disables its rubber band.
    /// </summary>
    private bool _removeOpponentInStreetToGetaway = true;

    private HudUI _hudUI = null;
    private FinishLine _finishLine = null;

    /// <summary>
    /// InitializeRace sets this to true and RunPostInitialize clears it for takedown races.
    /// </summary>
    public bool PlayingFlyThroughAnimation {
        get { return _playingFlyThroughAnimation;}
        set { _playingFlyThroughAnimation = value; }
    }

    public float FinishSplineTime {
        get { return _finishSplineTime; }
        set { _finishSplineTime = value; }
    }

    public GameplayCameraManager CameraManager
    { 
        get { return _gameplayCameraManager; }
        set{ _gameplayCameraManager = value; }
    }

    private GameObject          _dcCameraGO                     = null;
    private GameplayCameraManager   _gameplayCameraManager      = null;

    public GameObject DC
    {
        get { return _dcCameraGO; }
        set{ _dcCameraGO = value; }
    }

    public HudUI HudUI
    {
        get{ return _hudUI; }
        set{ _hudUI = value; }
    }

    public CarDB.Recipe PlayerCarRecipe
    {
        get{ return PlayerRacerInfo._recipe; }
        set{ PlayerRacerInfo._recipe = value; }
    }

    public CarDB.Recipe OpponentCarRecipe
    {
        get{ return OpponentRacerInfo._recipe; }
        set{ OpponentRacerInfo._recipe = value; }
    }

    public CarDB.CarMetaData PlayerCarMetaData
    {
        get{ return PlayerRacerInfo._carMetaData; }
    }

    public CarDB.CarMetaData OpponentCarMetaData
    {
        get{ return OpponentRacerInfo._carMetaData; }
    }

    /// <summary>
    /// Picks the opponent label in this order: for PVP and crew battle races with a ranked opponent
    /// present, the LoginManager's short form of that opponent's name; otherwise
    /// RaceData.OpponentName, where "random" yields a random localized name from NameDB; and when
    /// neither applies, the localized ID_UI_HUD_OPPONENT text. A ranked race whose LoginManager is
    /// null keeps the localized default, and a ranked category with no ranked opponent falls
    /// through to the RaceData branch.
    /// </summary>
    private void SetOpponentName()
    {
        if (RaceData == null)
        {
            Debug.LogWarning("RaceManager.RaceData is null! It should be here...");
            return;
        }

        string opponentName = EB.Localizer.GetString("ID_UI_HUD_OPPONENT");

        if ((RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE || 
            RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP) &&
            RankedRacesManager.Instance.Opponent != null)
        {
            if (EB.Sparx.Hub.Instance.LoginManager != null)
            {
                opponentName = EB.Sparx.Hub.Instance.LoginManager.GetShortName(RankedRacesManager.Instance.Opponent.name);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(RaceData.OpponentName))
            {
                // ToLower makes the match case-insensitive, so "Random" and "RANDOM" also pick a
                // random name.
                if (RaceData.OpponentName.ToLower().Equals("random"))
                {
                    opponentName = EB.Localizer.GetString(NameDB.GetRandomNameStringID());
                }
                else
                {
                    opponentName = RaceData.OpponentName;
                }
            }
        }
        // The setter writes into OpponentRacerInfo, so Start must already have created the
        // opponent slot.
        OpponentName = opponentName;
    }


    public CarPerformanceUpgrade PlayerCarPerformanceUpgrade 
    { 
        get{ return PlayerRacerInfo._carPerformanceUpgrade; } 
    }
    public CarPerformanceUpgrade OpponentCarPerformanceUpgrade 
    {
        get{ return OpponentRacerInfo._carPerformanceUpgrade; } 
    }
    public string OpponentName 
    { 
        get{return OpponentRacerInfo._name;} 
        set{ OpponentRacerInfo._name = value; }
    }

    /// <summary>
    /// OpponentAnimNode is the object that get's animitions applied to it.
    /// This is typically the parent of the opponent.
    /// </summary>
    public GameObject OpponentAnimNode
    {
        get{ return OpponentRacerInfo._animNodeObj; }
        set{ OpponentRacerInfo._animNodeObj = value;}
    }

    /// <summary>
    /// Actual Car Game Object
    /// </summary>
    public GameObject OpponentCarGameObject
    {
        get{ return OpponentRacerInfo._carGameObj;}
        set{ OpponentRacerInfo._carGameObj = value; }
    }
    
	private PLAYER_VS_OPPONENT_STATUS _playerVsOpponentStatus = PLAYER_VS_OPPONENT_STATUS.TIE;
	public PLAYER_VS_OPPONENT_STATUS PlayerVsOpponentStatus {get{ return _playerVsOpponentStatus;} }

    private float _distanceFromOpponent              = 0f;
    public float DistanceFromOpponent {get{ return _distanceFromOpponent;} }

    public bool RemoveOpponentInStreetToGetaway {
        get { return _removeOpponentInStreetToGetaway; } 
        set { _removeOpponentInStreetToGetaway = value; }
    }

    /// <summary>
    /// Keeps both cars' spline distances current and compares them. It returns early in the garage,
    /// before Start has created the slots, and when no track spline exists; the player's distance
    /// is still updated when the opponent has no AI driver, but DistanceFromOpponent and
    /// PlayerVsOpponentStatus then keep their last values.
    /// </summary>
    private void Update()
    {
        if( _gameState == GAME_STATE.IN_GARAGE || PlayerRacerInfo == null)
        {
            return;
        }

        if (TrackGenerator.Instance == null || TrackGenerator.Instance.Spline == null)
        {
            return;
        }

        if(PlayerRacerInfo._aiDriver != null)
        {
            PlayerRacerInfo._splineDistance = PlayerRacerInfo._aiDriver.ActualMainSplineTime * TrackGenerator.Instance.Spline.SplineLength;
        }

        if(OpponentRacerInfo == null || OpponentRacerInfo._aiDriver == null){
            return;
        }

        OpponentRacerInfo._splineDistance = OpponentRacerInfo._aiDriver.ActualMainSplineTime * TrackGenerator.Instance.Spline.SplineLength;

        // Positive means the player is further along: 520 minus 500 gives 20 and PLAYER_AHEAD, 480
        // minus 500 gives -20 and PLAYER_BEHIND, and only an exact match is a TIE.
        _distanceFromOpponent = PlayerSplineDistance - OpponentSplineDistance;

		if( _distanceFromOpponent > 0){
			_playerVsOpponentStatus = PLAYER_VS_OPPONENT_STATUS.PLAYER_AHEAD;
		}else if( _distanceFromOpponent < 0){
			_playerVsOpponentStatus = PLAYER_VS_OPPONENT_STATUS.PLAYER_BEHIND;
		}else{
			_playerVsOpponentStatus = PLAYER_VS_OPPONENT_STATUS.TIE;
		}
    }

    /// <summary>
    /// Get The Current Speeds of the cars. They need to be calculated on LateUpdate so other scripts has a chance to move
    /// the player.
    /// </summary>
    private void LateUpdate()
    {
        if( _gameState == GAME_STATE.IN_GARAGE)
        {
            return;
        }

        // Frames where the node has not moved are skipped, so the stored speed keeps its previous
        // value instead of dropping to zero. The time-scale test matters because Time.deltaTime is
        // zero while time is paused, and the division below would then divide by zero.
        if( PlayerAnimNode != null && 
            _playerLastPosition != PlayerAnimNode.transform.position &&
            Time.timeScale != 0f)
        {
            float distance                  = (PlayerAnimNode.transform.position - _playerLastPosition).magnitude;
            // Units per second times 3.6 gives km/h when one unit is a metre: moving 0.5 units in
            // a 0.02 s frame is 25 m/s, stored as 90 km/h.
            _playerAnimNodeSpeedKMH              = distance / Time.deltaTime * 3.6f;
            _playerLastPosition             = PlayerAnimNode.transform.position;
        }

        // The opponent uses the same formula, with _opponentLastPosition tracking its anim node
        // separately from the player's.
        if( OpponentAnimNode != null && 
            _opponentLastPosition != OpponentAnimNode.transform.position)
        {
            float distance                  = (OpponentAnimNode.transform.position - _opponentLastPosition).magnitude;
            _opponentAnimNodeSpeedKMH              = distance / Time.deltaTime * 3.6f;
            _opponentLastPosition           = OpponentAnimNode.transform.position;
        }
    }

    /// <summary>
    /// Prepares the opponent car before CarController.Initialize runs. It needs
    /// OpponentRacerInfo._carGameObj assigned and, outside stripExtras, InitializeRace already run,
    /// because the category tests read _raceData while the race type comes from a fresh lookup of
    /// the current race id. stripExtras attaches only a CarController; otherwise ranked non-drift
    /// races get a RankedRaceDriver instead of AI, and all other races get a LaunchController, an
    /// AI driver matching the race type and an AiRubberBand aimed at the player's AI driver. The
    /// coroutine ends when CarController.Initialize(true, stripExtras) finishes.
    /// </summary>
    public IEnumerator InitializeOpponentCarForRace( CarDB.CarMetaData carMetaData, bool stripExtras = false)
    {
        // Get Handy References
        RacerInfo oppRacerInfo = OpponentRacerInfo;
        if (oppRacerInfo == null)
        {
            Debug.LogError("[RaceManager::InitializeOpponentCarForRace] Opponent Racer Info is null");
            yield break;
        }

        GameObject oppCarGameObj = oppRacerInfo._carGameObj;
        if( oppCarGameObj == null )
        {
            Debug.LogError("[RaceManager::InitializeOpponentCarForRace] Opponent Racer Info's CarGameObj is null");
            yield break;
        }

        // Both this and _raceData come from Profile.Instance.CurrentRaceId; the method uses
        // _raceData for the category and currentRace for race type and skill level.
        var currentRace = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);

        oppRacerInfo._carMetaData = carMetaData;

        // Add our scripts before the CarController and CarEngine initializes things
        oppRacerInfo._carEngine = oppCarGameObj.GetComponent<CarEngine>();
        // Components fetched rather than added must already be on the car object; GetComponent
        // returns null when they are not.
        oppRacerInfo._playerController = oppCarGameObj.GetComponent<PlayerController>();
        oppRacerInfo._carPerformanceUpgrade = oppCarGameObj.GetComponent<CarPerformanceUpgrade>();

        if( !stripExtras )
        {
            bool isRankedRace = false;
            // Ranked drag, street and other non-drift races drive the opponent through
            // RankedRaceDriver with fake visual speed, so no AI driver or LaunchController is
            // attached; StartRace likewise skips the opponent launch for these categories.
            if( ( _raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                _raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE ) &&
                currentRace.RaceType != RaceDB.RACE_TYPE.DRIFT )
            {
                oppRacerInfo._carController = oppCarGameObj.AddComponent<CarController>();
                oppRacerInfo._rankedRaceDriver = oppCarGameObj.AddComponent<RankedRaceDriver>();
                oppRacerInfo._rankedRaceDriver.PlayerController = oppRacerInfo._playerController;
                oppRacerInfo._carEngine.CarVisuals.UseFakeSpeed = true;
                isRankedRace = true;
            }
            else
            {
                // Campaign and other non-ranked opponents, plus ranked drift, come through here
                // and receive a LaunchController, a CarController and one AI driver chosen by race
                // type below.
                oppRacerInfo._launchController = oppCarGameObj.AddComponent<LaunchController>();
                oppRacerInfo._carController = oppCarGameObj.AddComponent<CarController>();

                // Add our AI
                RacerInfo playerRacerInfo = PlayerRacerInfo;

                if (currentRace.RaceType == RaceDB.RACE_TYPE.DRIFT)
                {
                    oppRacerInfo._aiDriver = oppCarGameObj.AddComponent<DriftAiDriver>();
                    oppRacerInfo._aiDriver.SetDifficulty(currentRace.SkillLevel);

                    oppRacerInfo._aiDriver.UseAiSensor = false;
                    oppRacerInfo._aiDriver.UseSpline = false;

                    AiRubberBand rubberBand = oppCarGameObj.AddComponent<AiRubberBand>();
                    // If this runs before InitializePlayerCarForRace the player's car has no
                    // DriftAiDriver yet, so the target is null here and that method fills it in
                    // later.
                    rubberBand.TargetAiDriver = playerRacerInfo._carGameObj != null ? playerRacerInfo._carGameObj.GetComponent<DriftAiDriver>() : null;
                    if( _raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                        _raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE )
                    {
                        // Ranked drift keeps the AI driver for steering but adds a
                        // RankedRaceDriver and tells the driver to take its speed from it.
                        oppRacerInfo._rankedRaceDriver = oppCarGameObj.AddComponent<RankedRaceDriver>();
                        oppRacerInfo._rankedRaceDriver.PlayerController = oppRacerInfo._playerController;
                        
                        isRankedRace = true;

                        // The cast matches the DriftAiDriver added a few lines above.
                        DriftAiDriver driftAiDriver = (DriftAiDriver)oppRacerInfo._aiDriver;
                        driftAiDriver.UseRankedRaceDriverSpeed = true;
                    }
                }
                else if (currentRace.RaceType == RaceDB.RACE_TYPE.DRAG)
                {
                    oppRacerInfo._aiDriver                  = oppCarGameObj.AddComponent<AiDriver>();
                    oppRacerInfo._aiDriver.SetDifficulty(currentRace.SkillLevel);

                    oppRacerInfo._aiDriver.UseAiSensor      = false;
                    oppRacerInfo._aiDriver.UseSpline        = true;

                    AiRubberBand rubberBand = oppCarGameObj.AddComponent<AiRubberBand>();
                    rubberBand.TargetAiDriver = playerRacerInfo._carGameObj != null ? playerRacerInfo._carGameObj.GetComponent<AiDriver>() : null;
                }
                else
                {
                    // Every race type other than drift and drag, including takedown, getaway and
                    // statham, takes this branch.
                    oppRacerInfo._collisionController   = oppCarGameObj.AddComponent<CollisionController>();
                    oppRacerInfo._aiDriver              = oppCarGameObj.AddComponent<CollisionControlledAiDriver>();
                    oppRacerInfo._aiDriver.SetDifficulty(currentRace.SkillLevel);

                    // Sensors are on for street, takedown, getaway and street-to-getaway, and off
                    // for any other type that reaches this branch, such as statham.
                    oppRacerInfo._aiDriver.UseAiSensor  = currentRace.RaceType == RaceDB.RACE_TYPE.STREET
                        || currentRace.RaceType == RaceDB.RACE_TYPE.TAKEDOWN || currentRace.RaceType == RaceDB.RACE_TYPE.GETAWAY
                        || currentRace.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY;
                    
                    oppRacerInfo._aiDriver.UseSpline    = true;
                    
                    oppRacerInfo._aiDriver.AvoidTrafficCars = true;

                    AiRubberBand rubberBand = oppCarGameObj.AddComponent<AiRubberBand>();
                    rubberBand.TargetAiDriver = playerRacerInfo._carGameObj != null ? playerRacerInfo._carGameObj.GetComponent<AiDriver>() : null;
                }

                // Places the AI on the track spline: takedown, street and street-to-getaway start
                // in the spline's opponent lane, drag and drift (the default case) in lane 0,
                // while getaway and statham call no Initialize here. The default label sits before
                // STATHAM, which C# allows; label order has no effect on matching.
                switch (currentRace.RaceType)
                {
                case RaceDB.RACE_TYPE.TAKEDOWN:
                    oppRacerInfo._chaseModeController = oppCarGameObj.AddComponent<ChaseModeController>();
                    oppRacerInfo._aiDriver.Initialize(TrackGenerator.Instance.Spline, TrackGenerator.Instance.Spline._opponentStartLane);
                    break;
                case RaceDB.RACE_TYPE.GETAWAY:
                    break;
                case RaceDB.RACE_TYPE.STREET:
                case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                    oppRacerInfo._aiDriver.Initialize(TrackGenerator.Instance.Spline, TrackGenerator.Instance.Spline._opponentStartLane);
                    break;
                default:
                    oppRacerInfo._aiDriver.Initialize(TrackGenerator.Instance.Spline, 0);
                    break;
                case RaceDB.RACE_TYPE.STATHAM:
                    break;
                }
            }

            // Set in both ranked paths above, drift included, so every ranked opponent gets the
            // ranked-race materials.
            if (isRankedRace)
            {
                oppRacerInfo._carEngine.CarVisuals.SetMaterialsForRankedRace();
            }
        }
        else
        {
            oppRacerInfo._carController = oppCarGameObj.AddComponent<CarController>();
        }

        // The first argument is true here and false in InitializePlayerCarForRace; yielding the
        // nested coroutine keeps this one running until that initialisation completes.
        if( oppRacerInfo._carController != null)
        {
            yield return StartCoroutine(oppRacerInfo._carController.Initialize(true, stripExtras));
        }
        else
        {
            yield break;
        }
    }

    /// <summary>
    /// Indexes the slot by the enum value; the Unity object test skips slots whose AI driver is
    /// null or already destroyed.
    /// </summary>
    public void ToggleAiSensors( bool enable, PLAYER_TYPE playerType)
    {
        if( _racerInfoList[(int)playerType]._aiDriver)
        {
            _racerInfoList[(int)playerType]._aiDriver.ToggleAiSensors( enable );
        }
    }

    /// <summary>
    /// Only a CollisionControlledAiDriver supports auto reset; for drift or drag drivers the
    /// as-cast gives null and the call does nothing.
    /// </summary>
    public void ToggleAutoReset( bool enable, PLAYER_TYPE playerType)
    {
        if( _racerInfoList[(int)playerType]._aiDriver)
        {
            CollisionControlledAiDriver ccuaid = _racerInfoList[(int)playerType]._aiDriver as CollisionControlledAiDriver;

            if(ccuaid != null)
            {
                ccuaid.ToggleAutoResetCar( enable );    
            }
        }
    }

    /// <summary>
    /// Prepares the player car much like the opponent, with differences: the player always gets a
    /// CarController, takes PlayerController and LaunchController only when extras are kept, and
    /// its AI driver never uses sensors. After picking a driver it re-aims the opponent's
    /// AiRubberBand at it, covering an opponent that was set up first. A stripped player car has no
    /// LaunchController or PlayerController, and StartRace returns false for such a car.
    /// </summary>
    public IEnumerator InitializePlayerCarForRace(CarDB.CarMetaData carMetaData, bool stripExtras = false)
    {
        // Get handy references
        RacerInfo playerRacerInfo = PlayerRacerInfo;

        if( playerRacerInfo == null)
        {
            Debug.LogError("[RaceManager::InitializePlayerCarForRace] Player Racer Info is null");
            yield break;
        }

        GameObject carGameObj = playerRacerInfo._carGameObj;
        if( carGameObj == null )
        {
            Debug.LogError("[RaceManager::InitializePlayerCarForRace] Player Racer Info's CarGameObj is null");
            yield break;
        }

        playerRacerInfo._carMetaData = carMetaData;

        // Add our scripts before the CarController and CarEngine initializes things
        playerRacerInfo._carEngine = carGameObj.GetComponent<CarEngine>();

        if( !stripExtras )
        {
            playerRacerInfo._playerController = carGameObj.GetComponent<PlayerController>();
            playerRacerInfo._launchController = carGameObj.AddComponent<LaunchController>();
        }

        playerRacerInfo._carController = carGameObj.AddComponent<CarController>();


        if( !stripExtras )
        {
            playerRacerInfo._carPerformanceUpgrade = carGameObj.GetComponent<CarPerformanceUpgrade>();

            // Add our AI
            playerRacerInfo._aiDriver = null;

            // Race type is read fresh from the current race id, so this method does not depend on
            // InitializeRace having run.
            var currentRace = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
            if (currentRace.RaceType == RaceDB.RACE_TYPE.DRIFT)
            {
                playerRacerInfo._aiDriver = carGameObj.AddComponent<DriftAiDriver>();

                playerRacerInfo._aiDriver.UseAiSensor    = false;
                playerRacerInfo._aiDriver.UseSpline      = false;
            }
            else if (currentRace.RaceType == RaceDB.RACE_TYPE.DRAG)
            {
                playerRacerInfo._aiDriver               = carGameObj.AddComponent<AiDriver>();

                playerRacerInfo._aiDriver.UseAiSensor   = false;
                playerRacerInfo._aiDriver.UseSpline     = true;
            }
            else
            {
                playerRacerInfo._collisionController    = carGameObj.AddComponent<CollisionController>();
                playerRacerInfo._aiDriver               = carGameObj.AddComponent<CollisionControlledAiDriver>();

                playerRacerInfo._aiDriver.UseAiSensor   = false;
                playerRacerInfo._aiDriver.UseSpline     = true;
            }

            // Spline-following types start in the spline's player lane; drag and drift use lane 1,
            // while the opponent's default is lane 0, so in a drag race the two cars start in
            // different lanes.
            switch (currentRace.RaceType)
            {
            case RaceDB.RACE_TYPE.TAKEDOWN:
                playerRacerInfo._chaseModeController = carGameObj.AddComponent<ChaseModeController>();
                playerRacerInfo._aiDriver.Initialize(TrackGenerator.Instance.Spline, TrackGenerator.Instance.Spline._playerStartLane);
                break;
            case RaceDB.RACE_TYPE.STREET:
            case RaceDB.RACE_TYPE.GETAWAY:
            case RaceDB.RACE_TYPE.STATHAM:
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                playerRacerInfo._aiDriver.Initialize(TrackGenerator.Instance.Spline, TrackGenerator.Instance.Spline._playerStartLane);
                break;
            default:
                playerRacerInfo._aiDriver.Initialize(TrackGenerator.Instance.Spline, 1);
                break;
            }

            // y can this be null?
            if( OpponentRacerInfo._carGameObj != null )
            {
                // Points the opponent's rubber band at the player's new driver; when the opponent
                // was initialised first its target was left null, and in a drift race this
                // supplies the DriftAiDriver added above.
                AiRubberBand rubberband = OpponentRacerInfo._carGameObj.GetComponent<AiRubberBand>();

                if(rubberband != null)
                {
                    rubberband.TargetAiDriver = playerRacerInfo._aiDriver;
                }
            }
        }

        // The coroutine waits for CarController.Initialize(false, stripExtras) before it
        // completes.
        yield return StartCoroutine(playerRacerInfo._carController.Initialize(false, stripExtras));
    }

	void Awake()
	{
        Instance = this;
	}

	/// <summary>
	/// Creates the two empty RacerInfo slots on the first frame, then polls once per frame until
	/// Setup reports ready; Unity waits one frame for any yielded value that is not a special yield
	/// instruction. Members that read PlayerRacerInfo before this runs see null slots.
	/// </summary>
	IEnumerator Start () 
    {
        _racerInfoList[0] = new RacerInfo();
        _racerInfoList[1] = new RacerInfo();

        if (Setup.Instance == null)
        {
            yield return 1;
        }

        while (!Setup.Instance._isReady)
        {
            yield return 1;
        }
    }

    public void DebugSetupSceneCameraViewer()
    {
    }

    /// <summary>
    /// Both slots must exist; each engine is toggled only if its car was set up.
    /// </summary>
    public void ToggleEngineSound( bool enable )
    {
        if (PlayerRacerInfo._carEngine != null)
        {
            PlayerRacerInfo._carEngine.ToggleSound(enable);
        }

        if(OpponentRacerInfo._carEngine != null)
        {
            OpponentRacerInfo._carEngine.ToggleSound(enable);
        }
    }

    /// <summary>
    /// Prepares race-wide state before the cars are set up: marks the fly-through as playing,
    /// resets the race state, loads _raceData, clears last rewards and names the opponent. If the
    /// race data is missing it logs and stops, leaving the camera, gates and finish line untouched
    /// and OnInitializeRace unraised. The camera manager is aimed at PlayerAnimNode, so that node
    /// should be assigned before this call.
    /// </summary>
    public void InitializeRace()
    {
        PlayingFlyThroughAnimation          = true;
        _raceState                          = RACE_STATE.NOT_STARTED;

        DebugSetupSceneCameraViewer();

        _raceData                           = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
        _lastRaceRewards = null;

        // SetOpponentName runs before the null test below and logs its own warning when there is
        // no race data.
        SetOpponentName();
        _playerWon                          = false;

        if (_raceData == null)
        {
            Debug.LogError("Race Data is null for Profile.Instance.CurrentRaceId");
            return;
        }

        // Only these two types need setup here: statham copies the track's gates, and
        // street-to-getaway writes _modeState directly, bypassing the ModeState setter so no mode
        // swap runs.
        switch( _raceData.RaceType )
        {
            case RaceDB.RACE_TYPE.STATHAM:      
            _gateList = TrackGenerator.Instance.Gates;                      
            break;

            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY: 
            _modeState = MODE_STATE.FIRST_MODE;
            break;
        }

        if (_gameplayCameraManager != null)
        {
            _gameplayCameraManager.InitializeRace();
            _gameplayCameraManager.Reset();
            _gameplayCameraManager.SetTarget(PlayerAnimNode, false);
        }

        // The finish line is searched by object name; if no object has that name, _finishLine
        // keeps whatever it held before (null after ResetReferences), and EndRace's street
        // estimate and tie-break read it.
        var trackPiece = GameObject.Find("z_track_variant");
        if (trackPiece != null) _finishLine = trackPiece.GetComponentInChildren<FinishLine>();

        if (OnInitializeRace != null)
            OnInitializeRace();
    }
	
    /// <summary>
    /// Copies each objective time onto the gate at the same index. There must be at least one
    /// objective per gate: with 3 gates and 4 objectives the first 3 are used, while with 3 gates
    /// and 2 objectives no gate is changed and an error is logged. It needs _gateList and
    /// _raceData, so it belongs after InitializeRace in a statham race.
    /// </summary>
    public void SetupGates()
    {
        // Turn green or red on time
        List<float> objectiveList = _raceData.ObjectiveList;
        if (objectiveList.Count >= _gateList.Count)
        {
            for (int i = 0; i < _gateList.Count; ++i)
            {
                _gateList[i]._gateTime = objectiveList[i];
            }
        }
        else
        {
            Debug.LogError("Could not find gate time in raceDB. Make sure Objective field contains the gateTime for all the gates separated by &");
        }
    }

    /// <summary>
    /// In drift races the player's physics are frozen for the countdown; TogglePhysics always
    /// allows disabling, and re-enabling in a drift race then needs overwrite set.
    /// </summary>
    public void OnCountdownStarted()
    {
        if( _raceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            TogglePhysics( PLAYER_TYPE.PLAYER, false, false );
        }
    }

    public void TogglePhysicsForThePlayer( bool enable, bool overwrite = false )
    {
        TogglePhysics( PLAYER_TYPE.PLAYER, enable, overwrite );
    }

    public void TogglePhysicsForTheOpponent( bool enable, bool overwrite = false )
    {
        TogglePhysics( PLAYER_TYPE.OPPONENT, enable, overwrite );
    }

    /// <summary>
    /// Turning physics off makes the body kinematic and removes gravity; turning it on does the
    /// reverse. In a drift race an enable request returns without effect unless overwrite is true,
    /// so SetupCarForGameplay, which calls without overwrite, leaves a drift car kinematic. The
    /// player branch assumes the car and its Rigidbody exist; the opponent branch checks both.
    /// </summary>
    private void TogglePhysics( PLAYER_TYPE playerType, bool enable, bool overwrite = false )
    {
        if( _raceData != null && !overwrite && _raceData.RaceType == RaceDB.RACE_TYPE.DRIFT && enable )
        {
            return;
        }

        if (playerType == PLAYER_TYPE.PLAYER)
        {
            PlayerCarGameObject.GetComponent<Rigidbody>().isKinematic = !enable;
            PlayerCarGameObject.GetComponent<Rigidbody>().useGravity = enable;
        }
        else
        {

            if (OpponentCarGameObject != null && 
                OpponentCarGameObject.GetComponent <Rigidbody>() != null)
            {            
                OpponentCarGameObject.GetComponent<Rigidbody>().isKinematic = !enable;
                OpponentCarGameObject.GetComponent<Rigidbody>().useGravity = enable;
            }
        }
    }


	/// <summary>
	/// Starts both cars and returns whether every needed component was found. STARTED is set and
	/// OnRaceStateChanged raised before the racer checks, so listeners hear STARTED even when a
	/// later check makes the method return false part-way through.
	/// </summary>
	public bool StartRace()
	{
        if (_raceData == null)
        {
            Debug.LogError("[RaceManager::StartRace] _raceData is null");
            return false;
        }

        _resultsReportedToTheServer = false;
		_playerVsOpponentStatus = PLAYER_VS_OPPONENT_STATUS.TIE;
		
		_raceState = RACE_STATE.STARTED;

        if (OnRaceStateChanged != null)
        {
            OnRaceStateChanged(_raceState);
        }

        DebugSetupSceneCameraViewer();

        // Sensors and auto-reset matter only for the spline-following collision types; drag and
        // drift drivers are left as they are.
        if (_raceData.RaceType != RaceDB.RACE_TYPE.DRAG &&
            _raceData.RaceType != RaceDB.RACE_TYPE.DRIFT )
        {
            ToggleAiSensors(true, PLAYER_TYPE.PLAYER);
		    ToggleAiSensors(true, PLAYER_TYPE.OPPONENT);
            ToggleAutoReset(true, PLAYER_TYPE.PLAYER);
            ToggleAutoReset(true, PLAYER_TYPE.OPPONENT);
        }
        // Paired with PerformanceManager.LevelEnded and the FPS capture stop in EndRace when the
        // player finishes.
        FPSHUD.Instance.ToggleCaptureAverageRaceFps(true);
        PerformanceManager.Instance.LevelStarted();

        _playerWon = false;

        // Grab our handy references
        RacerInfo playerRacerInfo = PlayerRacerInfo;
        RacerInfo opponentRacerInfo = OpponentRacerInfo;

        if (playerRacerInfo == null || opponentRacerInfo == null)
        {
            Debug.LogError("[RaceManager::StartRace] either Player or Opponent Racer Info is null");
            return false;
        }

        if (playerRacerInfo._carEngine == null || playerRacerInfo._carEngine.GetComponent<Rigidbody>() == null)
        {
            Debug.LogError("[RaceManager::StartRace] either playerRacerInfo._carEngine or playerRacerInfo._carEngine.rigidbody is null");
            return false;
        }

        // Release the X and Z positions
		playerRacerInfo._carEngine.GetComponent<Rigidbody>().constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);

        // Release the Y rotation outside of a Drag Race
        if (_raceData.RaceType != RaceDB.RACE_TYPE.DRAG)
        {
            // Constraints are a bit mask, so &= ~flags clears just those bits. For a body frozen
            // in X, Z and Y rotation, the earlier line frees X and Z and this one frees Y rotation
            // outside drag, so a drag car can move but keeps its yaw locked.
            playerRacerInfo._carEngine.GetComponent<Rigidbody>().constraints &= ~RigidbodyConstraints.FreezeRotationY;
        }

        // Start the Opponent Controller and Launch Controller
        if(opponentRacerInfo._playerController != null)
        {
            // The opponent's controller is marked STARTED in every category; ranked opponents then
            // have their physics turned off, matching the ranked setup that attached a
            // RankedRaceDriver and no LaunchController.
            opponentRacerInfo._playerController.RaceState = RACE_STATE.STARTED;

            if (RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
            {
                TogglePhysics( PLAYER_TYPE.OPPONENT, false, false);

                // PvP and Crew Battle races.  Don't start the opponent controller and launch controller
                // We'll simulation these stuff.

            }
            else
            {
                // A non-ranked opponent needs the LaunchController, engine and Rigidbody added
                // during initialisation; any missing one aborts the start after the player has
                // already been unfrozen.
                if (opponentRacerInfo._launchController == null ||
                opponentRacerInfo._carEngine == null ||
                opponentRacerInfo._carEngine.GetComponent<Rigidbody>() == null)
                {
                    Debug.LogError("[RaceManager::StartRace] either oppRacerInfo._launchController or oppRacerInfo._carEngine or oppRacerInfo._carEngine.rigidbody is null");
                    return false;
                }

                opponentRacerInfo._launchController.StartRace();

                // Release the X and Z positions
                opponentRacerInfo._carEngine.GetComponent<Rigidbody>().constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);

                // Release the Y rotation outside of a Drag Race
                if (_raceData.RaceType != RaceDB.RACE_TYPE.DRAG)
                {
                    opponentRacerInfo._carEngine.GetComponent<Rigidbody>().constraints &= ~RigidbodyConstraints.FreezeRotationY;
                }

                // Unless the opponent's start shift was rated LATE, a car still at rest is nudged
                // with StartMoving(0.1f); SetupCarForGameplay feeds the same method metres per
                // second.
                if (opponentRacerInfo._playerController.Stats.StartShiftQuality != PlayerController.START_SHIFT_QUALITY.LATE)
                {
                    if (opponentRacerInfo._carGameObj != null &&
                        opponentRacerInfo._carGameObj.GetComponent<Rigidbody>() != null)
                    {
                        // the car is stationary during the start of the race
                        if (opponentRacerInfo._carGameObj.GetComponent<Rigidbody>().velocity.magnitude == 0)
                        {
                            opponentRacerInfo._carEngine.StartMoving(0.1f);
                        }
                    }
                }

                // Turn on the skid marks for AI
                if (opponentRacerInfo._carController != null)
                {
                    opponentRacerInfo._carController.InitializeSkidMarks();
                }
                else
                {
                    Debug.LogError("[RaceManager::StartRace] oppRacerInfo._carController is null");
                    return false;
                }
            }
        }

        // Start the Player Controller and Launch Controller
        if (playerRacerInfo._playerController == null || 
            playerRacerInfo._launchController == null || 
            playerRacerInfo._carController == null)
        {
            Debug.LogError("[RaceManager::StartRace] either playerRacerInfo._playerController or playerRacerInfo._launchController or playerRacerInfo._carController is null");
            return false;
        }

        playerRacerInfo._playerController.RaceState = RACE_STATE.STARTED;
        playerRacerInfo._launchController.StartRace(); 
        playerRacerInfo._carController.InitializeSkidMarks();

        // The player gets the same nudge, without the at-rest check.
        if (playerRacerInfo._playerController.Stats.StartShiftQuality != PlayerController.START_SHIFT_QUALITY.LATE)
        {
            playerRacerInfo._carEngine.StartMoving(0.1f);
        }
            
        // Both AI drivers are capped at the same finish spline time; the field starts at 1 and
        // QuitRace sets it to 0.
        if(LocalAiDriver != null)
        {
            LocalAiDriver.SetMaxFinishSplineTime( _finishSplineTime );
        }

        if(OpponentAiDriver != null)
        {
            OpponentAiDriver.SetMaxFinishSplineTime( _finishSplineTime );
        }

        return true;
    }    

    /// <summary>
    /// False for drag, drift, street and street-to-getaway, true for takedown, getaway, statham and
    /// any other type. It reads through Instance.RaceData, so InitializeRace must have loaded race
    /// data first.
    /// </summary>
    public bool IsRollingStart
    {
        get
        {
            switch (Instance.RaceData.RaceType)
            {

                case RaceDB.RACE_TYPE.DRAG:
                case RaceDB.RACE_TYPE.DRIFT:
                case RaceDB.RACE_TYPE.STREET:
                case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                    return false;
                default:
                    return true;
            }
        }
    }

    private RACE_STATE _raceState                                = RACE_STATE.NOT_STARTED;
    public RACE_STATE RaceState{ get { return _raceState; } }

    private GAME_STATE _gameState                                = GAME_STATE.IN_GARAGE;
    public GAME_STATE GameState { get { return _gameState;  } set{ _gameState = value; } }

    /// <summary>
    /// True in every state except STARTED, FINISHED included.
    /// </summary>
    public bool RaceNotStarted { get { return _raceState == RACE_STATE.STARTED ? false : true; } }
    public bool RaceEnded { get { return _raceState == RACE_STATE.FINISHED; } }

    /// <summary>
    /// Set by EndRace only in drag, drift and street races, and cleared only by ResetReferences, so
    /// they carry over to the next race unless references are reset.
    /// </summary>
    public bool PlayerFinishedRace { get { return _playerFinishedRace; } }
    public bool OpponentFinishedRace { get { return _opponentFinishedRace; } }

    /// <summary>
    /// This will setup the car to play animations. This will basically stop all
    /// movement and ai of the specified car.
    /// </summary>
    /// <param name="isPlayer">Is Player.</param>
    /// <param name="fixPosition">If the animation node is not properly aligned to the roadway, fix the position.</param>
    public void SetupCarForAnimations( bool isPlayer, bool fixPosition = false )
    {
        // Picks the car by isPlayer; with no car assigned the method does nothing at all.
        GameObject carObj = isPlayer ? PlayerCarGameObject : OpponentCarGameObject;

        // Absolutly Can Not Return Null
        if( carObj == null )
            return;

        // Get rid of physics
        if (carObj.GetComponent<Rigidbody>() != null)
        {
            carObj.GetComponent<Rigidbody>().useGravity = false;

            // Velocities are cleared while the body is still dynamic and only then is it made
            // kinematic; an already kinematic body just loses gravity and is put to sleep.
            if (carObj.GetComponent<Rigidbody>().isKinematic == false)
            {
                carObj.GetComponent<Rigidbody>().velocity = Vector3.zero;
                carObj.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
                carObj.GetComponent<Rigidbody>().isKinematic = true;
            }

            carObj.GetComponent<Rigidbody>().Sleep();
        }

        // stop the engine if it was ever on
        CarEngine engine = isPlayer ? LocalPlayerCarEngine : OpponentCarEngine;
        if( engine != null )
        {
            engine.ToggleEngineOn( false );
        }

        // turn off AI if the driver gets messed up by the animation node. We'll do a final repositioning later
        AiDriver driver = isPlayer ? LocalAiDriver : OpponentAiDriver;
        if( driver != null )
        {
            driver.ToggleAiSensors(false);           
        }
        
        // if the animation node is not positioned correctly, then move the whole car to the animation node so the animation is at the right place
        if(fixPosition == true && engine != null )
        {
            // The engine sits on the car object, so zeroing its local position puts the car back
            // at the origin of its parent.
            engine.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// This will setup the car to play the game normally. To avoid jerking the car when the 
    /// animation finishes, set startSpeedInKMH to the car's top speed
    /// </summary>
    /// <param name="isPlayer">Is Player.</param>
    /// <param name="fixPosition">If true, moves the car to predetermined position, and the animation node back to its original position.</param>
    /// <param name="startSpeedInKMH">Start speed in km/h.</param>
    public void SetupCarForGameplay( bool isPlayer, bool fixPosition = false, float startSpeedInKMH = 100f)
    {
        // Wait until next frame so that we clear any animations left over
        Coroutines.NextFrame( SafeAction.Wrap(this, () => {

            // Absolutly Can Not Return Null
            GameObject carObj = isPlayer ? PlayerCarGameObject : OpponentCarGameObject;
            // The body runs on the next frame, so car, anim node and race data are read at that
            // time rather than when the method is called, and any animation still playing on the
            // car's children is stopped first.
            GameObject animNodeObj = isPlayer ? PlayerAnimNode : OpponentAnimNode;
            if( carObj == null )
                return;

            Debug.Log("Setting up " + carObj.name + " for Gameplay with speed: " + startSpeedInKMH + "km/h");

            // Make sure animations are stopped
            var anims = carObj.GetComponentsInChildren<UnityEngine.Animation>();
            for (int i = 0; i < anims.Length; ++i)
            {
                anims[i].Stop();
            }

            // Repositioning happens only when fixPosition is set and the race is not a drift race;
            // with no race data loaded, fixPosition alone decides.
            bool fixPos = false;

            // fix player position only if rolling start race 
            // Drift races and standing start races don't start on the edge of the starting line
            // for drift, we still want the player to be positioned at slightly infront of the starting line for collision reason
            if (RaceData != null)
            {
                if (RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT &&
                    fixPosition)
                {
                    fixPos = true;
                }
            }
            else
            {
                fixPos = fixPosition;
            }

            // if the animation node is not positioned correctly, then move the whole car to the animation node
            if (fixPos == true && animNodeObj != null )
            {
                // Moves the car to the node's world rotation and to a position built by
                // Util.TransformPoint from the node's forward and up axes, its world position and
                // the negated local position of the node's parent, then returns the node to zero
                // local position and rotation; the node must have a parent transform.
                Vector3 prevPos = animNodeObj.transform.localPosition;

                GameObject grandParent = animNodeObj.transform.parent.gameObject;
                Vector3 grandPos = grandParent.transform.localPosition;

                Vector3 animNodeposition = animNodeObj.transform.position;
                Vector3 animNodeEuler = animNodeObj.transform.eulerAngles;

                carObj.transform.position = Util.TransformPoint(animNodeObj.transform.forward,
                                                                animNodeObj.transform.up,
                                                                animNodeposition,
                                                                -grandPos);

                carObj.transform.eulerAngles = animNodeEuler;

                animNodeObj.transform.localPosition = Vector3.zero;
                animNodeObj.transform.localEulerAngles = Vector3.zero;
            }
                
            // start the engine if it was ever on
            CarEngine engine = isPlayer ? LocalPlayerCarEngine : OpponentCarEngine;
            // Engine and sound come back on, physics is re-enabled (except for drift, per
            // TogglePhysics), AI sensors resume, and finally the rigidbody is reset and pushed to
            // the requested speed.
            if( engine != null )
            {
                engine.ToggleEngineOn( true );
                engine.ToggleSound( true );
            }

            // re-enable physics
            if( isPlayer == false )
            {
                TogglePhysicsForTheOpponent(true);
            }
            else
            {
                TogglePhysicsForThePlayer(true);
            }

            // turn on AI
            AiDriver driver = isPlayer ? LocalAiDriver : OpponentAiDriver;
            if( driver != null )
            {
                driver.ToggleAiSensors(true);
            }
                        
            // set the speed so the car doesn't jerk if the player gave the car gas
            if(engine != null)
            {
                // InitializeRigidbody runs before StartMoving; km/h divided by 3.6 gives metres
                // per second, so the default 100 km/h becomes about 27.8 m/s.
                engine.InitializeRigidbody();
                float startSpeedInMPS = startSpeedInKMH / 3.6f;
                engine.StartMoving( startSpeedInMPS );
            }
            
        }));
	}

    /// <summary>
    /// Assigning a different value runs the mode swap only for STREET_TO_GETAWAY races with a HUD
    /// present; every other case just stores the new value, and assigning the current value does
    /// nothing. The swap hides the opponent or locks its lane, resets the chase distance, jumps the
    /// player's AI forward to the next track piece, switches the HUD and traffic to getaway mode,
    /// realigns the car with the spline and fires OnStreetToGetawayModeSwap.
    /// </summary>
    public MODE_STATE ModeState
    {
        set{ 
            if (_modeState != value) {
                switch( RaceData.RaceType)
                {
                    case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                    var hudUI = HudUI;
                    if (hudUI != null) {
                        if (_removeOpponentInStreetToGetaway)
                        {
                            OpponentCarGameObject.SetActive(false);
                        }
                        else
                        {
                            DisableRubberbandAndLockLanes();
                        }
                        LocalPlayerController.ChaseCarDistance = LocalPlayerController.ChaseCarStartingDistance;
                        // Starts at piece 1 and moves the player's spline time to the first piece
                        // that begins past it: with pieces at 0, 0.2 and 0.4 and a current time of
                        // 0.27, the time becomes 0.4. Past the last piece, the time is left
                        // unchanged.
                        for (int i = 1; i < TrackGenerator.Instance._trackPieces.Count; ++i) {
                            float splineTime = TrackGenerator.Instance._trackPieces[i].GetComponent<TrackPieceComponentCulling>()._splineTime;
                            if (LocalAiDriver.CurrentSplineTime < splineTime) {
                                LocalAiDriver.CurrentSplineTime = splineTime;
                                break;
                            }
                        }
                        hudUI.SwitchToMode(RaceDB.RACE_TYPE.GETAWAY);
                        TrackGenerator.Instance._trafficManager.SwitchFromTrafficToPolice ();
                        // The player's car may face the wrong way, so align it with the spline
                        if (PlayerCarGameObject != null && LocalAiDriver != null)
                        {
                            LocalAiDriver.SetCurrentLane(LocalAiDriver.GetClosestLane());
                            PlayerCarGameObject.transform.forward = LocalAiDriver.CurrentAiSpline.GetForward(LocalAiDriver.ActualMainSplineTime);
                        }

                        EB.Sequence.Component.Activate(null, "OnStreetToGetawayModeSwap", typeof(SequenceEvent_GameEvent));
                    }
                    break;
                }

                _modeState = value;
            }
        }

        get{ return _modeState; }
    }

    /// <summary>
    /// The opponent keeps racing but only in the lane it occupies now, and stops rubber-banding to
    /// the player; its car needs an AiRubberBand.
    /// </summary>
    private void DisableRubberbandAndLockLanes() {
        OpponentCarGameObject.GetComponent<AiRubberBand>().enabled = false;
        OpponentAiDriver.SetLaneLocks(new int[]{OpponentAiDriver.CurrentLane}, TrackGenerator.Instance.Spline, false);
    }

    /// <summary>
    /// Presets the result and ends the race as the player with overridePlayerWon true and no
    /// braking. EndRace keeps the preset value for takedown, statham, getaway and street-to-getaway
    /// races; drag, street and drift races recompute the winner from finish times.
    /// </summary>
    public void ForceRaceLoss()
    {
        _playerWon = false;
        ForceEndRace( true, false);
    }

    /// <summary>
    /// Same path as ForceRaceLoss with a preset win.
    /// </summary>
    public void ForceRaceWin()
    {
        _playerWon = true;
        ForceEndRace( true, false );
    }

    /// <summary>
    /// Marks the player's controller finished, brakes unless told not to, and runs EndRace with the
    /// player engine's GameObject, whose root must not carry the AI tag for it to count as the
    /// player.
    /// </summary>
    public void ForceEndRace( bool overridePlayerWon = false, bool brakeCar = true )
    {
        LocalPlayerController.RaceState = RACE_STATE.FINISHED;
        
        if (brakeCar)
        {
            LocalPlayerCarEngine.Brake(false);
        }

        EndRace((LocalPlayerCarEngine as Component).gameObject, overridePlayerWon);
    }

    /// <summary>
    /// Handles one car crossing the line and is called for each car that finishes; the root's AI
    /// tag decides which car it is. For the player it stops HUD capture, camera shake and
    /// particles, settles _playerWon by race type, hides the HUD, resets the time scale and reports
    /// to the server; for the opponent it stops the car and records its finish time. OnFinishedRace
    /// is raised at the end of both paths, but not when a racer slot is missing.
    /// </summary>
    public void EndRace( GameObject carFinishingRace, bool overridePlayerWon = false)
    {
        // Report the time and bonus to the server
        bool isOpponent = carFinishingRace.transform.root.CompareTag("AI") ? true : false;

        if (isOpponent)
        {
            if( OpponentCarController != null )
            {
                OpponentCarController.KillAllParticles();
            }
        }
        else
        {
            MissionPointHelper.Instance.SetMissionPointListener(true);

            PerformanceManager.Instance.LevelEnded();

            EBCameraShakeManager.Instance.StopAllCameraShakes();

            // We're supposed to grey out the hud when race is complete. Not sure if we're doing that or not.
            _raceState = RACE_STATE.FINISHED;
            
            if (OnRaceStateChanged != null)
            {
                OnRaceStateChanged(_raceState);
            }
                
            LocalCarController.KillAllParticles();

            // Kill Opponent Particles if needed
            if( OpponentPlayerController != null 
                && OpponentPlayerController.RaceState != RaceManager.RACE_STATE.FINISHED
                && OpponentCarController != null )
            {
                OpponentCarController.KillAllParticles();
            }
        }

        // That car's PlayerController must exist, since its state is written without a check.
        _racerInfoList[isOpponent? 1 : 0]._playerController.RaceState = RACE_STATE.FINISHED;

        switch (RaceData.RaceType) {
            case RaceDB.RACE_TYPE.DRAG:
            case RaceDB.RACE_TYPE.DRIFT:
            case RaceDB.RACE_TYPE.STREET:
            // In drag, drift and street races, whichever car gets here first decides _playerWon:
            // if the opponent finishes first, _playerWon becomes false and the player's later
            // finish leaves it alone. On the player path the per-type switch further down
            // recomputes _playerWon for these types anyway.
            if (overridePlayerWon == false) {
                if (isOpponent) {
                    _opponentFinishedRace = true;
                    if (!_playerFinishedRace) {
                        _playerWon = false;
                    }
                } else {
                    _playerFinishedRace = true;
                    if (!_opponentFinishedRace) {
                        _playerWon = true;
                    }
                }
            }
            break;
        }

        // Debug only: when a simulation run is on, the recorded gate times are logged once and the
        // simulation flag is cleared.
        if (DebugSettings.InSimulation == true)
        {
            Debug.Log("Gate Times: " + DebugSettings.GateTimeString);
            DebugSettings.GateTimeString = string.Empty;
            DebugSettings.InSimulation = false;
        }

        if (isOpponent)
        {
            ToggleAutoReset( false, PLAYER_TYPE.OPPONENT );
        }
        else
        {
            ToggleAutoReset( false, PLAYER_TYPE.PLAYER );

            if (_trafficManager != null)
            {
                _trafficManager.DisableTrafficCars(true);
            }
        }
            
        // Any finish turns off the player's double NOS for the next start.
        EnableDoubleNOS = false;

        RacerInfo playerRacerInfo = PlayerRacerInfo;
        RacerInfo opponentRacerInfo = OpponentRacerInfo;

        if (playerRacerInfo == null || opponentRacerInfo == null)
        {
            Debug.LogError("[RaceManager::StartRace] either Player or Opponent Racer Info is null");
            // The flag is set so QuitRace's wait loop can end even though nothing is reported.
            _resultsReportedToTheServer = true;
            return;
        }

        if (isOpponent == false )
        {
            // Store the player's top speed
            playerRacerInfo._speedAtFinishLine = playerRacerInfo._carEngine.EngineSpeed;

            // Stop the players car
            playerRacerInfo._carController.EndRace();
            playerRacerInfo._playerController.SetFinishTime();

            float playerFinishTime = playerRacerInfo._playerController.FinishTime;
            // Zero stands for no opponent finish time; the tests below treat a time near zero as
            // an opponent that has not finished.
            float opponentFinishTime = (opponentRacerInfo == null || opponentRacerInfo._playerController == null ) ? 0f : opponentRacerInfo._playerController.FinishTime;

            switch( RaceData.RaceType )
            {
            case RaceDB.RACE_TYPE.DRAG:
            case RaceDB.RACE_TYPE.STREET:

                if ( RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                    RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
                {
                    // Ranked drag and street races take the opponent's time from its
                    // RankedRaceDriver.
                    opponentFinishTime = OpponentRankedRaceDriver.FinishTime;
                }
                break;
            case RaceDB.RACE_TYPE.DRIFT:
                if ( RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                    RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
                {
                    // this is the score that matched boosts player performance. time to finish is just a placeholder.
                    opponentFinishTime = RankedRacesManager.Instance.RankedRaceDataCurve.keys[RankedRacesManager.Instance.RankedRaceDataCurve.length-1].time;
                }
                break;
            }

            // Stop the player's HUD
            FPSHUD.Instance.ToggleCaptureAverageRaceFps(false);
            switch (_raceData.RaceType)
            {
            case RaceDB.RACE_TYPE.DRAG:
            case RaceDB.RACE_TYPE.STREET:

                // player won against non online/non campaign opponent
                if (Mathf.Approximately(opponentFinishTime, 0f))
                {
                    // Opponent not finished: the player wins and the opponent's finish time is
                    // estimated as its current race time plus distance left over estimated speed,
                    // with speed floored at 1. In street, with the finish line at spline time
                    // 0.95, the opponent at 0.90 and a 2000-unit spline, 100 units remain; at an
                    // average of 20 per second that adds 5 s, so 60 s becomes 65 s. In drag the
                    // distance is the finish line's forward offset from the opponent minus half
                    // its length, over its top speed.
                    _playerWon = true;
                    Debug.Log("PLAYER WON!");

                    // estimation of opponent's finish time in drag and street
                    float distanceLeft = 1f;
                    float estimatedSpeed = 1f;

                    // In STREET, the opponent will be ahead of player
                    // while in DRAG, the opponent will still be in his grid
                    if (_raceData.RaceType == RaceDB.RACE_TYPE.STREET)
                    {
                        distanceLeft = (_finishLine._splineTime - OpponentAiDriver.ActualMainSplineTime)
                            * TrackGenerator.Instance.Spline.SplineLength;
                        estimatedSpeed = Mathf.Max((float)OpponentPlayerController.AverageSpeed, 1f);
                    }
                    else
                    {
                        distanceLeft = OpponentPlayerController.transform.InverseTransformPoint(Instance._finishLine.transform.position).z
                            - OpponentPlayerController.HalfCarLength;

                        estimatedSpeed = Mathf.Max(OpponentPlayerController.TopSpeedInMetersPerSecond, 1f);
                    }

                    float estTimeLeft = distanceLeft / estimatedSpeed;

                    opponentFinishTime = OpponentPlayerController.TotalRaceTimeFromUpdate + estTimeLeft;
                    opponentRacerInfo._playerController.FinishTime = opponentFinishTime;

                    Debug.Log("Player Finish Time: " + playerFinishTime + " --- AI Finish Time (Calculated): " + opponentFinishTime + " --- at time: " + Time.time);
                }
                // normal finish race comparison
                else
                {
                    // A slower player loses, and if the gap is under 0.001 s the player's time is
                    // pushed to the opponent's plus 0.001 so the two shown times differ; a faster
                    // player wins, with the opponent's time pushed the same way.
                    if (playerFinishTime > opponentFinishTime && !Mathf.Approximately(opponentFinishTime, 0f))
                    {
                        Debug.Log("PLAYER LOST!");
                        _playerWon = false;
                        if (Mathf.Abs(playerFinishTime - opponentFinishTime) < 0.001f)
                        {
                            playerRacerInfo._playerController.FinishTime = opponentFinishTime + 0.001f;
                        }
                    }
                    else if (playerFinishTime < opponentFinishTime || Mathf.Approximately(opponentFinishTime, 0f))
                    {
                        Debug.Log("PLAYER WON!");
                        _playerWon = true;
                        if (Mathf.Abs(playerFinishTime - opponentFinishTime) < 0.001f)
                        {
                            opponentRacerInfo._playerController.FinishTime = playerFinishTime + 0.001f;
                        }
                    }
                    else if (Mathf.Abs(playerFinishTime - opponentFinishTime) < float.Epsilon)
                    {
                        // Reached only when both times are exactly equal. Each car's front point,
                        // its collider centre plus half its length along its forward axis, is
                        // converted into the finish line parent's space; opponentDistance holds
                        // the player's z and opponentColliderDistance the opponent's. The larger z
                        // wins: if the opponent's is larger the player loses, if smaller the
                        // player wins, and an exact match also goes to the player, each time with
                        // the loser's finish time set 0.001 s above the winner's.
                        Debug.Log("FINISHED AT SAME TIME! CHECKING BASED ON DISTANCE!");
                        Collider playerCollider = playerRacerInfo._carEngine.GetComponent<Collider>();
                        Collider opponentCollider = null;

                        // this is the distance of center points of car
                        float opponentDistance = 0f;

                        // this is the distance of the point where cars collide into finish line
                        float opponentColliderDistance = 0f;

                        if (opponentRacerInfo._playerController != null)
                        {
                            opponentCollider = opponentRacerInfo._carEngine.GetComponent<Collider>();

                            if (playerCollider != null && opponentCollider != null)
                            {
                                // Bounds extents are already half the size.
                                float playerHalfLength = playerCollider.bounds.extents.z;
                                float opponentHalfLength = opponentCollider.bounds.extents.z;
                                opponentDistance = _finishLine.transform.parent.InverseTransformPoint( playerCollider.transform.position + playerCollider.transform.forward * playerHalfLength).z;
                                opponentColliderDistance = _finishLine.transform.parent.InverseTransformPoint(opponentCollider.transform.position + opponentCollider.transform.forward * opponentHalfLength).z;

                                Debug.Log("PLAYER POSITION COMPARED TO FINISH LINE: " + opponentDistance + " --- PLAYER HALF COLLIDER LENGTH: " + playerHalfLength + " --- OPPONENT POSITION COMPARED TO FINISH LINE: "
                                    + opponentColliderDistance + " --- OPPONENT HALF COLLIDER LENGTH: " + opponentHalfLength);

                                if (opponentColliderDistance > opponentDistance)
                                {
                                    _playerWon = false;
                                    Debug.Log("PLAYER LOST! - Clean Loss");
                                    playerRacerInfo._playerController.FinishTime = opponentFinishTime + 0.001f;
                                }
                                else if (opponentColliderDistance < opponentDistance)
                                {
                                    _playerWon = true;
                                    Debug.Log("PLAYER WON! - Clean Win");
                                    opponentRacerInfo._playerController.FinishTime = playerFinishTime + 0.001f;
                                }
                                else
                                {
                                    _playerWon = true;
                                    Debug.Log("PLAYER WON! - Exact tie, throwing the player a bone");
                                    opponentRacerInfo._playerController.FinishTime = playerFinishTime + 0.001f;
                                }
                            }
                        }
                    }

                    Debug.Log("Player Finish Time: " + playerFinishTime + " --- AI Finish Time: " + opponentFinishTime + " --- at time: " + Time.time);
                }
                break;
            // In ranked drift a lower or equal player time beats the curve value. Otherwise the
            // player wins with a FinishTime at or under the first objective, or under
            // GameplayTuning's DRIFT_DEFAULT_TARGET_TIME when there are no objectives; with a
            // target of 90, a time of 88 or 90 wins and 91 loses.
            case RaceDB.RACE_TYPE.DRIFT:
                _playerWon = false;
                if (_raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                    _raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE )
                {
                    if( playerFinishTime < opponentFinishTime )
                    {
                        _playerWon = true;
                    }           
                    else if( playerFinishTime == opponentFinishTime )
                    {
                        _playerWon = true;
                    }
                    else
                    {
                        _playerWon = false;
                    }
                }
                else
                {
                    if (RaceData.ObjectiveList != null)
                    {
                        if( RaceData.ObjectiveList.Count > 0)
                        {
                            if (LocalPlayerController.FinishTime <= RaceData.ObjectiveList[0])
                            {
                                _playerWon = true;
                            }
                        }
                        else if( LocalPlayerController.FinishTime <= GameplayTuning.Instance.DRIFT_DEFAULT_TARGET_TIME )
                        {
                            _playerWon = true;
                        }
                    }
                    else if (LocalPlayerController.FinishTime <= GameplayTuning.Instance.DRIFT_DEFAULT_TARGET_TIME)
                    {
                        _playerWon = true;
                    }
                }
                break;
            case RaceDB.RACE_TYPE.TAKEDOWN:
                // Without an override the player wins once the opponent's ChaseModeController has
                // no hit points left, and the matching objective sequence fires. The else
                // assignment yields false, since overridePlayerWon is false inside this branch.
                // With an override the preset _playerWon stands and neither objective event fires.
                if (overridePlayerWon == false)
                {
                    if (OpponentCarGameObject.GetComponent<ChaseModeController>().HitPoints <= 0)
                    {
                        _playerWon = true;
                    }
                    else
                    {
                        _playerWon = false | overridePlayerWon;
                    }

                    if (_playerWon == true)
                    {
                        EB.Sequence.Component.Activate(null, "OnObjectiveSuccess", typeof(SequenceEvent_GameEvent));
                        Debug.Log("YOU WIN!");
                    }                    
                    else
                    {                        
                        EB.Sequence.Component.Activate(null, "OnObjectiveFail", typeof(SequenceEvent_GameEvent));
                        Debug.Log("YOU LOSE!");
                    }
                }
                break;
            case RaceDB.RACE_TYPE.GETAWAY:
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                // Getaway races take _playerWon as already set, for example by ForceRaceWin or by
                // OnBeChasedCaught, and only fire the matching objective event.
                if (_playerWon == true)
                {
                    EB.Sequence.Component.Activate(null, "OnObjectiveSuccess", typeof(SequenceEvent_GameEvent));
                    Debug.Log("YOU WIN!");
                }                    
                else
                {                        
                    EB.Sequence.Component.Activate(null, "OnObjectiveFail", typeof(SequenceEvent_GameEvent));
                    Debug.Log("YOU LOSE!");
                }
                break;
            case RaceDB.RACE_TYPE.STATHAM:
                // A statham win depends on the player controller's StathamStatus being
                // RACE_COMPLETE_SUCCESS; an override behaves as in takedown.
                if (overridePlayerWon == false)
                {
                    if (playerRacerInfo._playerController.StathamStatus == PlayerController.STATHAM_STATUS.RACE_COMPLETE_SUCCESS)
                    {
                        _playerWon = true;
                    }
                    else
                    {
                        _playerWon = false | overridePlayerWon;
                    }

                    if (_playerWon == true)
                    {
                        EB.Sequence.Component.Activate(null, "OnObjectiveSuccess", typeof(SequenceEvent_GameEvent));
                        Debug.Log("YOU WIN!");
                    }                    
                    else
                    {                        
                        EB.Sequence.Component.Activate(null, "OnObjectiveFail", typeof(SequenceEvent_GameEvent));
                        Debug.Log("YOU LOSE!");
                    }
                }
				break;
            }

            // Hide the HUD
            if (HudUI != null)
            {
                HudUI.EndRace();
            }

            // Reset the time scale
            Time.timeScale = 1f;

            // Report the resulst to the server
            _resultsReportedToTheServer = false;

            // The reported flag was cleared just above; the Won/Lost AndResultsReported sequences
            // run only from the server callback, while OnPlayerWon or OnPlayerLost below fire at
            // once without waiting for it.
            ReportResults(_raceData, SafeAction.Wrap(this,()=>{

                if (_playerWon)
                {
                    EB.Sequence.Component.Activate(gameObject, "PlayerWonRaceAndResultsReported", typeof(SequenceEvent_GameEvent));
                }
                else
                {
                    EB.Sequence.Component.Activate(gameObject, "PlayerLostRaceAndResultsReported", typeof(SequenceEvent_GameEvent));
                }
            }));

            // Run a Sequence to do other stuff the player back/whatever
            if (_playerWon)
            {
                EB.Sequence.Component.Activate(gameObject, "OnPlayerWon", typeof(SequenceEvent_GameEvent));
            }
            else
            {
                EB.Sequence.Component.Activate(gameObject, "OnPlayerLost", typeof(SequenceEvent_GameEvent));
            }
        }
        else
        {
            // Non-ranked opponents are stopped through their CarController; ranked opponents,
            // whose physics StartRace turned off, only store their finish-line speed. The
            // opponent's finish time is recorded either way.
            Debug.Log("AI CROSSED THE FINISH LINE AT TOTAL RACE TIME: " + opponentRacerInfo._playerController.TotalRaceTimeFromUpdate);
            if ( RaceData.RaceCategory != RaceDB.RACE_CATEGORY.PVP &&
                RaceData.RaceCategory != RaceDB.RACE_CATEGORY.CREW_BATTLE )
            {
                opponentRacerInfo._carController.EndRace();
            }
            else
            {
                opponentRacerInfo._speedAtFinishLine = OpponentAnimNodeSpeedKMH / 3.6f;
            }
            
            opponentRacerInfo._playerController.SetFinishTime();
            Debug.Log("Opponent finish time: " + opponentRacerInfo._playerController.FinishTime);
        }

        if (OnFinishedRace != null)
            OnFinishedRace((PLAYER_TYPE)((isOpponent)? PLAYER_TYPE.OPPONENT : PLAYER_TYPE.PLAYER));
	}

    /// <summary>
    /// Sends the result to Profile as a win or loss based on _playerWon at call time, passing
    /// ranked race data, the bonus multiplier and the emblem table. The callback stores the
    /// returned rewards, sets the reported flag and then runs the given callback;
    /// JustFinishedRaceId is set straight away, before any reply. LocalPlayerController must exist
    /// because its ranked data is read unconditionally.
    /// </summary>
    private void ReportResults( RaceDB.RaceData raceData, EB.Action callback = null)
    {
        _lastRaceRewards = null;

        // report the race finished to the server and get the results
        if( _playerWon )
        {

            Profile.Instance.AddRaceWon(raceData.RaceID, raceData, 
                                        LocalPlayerController.RankedRaceData, 
                                        PlayerRacerInfo._playerController.BonusMuliplier,
                                        UserEmblemRecipe,
            SafeAction.Wrap< RaceRewards >( this, (rewards) => { 
                _lastRaceRewards = rewards;
                _resultsReportedToTheServer = true;

                if (callback != null) 
                    callback();
                }));  


        }
        else
        {
            Profile.Instance.AddRaceLost(raceData.RaceID, LocalPlayerController.RankedRaceData, 
                                         PlayerRacerInfo._playerController.BonusMuliplier, 
                                         UserEmblemRecipe,                                        
            SafeAction.Wrap< RaceRewards >( this, (rewards) => { 
                _lastRaceRewards = rewards;
                _resultsReportedToTheServer = true;

                if (callback != null) 
                    callback();
                }));  
        }

        Profile.Instance.JustFinishedRaceId = raceData.RaceID;
    }

    /// <summary>
    /// Builds a new table on every read: empty when there is no alliance database or current
    /// alliance, otherwise the alliance emblem recipe plus the key "d" holding the division from an
    /// AllianceCardItem.ItemData built around that alliance.
    /// </summary>
    public Hashtable UserEmblemRecipe
    {
        get {
            var emblemRecipe = new Hashtable();
            var aliancesDb = EB.Sparx.Hub.Instance.AlliancesManager.DB;
            if (aliancesDb != null)
            {
                var alliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
                if (alliance != null && alliance.data != null)
                {
                    var recipeData = new AllianceEmblemHelper.Recipe(alliance.data);
                    if (recipeData != null)
                    {
                        emblemRecipe = recipeData.ToHashtable();
                    }
                    var itemData = new AllianceCardItem.ItemData();
                    itemData.alliance = alliance;
                    emblemRecipe.Add("d", itemData.division);
                }
            }
            return emblemRecipe;
        }
    }

    /// <summary>
    /// Sets the next scene to the garage without restart, then runs ForceQuitRace, which reports
    /// results and raises the finish events before quitting.
    /// </summary>
    public void ForceQuitAndLoadGarage()
    {
        Setup.Instance.LoadingSceneType = Setup.LOADING_SCENE_TYPE.GARAGE;
        Setup.Instance.Restarting = false;
        ForceQuitRace();
    }

    /// <summary>
    /// Reads the available random-grind race ids in order. For a new race the second id is returned
    /// when there are at least two, else the first; otherwise the first. With [a, b, c], true gives
    /// b and false gives a; with [a], both give a; an empty list logs an error and returns an empty
    /// string.
    /// </summary>
    public string GetRandomGrindRaceId( bool getNewRaceId)
    {
        List< string > raceIdList = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.RANDOM_GRIND);

        if( getNewRaceId )
        {
            if( raceIdList.Count > 1)
            {
                return raceIdList[1];
            }
            else if( raceIdList.Count > 0)
            {
                return raceIdList[0];
            }
            else
            {
                Debug.LogError("A new randomGrind race is requested, but only " + raceIdList.Count + " randomGrind race is available in raceDB");
                return string.Empty;
            }

        }
        else
        {
            if( raceIdList.Count > 0)
            {
                return raceIdList[0];
            }
            else
            {
                Debug.LogError("A randomGrind race is requested, but there is no andomGrind race available in raceDB");
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Leaves without reporting or raising finish events here, so QuitRace waits for a report
    /// already under way, such as the one EndRace started.
    /// </summary>
    public void QuitAndLoadGarage()
    {
        Setup.Instance.LoadingSceneType = Setup.LOADING_SCENE_TYPE.GARAGE;
        Setup.Instance.Restarting = false;
        StartCoroutine(QuitRace());
    }

    /// <summary>
    /// Reloads the race scene with Restarting true, except after a won random-grind race, when
    /// Restarting is false.
    /// </summary>
    public void QuitAndReloadRace()
    {
        Setup.Instance.LoadingSceneType = Setup.LOADING_SCENE_TYPE.RACE;
        if (_raceData.RaceCategory == RaceDB.RACE_CATEGORY.RANDOM_GRIND &&
            Instance.HasPlayerWon)
        {
            Setup.Instance.Restarting = false;
        }
        else
        {
            Setup.Instance.Restarting = true;
        }
                
        StartCoroutine(QuitRace());
    }

    /// <summary>
    /// Always reloads the race scene with Restarting set, whatever the category or result.
    /// </summary>
    public void ForceQuitAndReloadRace()
    {
        Setup.Instance.LoadingSceneType = Setup.LOADING_SCENE_TYPE.RACE;
        Setup.Instance.Restarting = true;
        StartCoroutine(QuitRace());
    }

    /// <summary>
    /// Ends the race from outside: reports the result held in _playerWon, raises FINISHED and
    /// OnFinishedRace for both cars, deactivates the camera manager, then quits. _raceState itself
    /// is only set inside QuitRace, and the camera manager must exist.
    /// </summary>
    private void ForceQuitRace()
    {
        ReportResults(_raceData);

        if (OnRaceStateChanged != null)
        {
            OnRaceStateChanged(RACE_STATE.FINISHED);
        }

        if (OnFinishedRace != null)
        {
            OnFinishedRace(PLAYER_TYPE.PLAYER);
            OnFinishedRace(PLAYER_TYPE.OPPONENT);
        }

        _gameplayCameraManager._active = false;
        StartCoroutine(QuitRace());
    }

    /// <summary>
    /// Same reporting and events as ForceQuitRace, but the caller's callback runs after the server
    /// reply and the scene is not left.
    /// </summary>
    public void ForceFinishDontQuit(EB.Action callback)
    {
        ReportResults(_raceData, callback);

        if (OnRaceStateChanged != null)
        {
            OnRaceStateChanged(RACE_STATE.FINISHED);
        }

        if (OnFinishedRace != null)
        {
            OnFinishedRace(PLAYER_TYPE.PLAYER);
            OnFinishedRace(PLAYER_TYPE.OPPONENT);
        }

        _gameplayCameraManager._active = false;
    }

	/// <summary>
	/// Marks the race finished, sets the finish spline time to 0 and unparents the camera manager,
	/// then checks once per frame until the results flag is set; only then does OnExitRace fire and
	/// GameState return to IN_GARAGE, which stops Update and LateUpdate. If no report ever
	/// completes, the coroutine keeps waiting.
	/// </summary>
	IEnumerator QuitRace()
	{
        _raceState = RACE_STATE.FINISHED;
		_finishSplineTime = 0f;
        _gameplayCameraManager.transform.parent = null;

        while(_resultsReportedToTheServer == false)
        {
            yield return null;
        }
                
        EB.Sequence.Component.Activate(gameObject, "OnExitRace", typeof(SequenceEvent_GameEvent));

        _gameState = GAME_STATE.IN_GARAGE;
		
    }

    /// <summary>
    /// Queues a fresh, non-restart race load through the OnLoadRaceTrack sequence.
    /// </summary>
    public void LoadRace()
    {
        Setup.Instance.LoadingSceneType = Setup.LOADING_SCENE_TYPE.RACE;
        Setup.Instance.Restarting = false;
        EB.Sequence.Component.Activate(gameObject, "OnLoadRaceTrack", typeof(SequenceEvent_GameEvent));
    }

    public bool HasPlayerWon { get { return _playerWon; } }

    /// <summary>
    /// Clears per-race references before a new race: fresh RacerInfo slots, no traffic manager,
    /// finish line or HUD, NOT_STARTED with its event, both finish flags and the last rewards.
    /// _raceData, _playerWon and the NOS flags are not touched here. The callback runs
    /// synchronously at the end.
    /// </summary>
    public void ResetReferences( EB.Action callback )
    {
        MissionPointHelper.Instance.SetMissionPointListener(false);

        _racerInfoList = new RacerInfo[2];
       _racerInfoList[0] = new RacerInfo();
        _racerInfoList[1] = new RacerInfo();

        _trafficManager = null;
        _finishLine = null;
        _hudUI = null;

        _raceState = RACE_STATE.NOT_STARTED;

        if (OnRaceStateChanged != null)
        {
            OnRaceStateChanged(_raceState);
        }

        _playerFinishedRace = false;
        _opponentFinishedRace = false;

        _lastRaceRewards = null;

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Sets SimulateRigidBody on the chosen car's engine when that engine exists.
    /// </summary>
    public void SetSimulateFlag(bool enable, bool isAI )
    {
        if(!isAI)
        {
            if( PlayerRacerInfo._carEngine != null)
            {   
                PlayerRacerInfo._carEngine.SimulateRigidBody = enable;
            }
        }
        else
        {
            if(OpponentRacerInfo._carEngine != null )
            {
                OpponentRacerInfo._carEngine.SimulateRigidBody = enable;
            }
        }
    }

    /// <summary>
    /// Runs after both cars are initialised: takes the TrafficManager from the player AI's current
    /// spline, ends the fly-through flag for takedown races, and turns rigidbody simulation on for
    /// both cars only in drift races, off otherwise. It needs _raceData.
    /// </summary>
    public void RunPostInitialize()
    {
        if (PlayerRacerInfo._aiDriver != null && PlayerRacerInfo._aiDriver.CurrentAiSpline != null)
        {
            _trafficManager = PlayerRacerInfo._aiDriver.CurrentAiSpline.GetComponent<TrafficManager>();
        }

        if (_raceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
        {
            PlayingFlyThroughAnimation = false;
        }

        if (_raceData.RaceType != RaceDB.RACE_TYPE.DRIFT)
        {
            SetSimulateFlag(false, true);
            SetSimulateFlag(false, false);
        }
        else
        {
            SetSimulateFlag(true, true);
            SetSimulateFlag(true, false);
        }
    }

    /// <summary>
    /// Passing and failing a gate both count as a gate passed; whether the run succeeded is judged
    /// from the controller's StathamStatus.
    /// </summary>
    public void OnStathamGateSuccess() {
        IncrementTotalGatesPassed();
    }

    public void OnStathamGateFail() {
        IncrementTotalGatesPassed();
    }

    /// <summary>
    /// Being caught finishes the race with state FINISHED and its event, then ForceRaceLoss runs
    /// EndRace with the loss preset.
    /// </summary>
    public void OnBeChasedCaught() {
        _raceState = RACE_STATE.FINISHED;

        if (OnRaceStateChanged != null)
        {
            OnRaceStateChanged(_raceState);
        }

        _playerWon = false;
        ForceRaceLoss();
    }

    /// <summary>
    /// Counts a gate and, in statham races, logs its objective and passed time at index
    /// TotalGatesPassed minus 1, so the count must be at least 1 after incrementing. The race ends
    /// once the count exceeds the objective count minus one: with 5 objectives, the fifth gate sets
    /// _playerWon from StathamStatus and fires PlayerFinishedRace on the player car.
    /// </summary>
    public void IncrementTotalGatesPassed()
    {
        if (LocalPlayerController == null)
        {
            return;
        }

        LocalPlayerController.IncrementTotalGatesPassed();
        switch( _raceData.RaceType)
        {
            case RaceDB.RACE_TYPE.STATHAM:
            Debug.Log("GATE WITH TIME: " + _raceData.ObjectiveList[PlayerRacerInfo._playerController.TotalGatesPassed - 1] +
                " --- PASSED AT TIME: " + PlayerRacerInfo._playerController.GateTimes[PlayerRacerInfo._playerController.TotalGatesPassed - 1]);

            // If we passed all the gates
            if(PlayerRacerInfo._playerController.TotalGatesPassed > _raceData.ObjectiveList.Count - 1)
            {
                Debug.Log("RACE ENDED");
                if (LocalPlayerController.StathamStatus == PlayerController.STATHAM_STATUS.RACE_COMPLETE_SUCCESS)
                {
                    _playerWon = true;
                }
                else
                {
                    _playerWon = false;
                }
                EB.Sequence.Component.Activate(PlayerCarGameObject, "PlayerFinishedRace", typeof(SequenceEvent_GameEvent));
            }
            break;
        }
    }

    public void TogglePlayerEngine( bool engineON )
    {
        ToggleEngine( PLAYER_TYPE.PLAYER, engineON );
    }

    public void ToggleOpponentEngine( bool engineON )
    {
        ToggleEngine( PLAYER_TYPE.OPPONENT, engineON );
    }

    /// <summary>
    /// Switches engine, sound and visuals together. AI sensors follow only outside PVP and crew
    /// battle races and only once race data is loaded; a null slot or engine makes the call do
    /// nothing.
    /// </summary>
    private void ToggleEngine( PLAYER_TYPE playerType, bool engineON )
    {
        RacerInfo racerInfo = _racerInfoList[(int)playerType];
        if (racerInfo == null)
        {
            return;
        }

        CarEngine engine = racerInfo._carEngine;
        if (engine != null)
        {
            engine.ToggleEngineOn(engineON);
            engine.ToggleSound(engineON);
            engine.CarVisuals.Active = engineON;

            if (_raceData != null &&
                _raceData.RaceCategory != RaceDB.RACE_CATEGORY.PVP &&
                _raceData.RaceCategory != RaceDB.RACE_CATEGORY.CREW_BATTLE &&
                racerInfo._aiDriver != null)
            {
                racerInfo._aiDriver.ToggleAiSensors(engineON);
            }
        }
    }

    /// <summary>
    /// Two slots indexed by PLAYER_TYPE; the elements are null until Start runs, and
    /// ResetReferences replaces the whole array.
    /// </summary>
    private RacerInfo[] _racerInfoList = new RacerInfo[2];

    /// <summary>
    /// These accessors index the array directly, so they return null before Start creates the
    /// slots.
    /// </summary>
    public RacerInfo OpponentRacerInfo { get{ return _racerInfoList[(int)PLAYER_TYPE.OPPONENT]; } }
    
    public RacerInfo PlayerRacerInfo { get{ return _racerInfoList[(int)PLAYER_TYPE.PLAYER];  } }

    public CarController OpponentCarController 
    { 
        get{ return OpponentRacerInfo._carController; }
    }

    public PlayerController OpponentPlayerController
    {
        get{return OpponentRacerInfo._playerController;}
    }

    public AiDriver OpponentAiDriver
    {
        get {return OpponentRacerInfo._aiDriver;}
    }

    public RankedRaceDriver OpponentRankedRaceDriver
    {
        get {return OpponentRacerInfo._rankedRaceDriver;}
    }

    public GameObject PlayerCarGameObject
    {
        get{ return PlayerRacerInfo._carGameObj; }
        set{ PlayerRacerInfo._carGameObj = value; }
    }

    public GameObject PlayerAnimNode
    {
        get{ return PlayerRacerInfo._animNodeObj; }
        set{ PlayerRacerInfo._animNodeObj = value;}
    }

    public CarEngine LocalPlayerCarEngine
    {
        get{return PlayerRacerInfo._carEngine;}
    }

    public CarEngine OpponentCarEngine
    {
        get{return OpponentRacerInfo._carEngine;}
    }

    public CarController LocalCarController
    {
        get{return PlayerRacerInfo._carController;}
    }

    public PlayerController LocalPlayerController
    {
        get{return PlayerRacerInfo._playerController;}
    }

    public AiDriver LocalAiDriver
    {
        get{return PlayerRacerInfo._aiDriver;}
    }

    public LaunchController LocalLaunchController
    {
        get{return PlayerRacerInfo._launchController;}
    }

    public LaunchController OpponentLaunchController
    {
        get{return OpponentRacerInfo._launchController;}
    }
    public RaceDB.RaceData RaceData
    {
        get{ return _raceData; }
    }

    /// <summary>
    /// Returns the distance from the start line of the race. This is not absolute,
    /// which is taken into account with different scripts on both player and opponent.
    /// </summary>
    public float PlayerSplineDistance
    {
        get{return PlayerRacerInfo._splineDistance;}
    }

    public float OpponentSplineDistance
    {
        get{ return OpponentRacerInfo._splineDistance; }
    }

    /// <summary>
    /// Toggle the player using a double NOS at the beginning of a race if he has it equipped.
    /// </summary>
    private SafeBool _enableDoubleNos = false;
    public bool EnableDoubleNOS
    {
        get { return _enableDoubleNos; }
        set { _enableDoubleNos = value; }
    }

    /// <summary>
    /// The opponent's double NOS flag; EndRace clears only the player's EnableDoubleNOS.
    /// </summary>
    private SafeBool _enableOpponentDoubleNos = false;
    public bool EnableOpponentDoubleNOS     
    { 
        get { return _enableOpponentDoubleNos; } 
        set { _enableOpponentDoubleNos = value; } 
    }

    /// <summary>
    /// Set to true if the player used their double nos at the beginning of the last race
    /// so we can disable their single NOS if they use double
    /// </summary>
    public bool UsedDoubleNOS   { get { return _usedDoubleNOS; } set { _usedDoubleNOS = value;} }

    public bool UsedSuperNOS { get { return _usedSuperNOS; } set { _usedSuperNOS = value;} }

    public List<Gate> GateList  
    { 
        get { return _gateList; } 
        set { _gateList = value; } 
    }

    /// <summary>
    /// Null until a ReportResults callback stores the server's rewards; InitializeRace,
    /// ReportResults and ResetReferences clear it.
    /// </summary>
    private RaceRewards _lastRaceRewards = null;

    public RaceRewards LastRaceRewards
    {
        get { return _lastRaceRewards; }
    }
    /// <summary>
    /// Positions the anim nodes had at the last LateUpdate in which they moved; LateUpdate measures
    /// each frame's travel against them.
    /// </summary>
    private Vector3 _playerLastPosition                             = Vector3.zero;
    private Vector3 _opponentLastPosition                           = Vector3.zero;
    public Vector3 PlayerLastPosition { get{ return _playerLastPosition; } }
    public Vector3 OpponentLastPosition { get { return _opponentLastPosition; } }

    /// <summary>
    /// In km/h, written by LateUpdate and also settable from outside through the properties below.
    /// </summary>
    private float _playerAnimNodeSpeedKMH                           = 0;
    private float _opponentAnimNodeSpeedKMH                         = 0;
    public float PlayerAnimNodeSpeedKMH
    {
        get{ return _playerAnimNodeSpeedKMH; }
        set{ _playerAnimNodeSpeedKMH = value; }
    }

    public float OpponentAnimNodeSpeedKMH
    {
        get{ return _opponentAnimNodeSpeedKMH; }
        set{ _opponentAnimNodeSpeedKMH = value; }
    }

    /// <summary>
    /// Read and written through ModeState; InitializeRace resets it directly for street-to-getaway
    /// races.
    /// </summary>
    private MODE_STATE _modeState = MODE_STATE.FIRST_MODE;

    /// <summary>
    /// Logs each ranked-race sample that has at least six fields: time, spline time, lane, NOS,
    /// crashes and jumps. Sample i is labelled i times 0.02, so sample 10 prints 0.2 and sample 50
    /// prints 1.0. Each line is logged on its own, then all of them together.
    /// </summary>
    private void PrintRankedRaceData()
    {
        string debugInfo = string.Empty;
        for (int i = 0; i < LocalPlayerController.RankedRaceData.Count; ++i)
        {
            if(LocalPlayerController.RankedRaceData[i] != null && LocalPlayerController.RankedRaceData[i].GetLength(0) >= 6)
            {
                float percentage = i * 0.02f;
                string debugString = "%: " + percentage + " --- Time: " + LocalPlayerController.RankedRaceData[i][0] + " --- Spline Time: " + LocalPlayerController.RankedRaceData[i][1] + " --- Lane: " + LocalPlayerController.RankedRaceData[i][2] + " --- NOS: " + LocalPlayerController.RankedRaceData[i][3] +
                    " --- CRASHES: " + LocalPlayerController.RankedRaceData[i][4] + " --- JUMPS: " + LocalPlayerController.RankedRaceData[i][5] + "\n";
                Debug.Log(debugString);
                debugInfo += debugString;
            }
        }

        Debug.Log("RANKED RACE DATA\n" + debugInfo);
    }
}
