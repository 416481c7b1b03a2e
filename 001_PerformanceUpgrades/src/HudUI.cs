/*
 * Runs the in-race heads-up display window. SetupWindow starts a coroutine that waits for the
 * Sparx hub to report Connected. It then runs Initialize, hides the visible components, marks the
 * HUD initialized, optionally starts the race at once, and only then lets the base window setup
 * continue. Initialize refuses to run without race data and the local player's engine, AI driver
 * and controller. When it does run, it gathers references, builds the panel managers, applies
 * race-type specific setup and starts the animate-in coroutine for that race type. The panel
 * managers keep one flag per kind of panel content and use SetPanelUpdating and
 * UpdatePanelStaticFlags to switch each UIPanel's widgetsAreStatic on and off. Those static-flag
 * updates are held back until _raceStarted is true and _raceEnded is false.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using EB;
using EB.Sparx;
using UnityEngine;

public partial class HudUI : Window {

    /// <summary>
    /// Public so the drift drift-motion values can be tuned per instance on the component in the
    /// Unity inspector; the X and Y axes each have their own frequency and amplitude.
    /// </summary>
    public float _driftXFrequency = 6.0f;
    public float _driftXAmplitude = 5.0f;
    public float _driftYFrequency = 8.0f;
    public float _driftYAmplitude = 5.0f;
    /// <summary>
    /// Default of 1.0 holds unless Initialize sets up a drift race with a positive finish spline
    /// time and an existing spline. It then becomes FinishSplineTime + 2 / SplineLength. For
    /// example, with a finish at 0.95 on a 1000-length spline it becomes 0.952.
    /// </summary>
    private float _driftHideOpponentLineTime = 1.0f;
    private DRIFT_STATE _currentDriftStateHUD = DRIFT_STATE.NONE;
    private DRIFT_ARROW_STATE _currentArrowState = DRIFT_ARROW_STATE.NONE;

	/// <summary>
	/// Gear count cap; _shiftChecks below is also sized 10, but with its own literal rather than
	/// this constant.
	/// </summary>
	private const int MAX_NUMBER_OF_GEARS = 10;
	/// <summary>
	/// Built from 0-255 channel values divided by 255, because Unity's Color takes components in
	/// the 0 to 1 range.
	/// </summary>
	private Color _blue = new Color(198f/255f, 183f/255f, 190f/255f, 1f);  // C6B7BE
	public Color _offColor;
	public Color _fullWhite;
	public Color _early;
	public Color _good;
	public Color _great;
	public Color _perfect;
	public Color _miss;
	public Color _getReady;
	public Color _earlyHighlight;
	public Color _goodHighlight;
	public Color _greatHighlight;
	public Color _perfectHighlight;
	public Color _missHighlight;
    public Color _healthBarGreen;
    public Color _healthBarYellow;
    public Color _healthBarRed;
    public Color _nosBarColor;
    public Color _nosBarColorFull;
    /// <summary>
    /// White at quarter alpha, so anything tinted with it keeps its own color but shows at 25%
    /// opacity.
    /// </summary>
    private Color _dimmed = new Color(1f, 1f, 1f, 0.25f);

    public Color _driftNoneState;
    public Color _driftGoodState;
    public Color _driftGreatState;
    public Color _driftPerfectState;

    public Color _driftYellowMain;
    public Color _driftYellowGlow;
    public Color _driftRedMain;
    public Color _driftRedGlow;

    private Vector3 _feedbackTextOrigPos = Vector3.zero;
    private Vector3 _feedbackGreyOrigPos = Vector3.zero;
    private Vector3 _bonusTextOrigPos = Vector3.zero;

	private UIAudioBank _audioBank = null;

    private AudioEmitter _circularFeedbackEmitter = null;
    private AudioEvent _circularFeedbackEvent = null;

	/// <summary>
	/// Created with the HUD instead of lazily, so it is never null when read.
	/// </summary>
	private HudMessage _hudMessage = new HudMessage();
	private float _screenWidth = 0.0f;
	private float _screenHeight = 0.0f;
    private bool _canDisplayNewMessage = true;

	private float _lastFrameTime = 0.0f;
    /// <summary>
    /// Set true by WaitForConnectionToSetupWindow after Initialize and HideVisibleComponents have
    /// run.
    /// </summary>
    private bool _initialized = false;
    /// <summary>
    /// While false, SetPanelUpdating records state changes but does not touch the panel's static
    /// flag.
    /// </summary>
    private bool _raceStarted = false;
    /// <summary>
    /// Once true, SetPanelUpdating again records state changes without updating the panel's static
    /// flag.
    /// </summary>
    private bool _raceEnded = false;
    /// <summary>
    /// Read from the window's init data in Initialize; when true the setup coroutine calls
    /// StartRace right after initialization.
    /// </summary>
    private bool _skipIntro = false;
    private UIPanel _bottomLeftPanel = null;
    private UIPanel _bottomCenterPanel;
    private UIPanel _bottomRightPanel;
    private UIPanel _centerPanel;
    private UIPanel _cachedLabelsPanel;
    private UIPanel _topLeftPanel = null;
    private UIPanel _topLeftStaticPanel = null;
    private HudObject _topLeftStaticPanelHudObject;
    private UIPanel _topCenterPanel;
    private UIPanel _topRightPanel = null;
    private UIPanel _speedPanel;
    private UIPanel _rightPanel = null;
    private string _introUserSoundID = string.Empty;
    private string _introOpponentSoundID = string.Empty;
    private float _playerAutoLaunchTimer = 0.0f;
    private float _chaseCarIconTimer = 0.0f;
    private bool _animatingIn = true;
    private bool _animatingFeedback = false;

    /// <summary>
    /// Built by SetupPanelManagers with 5, 11, 3 and 4 state slots respectively; the type index
    /// passed to SetPanelUpdating must be below the manager's slot count.
    /// </summary>
    public PanelManager _topCenterPanelManager;
    public PanelManager _centerPanelManager;
    public PanelManager _bottomLeftPanelManager;
    public PanelManager _bottomRightPanelManager;

    // Profile and Car Cards
    private GameObject _userProfileCard   = null;
    private GameObject _userCarCard       = null;
    private GameObject _opponentProfileCard = null;
    private GameObject _opponentCarCard = null;

	private HudObject _shifter;
	private HudObject _gasPedal;
    private UISprite _gasPedalPressed;
    private List<HudObject> _nitrous;
    private UISprite _nitrous_fillSprite;
    private UISprite _overcharge_fillSprite;
    //Top nitrous icon
    private UISprite _nitrous_Top_Icon;
    private NITROUS_STATE _nitrous_Top_State;
    private UISprite _nitrousIconLeft;
    private UISprite _nitrousIconRight;

	private int _minNosFillWidth = 16;
	private int _maxNosFillWidth = 317;
    private float _nosFillUpSpeed = 500.0f;
    private int _minOverchargeFillWidth = 20;
    private int _maxOverchargeFillWidth = 105;

    private HudObject _launchButton;
    private HudObject _pauseButton;
    private PauseButton _pauseButtonScript;

    private Tachometer _tachometer = null;
    private HudObject _tachometerHudObject;
    private HudObject _tachSmall;

    private HudObject _position;
    private UILabel _positionNumberLabel;
    private UILabel _positionSuffixLabel;

    private UIBlink _startButton_LabelBlink;

	private UILabel _currentSpeedLabel;
    private UILabel _speedUnitsLabel;
	private UILabel _gearLabel;

    private UILabel _countdownNumber;
    private UILabel _countdownNumberFaded;
    private float _countdownRemainingTime = 3.2f;
    private int _countdownLastIndex = 2;
    private COUNTDOWN_STATE _countdownState = COUNTDOWN_STATE.NOT_STARTED;
    private UILabel _tapToStartLabel;

    private UILabel _locationLabel;
    private UILabel _racetypeLabel;

    private int _lastPosition = 1;

    private HudObject _progression;
    private UILabel _progressLabel;
    private UILabel _progressPercentage;
    private int _lastProgress;

	private HudObject _timer;
    private UILabel _timeLabel;
    private UILabel _targetTimeLabel;

    private UILabel _prompt_Label;
    private TweenAlpha _promptTweenAlpha;
    private bool _takedown_distance_prompt = false;
    private float _collisionTimer = 0.0f;
    public float _policePulseSpeed = 2.0f;

    private PROMPT_MESSAGE _promptMessage = PROMPT_MESSAGE.NONE; 

    private HudObject _feedback = null;
    private UILabel _feedbackText;
    private UILabel _bonusText;
    private List<Feedback> _feedbackList = new List<Feedback>();

    private GameObject _preResults = null;
    private UILabel _preResultsWinLabel;
    private UILabel _preResultsLoseLabel;

    private HudObject _circularFeedback;
    private UISprite _circularFeedbackFill;
    private UISprite _circularFeedbackFillGlow;
    private UISprite _circularFeedbackGlow;
    private UILabel _circularFeedbackLabel;
    private UITextureRef _circularFeedbackIcon;

    private Vector3 _circularFeedbackOriginalPosition;
    private float _circularFillAmount = 0.0f;
    private float _circularFillAtStart = 0.0f;
    private float _circularNoRewardTimer = 0.0f;
    private float _circulatNoRewardMsgTime = 1.0f;

    private FEEDBACK_STATE _feedbackState = FEEDBACK_STATE.OUT;
    private FEEDBACK_TYPE _feedbackType = FEEDBACK_TYPE.DISCRETE;
    private FEEDBACK_CONTEXT _feedbackContext = FEEDBACK_CONTEXT.COUNT;

    private float _animateOutDelayTimer = 0.0f;
    private float _delayBeforeAnimateOut = 0.8f;

    private Texture[] _feedbackContextIcons;

    private GameObject _driftLeft;
    private UISprite _driftArrowLeft;
    private UISprite _driftArrowLeftGlow;
    private GameObject _driftRight;
    private UISprite _driftArrowRight;
    private UISprite _driftArrowRightGlow;
    private UISprite _driftSteeringWheelNew;
    private List<Renderer> _driftArrowRenderers = new List<Renderer>();

    private HudObject _driftSteeringWheel;
    private GameObject _driftSteeringWheelPointer;
    private UISprite _driftSteeringWheelFill;
    /// <summary>
    /// Starts at 0, so the wheel begins empty.
    /// </summary>
    private float _driftFeedbackFillAmount = 0.0f;                      // This value should be a clamped (0.0f - 1.0f) value that represents the percentage the steering wheel should be filled
    private float _driftFeedbackFillTotal;                              // Represents the max percenatage of rotation of the fill sprite steering wheel (0.0f - 1.0f)

    private HudObject _driftBalanceMeter;
    private GameObject _driftBalanceMeterPointer;
    private UISprite _driftBalanceMeterFill;

    private UISprite[] _driftCornerDirectionArrows;                     // 2 sprites, 0 = left and 1 = right

    private float _startDriftWarningProgress = 0.0f;                    // Stores the percentage of where the car is in the corner when the drift hint appears/plays
    private float _lastCornerProgress = 0.0f;
    private bool _inCorner = false;

    private DRIFT_HINT_STATE _currentDriftHintState;

    private DRIFT_QUALITY _driftQuality;
    private DRIFT_WARNING_LEVEL _driftWarningLevel;

    private DRIFT_OPPONENT_STATUS _driftOpponentStatus = DRIFT_OPPONENT_STATUS.BEHIND;
    public Vector3 _inWorldDriftOpponentScale = Vector3.one;

    ////////////////////////////////////
    //         HEALTH BAR             //
    ////////////////////////////////////
    private UISprite _healthBarFill;

    ////////////////////////////////////
    //   EMP FILL FOR POLICE CHASE    //
    ////////////////////////////////////
    private HudObject _beChasedEMP;
    private UISprite _beChasedEMPFill;
    private UILabel _beChasedEMPLabel;

    private HudObject _opponentCarIcon;

    private UISprite _opponentCarIconDriftLine;
    private UISprite _opponentCarCircle;
    private UISprite _opponentCarTriangle;
    private UITextureRef _opponentPicture;
    private UILabel _opponentCarNameLabel;
    private UILabel _opponentCarDistanceLabel;

    private GameObject _lollipop;

    private Vector3 _opponentCarIconOrigPos;

    private GameObject _stathamTarget;

    private GameObject _nosFillParticlesParent;
    private List<ParticleSystem> _nosFillParticles;
    private List<float> _nosFillParticlesOriginalSizes;

    private GameObject _overchargeFillParticlesParent;
    private List<ParticleSystem> _overchargeFillParticles;
    private List<float> _overchargeFillParticlesOriginalSizes;

    /// <summary>
    /// Starting values for the last recorded fill state; 446 and 14 are the initial last widths for
    /// the nitrous and overcharge fills.
    /// </summary>
    private bool _nosFillParticlesEmitting = false;
    private float _lastNOSFillParticleSize = 0.0f;
    private float _nosLastWidth = 446;

    private bool _overchargeFillParticlesEmitting = false;
    private float _lastOverchargeFillParticleSize = 0.0f;
    private float _overChargeLastWidth = 14;

    private float _nosFillTargetAmount = 1.0f;  // amount to fill a target sprite. the target sprite has an inner sprite we will scale this value to
    private float _lastBaseNOSFill = 1.0f;
    private float _lastOverchargeNOSFill = 1.0f;

    /// <summary>
    /// Stays null until something assigns it, so readers must handle the null case.
    /// </summary>
    private Dictionary<UIWidget, bool> _videoCaptureDictionary = null;

    private HudObject _resetCarButton;
	private HudObject _startButton;


	private UITransition _uiTransition;
    private UITransition _vsGroupUITransition;

    // Routine Transitions
    private UITransition.Transition _countdown321;                  // fires on race start
    private UITransition.Transition _countdownGO;                   // fires on race start

    // UITransition Transitions
    private UITransition.Transition _win_IN;                        // fires on animate in
    private UITransition.Transition _win_OUT;                       // fires on animate out 
    private UITransition.Transition _lose_IN;                       // fires on animate in
    private UITransition.Transition _lose_OUT;                      // fires on animate out 

    private UITransition.Transition _circularFeedback_IN;           // on showing drift feedback (mostly to show if the user is drifting correctly)
    private UITransition.Transition _circularFeedback_OUT;          // fires when the circular feedback needs to disappear (this one animates/fill the fill sprite and then hides brings every thing back to default settings and waits for next command)
    private UITransition.Transition _circularFeedbackLabel_IN;
    private UITransition.Transition _circularFeedbackLabel_OUT;
    private UITransition.Transition _circularFeedbackLabel_OUT_TO_NOS;
    private UITransition.Transition _circularFeedbackFillTransition_IN;
    private UITransition.Transition _circularFeedbackFillTransition_OUT;

    private UITransition.Transition _driftFlame_IN;
    private UITransition.Transition _driftFlame_OUT;

    private UITransition.Transition _driftArrowLeft_IN;
    private UITransition.Transition _driftArrowLeft_OUT;
    private UITransition.Transition _driftArrowRight_IN;
    private UITransition.Transition _driftArrowRight_OUT;

    private UITransition.Transition _lollipop_IN;
    private UITransition.Transition _lollipop_OUT;
    private UITransition.Transition _driftBalanceMeter_IN;
    private UITransition.Transition _driftBalanceMeter_OUT;
    private UITransition.Transition _newSteeringWheel_IN;
    private UITransition.Transition _newSteeringWheel_OUT;

    private UITransition.Transition _steeringWheel_IN;
    private UITransition.Transition _steeringWheel_OUT;
    private UITransition.Transition _driftSign_IN;
    private UITransition.Transition _driftSign_OUT;
    private UITransition.Transition _driftWarning_Zero_IN;
    private UITransition.Transition _driftWarning_One_IN;
    private UITransition.Transition _driftWarning_Two_IN;
    private UITransition.Transition _driftWarning_Three_IN;
    private UITransition.Transition _driftFeedbackIcon_OUT;


    private UITransition.Transition _prompt_IN;
    private UITransition.Transition _prompt_OUT;

    private UITransition.Transition _nitrousLeft_To_FULL;
    private UITransition.Transition _nitrousLeft_To_FADE;
    private UITransition.Transition _launch_IN;
    private UITransition.Transition _launch_PRESSED;
    private UITransition.Transition _nitrousRight_IN;
    private UITransition.Transition _nitrousRight_OUT;
    private UITransition.Transition _nitrousBar_IN;
    private UITransition.Transition _shifter_IN_TO_FADE;
    private UITransition.Transition _ghostNeedle_IN;
    private UITransition.Transition _gasPedal_IN;
    private UITransition.Transition _gasPedal_OUT;
    private UITransition.Transition _tachometer_IN;
    private UITransition.Transition _tachometer_OUT;
    private UITransition.Transition _launchZone_IN;
    private UITransition.Transition _launchZone_OUT;

    private UITransition.Transition _top_Info_IN;

    private UITransition.Transition _shifter_IN;
    private UITransition.Transition _shifter_FADE_TO_FULL;
    private UITransition.Transition _shifter_PRESSED;

    private UITransition.Transition _opponentIcon_Collapse;
    private UITransition.Transition _opponentIcon_Uncollapse;
    private UITransition.Transition _opponentIcon_Collapse_Takedown;
    private UITransition.Transition _opponentIcon_Uncollapse_Takedown;


    private UITransition.Transition _vsGroup_User_IN;
    private UITransition.Transition _vsGroup_User_OUT;
    private UITransition.Transition _vsGroup_Opponent_IN;
    private UITransition.Transition _vsGroup_Opponent_OUT;
    private UITransition.Transition _vsGroup_VS_IN;
    private UITransition.Transition _vsGroup_VS_OUT;

    private UITransition.Transition _vsGroup_Toggle_Profile;
    private UITransition.Transition _vsGroup_Toggle_Car;
    private UITransition.Transition _vsGroup_User_CurrentTran;
    private UITransition.Transition _vsGroup_Opponent_Toggle_Player;
    private UITransition.Transition _vsGroup_Opponent_Toggle_Car;

    private UITransition.Transition _driftHintLeft;
    private UITransition.Transition _driftHintRight;

    private UITransition.Transition _nitrousFlash;
    private UITransition.Transition _overchargeFlash;

    private GameObject _playerCar;
    private GameObject _opponentCar;

    private CarEngine _playerCarEngine;
    private CarEngine _opponentCarEngine;
	private PlayerController _playerController;
    private LaunchController _playerLaunchController;
    private LaunchController _opponentLaunchController;
    private AiDriver _playerAiDriver;
	private DriftAiDriver _playerDriftAiDriver;

    private int _framecount = 0;

	private int _lastSpeed = 0;
    private float _lastTime = 0.0f;
    private float _lastTargetTime = 0.0f;
    private bool _actionsInitialized = false;
    private bool _perfectLaunchTimeFired = false;

    private bool _gasPressed;
    private string _speedUnits;
    private bool _firstGasPedalPress;
    private bool _gasPedalEnabled;
    private bool _tachometerHidden;
    private bool _countdown;
    private bool _inDriftPerfect;
    private bool _steeringWheelVisible;
    private float _playerLastSplineTime;
    private TURNING _turning;

    private bool _startAnimatingIn;
    private bool _disabled;
    private bool _destroyingUnusedObjectsAsync;
    private bool _waitToShowGetawayHUD;
    private bool _waitToShowShifter;
    private bool _waitToShowNitrous;
    private bool _nitrousDisabled;
    private bool _waitForGripToHideTachometer;
    private bool _updateHealthBarFillSmooth;
    private Color _updateHealthBarTargetColor;
    private float _updateHealthBarTargetFill;
    private bool _animateInCoroutineStarted;

    private float _steeringWheelStartXPosition;
    private bool _steering;
    private bool _hudIsHidden;
    private bool _opponentIconIsCollapsed;
    private bool _opponentIconIsTransitioning;
    private Vector3 _originalOpponentIconScale;

    private float _screenSizeTouchSensitivity = 1.0f;
    private Vector3 _lastTouchPosition = Vector3.zero;

    /// <summary>
    /// One entry per gear, sized to match MAX_NUMBER_OF_GEARS by value only.
    /// </summary>
    private int[] _shiftChecks = new int[10];

    /// <summary>
    /// -1 until a lane is stored through LaneBeforeChange.
    /// </summary>
    private int _playerLaneBeforeLaneChange = -1;

    public override bool CanGoBack()
    {
        // Going back is only allowed once the window has reached the Ready state, not while it is
        // still setting up or transitioning.
        return state == Window.State.Ready;
    }

    public Tachometer Tachometer
    {
        get { return _tachometer; }
    }

    public int LaneBeforeChange
    {
        // Plain pass-through to _playerLaneBeforeLaneChange with no validation, so any int
        // including -1 can be stored.
        get { return _playerLaneBeforeLaneChange; }
        set { _playerLaneBeforeLaneChange = value; }
    }

    private void SetupPanelManagers()
    {
        // Each manager copies the current panel reference, so this must run after SetupUIPanels
        // has filled the panel fields. Initialize keeps that order. If a panel were still null
        // here, UpdatePanelStaticFlags would later log an error and do nothing for that manager.
        _topCenterPanelManager = new PanelManager();
        _topCenterPanelManager._panel = _topCenterPanel;
        _topCenterPanelManager._panelUpdateStates = new int[5]; // number of panel states

        // reset the panel manager states
        for (int i = 0; i < _topCenterPanelManager._panelUpdateStates.Length; i++)
        {
            _topCenterPanelManager._panelUpdateStates[i] = 0;
        }

        //setup center Panel manager
        _centerPanelManager = new PanelManager();
        _centerPanelManager._panel = _centerPanel;
        // Eleven slots are needed because WindowReEntry flags type 10 on this manager; with fewer
        // slots SetPanelUpdating would reject that call.
        _centerPanelManager._panelUpdateStates = new int[11]; // number of panel states

        // reset the panel manager states
        for (int i = 0; i < _centerPanelManager._panelUpdateStates.Length; i++)
        {
            _centerPanelManager._panelUpdateStates[i] = 0;
        }

        //setup bottom left Panel manager
        _bottomLeftPanelManager = new PanelManager();
        _bottomLeftPanelManager._panel = _bottomLeftPanel;
        _bottomLeftPanelManager._panelUpdateStates = new int[3]; // number of panel states

        // reset the panel manager states
        for (int i = 0; i < _bottomLeftPanelManager._panelUpdateStates.Length; i++)
        {
            _bottomLeftPanelManager._panelUpdateStates[i] = 0;
        }

        _bottomRightPanelManager = new PanelManager();
        _bottomRightPanelManager._panel = _bottomRightPanel;
        _bottomRightPanelManager._panelUpdateStates = new int[4]; // number of panel states

        // reset the panel manager states
        for (int i = 0; i < _bottomRightPanelManager._panelUpdateStates.Length; i++)
        {
            _bottomRightPanelManager._panelUpdateStates[i] = 0;
        }
    }

    // call this on entering a state to force the panel to be static
    public void ForcePanelStatic(ref PanelManager panelManager)
    {
        // A null manager is ignored silently here, whereas SetPanelUpdating logs an error for the
        // same case.
        if(panelManager == null)
        {
            return;
        }

        // reset the panel manager states
        for (int i = 0; i < panelManager._panelUpdateStates.Length; i++)
        {
            // Clears every content type at once so the scan in UpdatePanelStaticFlags sees no
            // updating type. Unlike SetPanelUpdating, this path is not gated on the race having
            // started.
            panelManager._panelUpdateStates[i] = 0;
        }

        // The panel only becomes static if _panelIsUpdating is still set. A manager that never had
        // a type flagged as updating is left unchanged.
        UpdatePanelStaticFlags(panelManager);
    }

    // Sets whether or not a particular panel type is currently updating and sets the static flags if necessary
    public void SetPanelUpdating(ref PanelManager panelManager, int type, bool isUpdating)
    {
        // Out-of-range types are rejected with a logged error before the array is indexed.
        if(panelManager == null || type >= panelManager._panelUpdateStates.Length)
        {
            EB.Debug.LogError("Cannot set the panel state - either PanelManager is null or type passed to it does not exist");
            return;
        }

        // Stored as 1 or 0 so UpdatePanelStaticFlags can find any updating type by looking for a
        // 1.
        int status = (isUpdating == true ? 1 : 0);
        // Repeated calls with the same value change nothing and skip the flag recalculation.
        if (panelManager._panelUpdateStates[type] != status)
        {
            panelManager._panelUpdateStates[type] = status;
                       
            if(isUpdating == true)
            { 
                // Only a transition to updating raises _panelIsUpdating; clearing a type leaves it
                // as is, so UpdatePanelStaticFlags can still run its check and restore the static
                // state.
                panelManager._panelIsUpdating = true;
            }

            // Before the race starts or after it ends, only the recorded state changes. The
            // panel's widgetsAreStatic is left untouched until a later call inside the race
            // recalculates it.
            if(_raceStarted == false || _raceEnded == true)
            {
                return;
            }

            // For example, on the center manager, setting type 10 to true during a race stores 1
            // and marks the manager updating. This call then sees the 1 and sets widgetsAreStatic
            // to false.
            UpdatePanelStaticFlags(panelManager);
        }
    }

    private void UpdatePanelStaticFlags(PanelManager panelManager)
    {
        if(panelManager == null || panelManager._panel == null)
        {
            EB.Debug.LogError("panelManager is null or panel inside PanelManager is null.. cannot updatePanelStaticFlags");
            return;
        }

        // Skips the scan entirely when no type has been flagged updating since the panel last went
        // static.
        if (panelManager._panelIsUpdating == true)
        {
            bool allTypesAreStatic = true;
            for (int i = 0; i < panelManager._panelUpdateStates.Length; i++)
            {
                // if any of the update states is 1, then a panel type is not static right now
                if (panelManager._panelUpdateStates[i] == 1)
                {
                    allTypesAreStatic = false;
                    break;
                }
            }

	        // If every slot is 0, the panel goes back to static and the manager stops counting as
	        // updating. For example, states [0,0,0] make the panel static, while [0,1,0] make it
	        // non-static.
	        if (allTypesAreStatic == true && panelManager._panel.widgetsAreStatic == false)
	        {
	            panelManager._panel.widgetsAreStatic = true;
		        panelManager._panelIsUpdating = false;
	        }
	        else if ((allTypesAreStatic == false) && (panelManager._panel.widgetsAreStatic == true))
	        {
	            panelManager._panel.widgetsAreStatic = false;
	        }
        }
    }

    /// <summary>
    /// Auto-property with no backing logic here; its value is only whatever callers assign.
    /// </summary>
    public bool PauseCountdown
    {
        get;
        set;
    }

    protected override void SetupWindow() {
		// Started by string name, which in Unity also allows stopping it by that name. The base
		// SetupWindow is deferred until the coroutine finishes.
		StartCoroutine("WaitForConnectionToSetupWindow");
	}

    IEnumerator WaitForConnectionToSetupWindow()
    {
        EB.Debug.Log("HudUI - Waiting until SparxHub.Instance.State is Connected...");

        // Polls once per frame with no timeout, so the HUD stays uninitialized for as long as the
        // hub is not Connected.
        while (EB.Sparx.Hub.Instance.State != EB.Sparx.HubState.Connected)
        {
            yield return null;
        }

        EB.Debug.Log("HudUI - Sparxhub.Instance.State is connected!  Initializing HudUI");

        // Initialize may return early when race data or the local player objects are missing. The
        // steps below still run in that case.
        Initialize();

        HideVisibleComponents();

        // Set before StartRace so anything StartRace reaches already sees the HUD as initialized.
        _initialized = true;

        if (_skipIntro == true)
        {
            StartRace();
        }

        // Called last so the base window only proceeds once the HUD has been set up.
        base.SetupWindow();
    }

    protected override void WindowReady()
    {
        // Every UIAnchor under this window, at any depth, is switched on just before the base
        // class marks the window ready.
        UIAnchor[] allAnchors = EB.Util.FindAllComponents<UIAnchor>(gameObject);

        foreach (UIAnchor anchor in allAnchors)
        {
            anchor.enabled = true;
        }

        base.WindowReady();
    }

    protected override void OnIntroTransitionComplete() {
        // The HUD is shown before the base class handles intro completion, and hidden before it
        // handles outro completion.
        ShowHUD(true);

        base.OnIntroTransitionComplete();
    }

    protected override void OnOutroTransitionComplete() 
    {
        ShowHUD(false);

        base.OnOutroTransitionComplete();
    }

    public override void WindowReEntry() {
        // Marks center-panel type 10 as updating on re-entry, so during a race the center panel
        // stops being static until that type is cleared.
        SetPanelUpdating(ref _centerPanelManager, 10, true);

        base.WindowReEntry();
    }

    private void Initialize() {
        // All four RaceManager values must exist. If any is null, none of the setup below runs,
        // and the fields it would fill keep their defaults.
        if( RaceManager.Instance.RaceData == null 
            || RaceManager.Instance.LocalPlayerCarEngine == null 
            || RaceManager.Instance.LocalAiDriver == null 
            || RaceManager.Instance.LocalPlayerController == null )
        {
            return;
        }

        _uiTransition = gameObject.GetComponent<UITransition>();

        // The VS group has its own UITransition on the child named VSGroup, separate from the
        // window's own transition component.
        _vsGroupUITransition = EB.Util.FindComponent<UITransition>(gameObject, "VSGroup");

        SetupAudioBank();
        SetupTransitions();

        // Registers this window with RaceManager so other race code can reach the HUD.
        RaceManager.Instance.HudUI = this;
		// The init data is only used when it is a WindowManager.WindowInitInfo; any other type, or
		// a missing windowInfo, leaves initInfo null.
		WindowManager.WindowInitInfo initInfo = windowInfo == null ? null : windowInfo.initData as WindowManager.WindowInitInfo;
        
		if(initInfo != null)
        {
            // data must hold a boxed bool; any other value makes this cast throw
            // InvalidCastException.
            _skipIntro = (bool)initInfo.data;
        }

        // SetupUIPanels must come before SetupPanelManagers, which copies the panel references it
        // finds.
        SetupUIPanels();
        SetupPanelManagers();
		SetupScreenDimensions();
        SetupButtons();
        SetupNitrous();
		SetupTachometer();
        SetupPosition();
        SetupFeedback();
        // Runs as a coroutine, so any part of icon loading past its first yield finishes on later
        // frames, after Initialize has returned.
        StartCoroutine(LoadFeedbackIcons());
        SetupDebugButtons();
        SetupStartRaceButton();
        SetupLabels();
        SetupOpponentIcon();
        SetupEMPBar();
        SetupDriftUI();
        SetupPreResults();
        InitializePreRaceData();

        // Only drag, drift, street and street-to-getaway races build the VS group; getaway,
        // Statham and takedown races skip it.
        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.DRAG:
            case RaceDB.RACE_TYPE.DRIFT:
            case RaceDB.RACE_TYPE.STREET:
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                InitializeVSGroup();
                break;  
        }
        // These child lookups use exact object names under the opponent icon container, so
        // _opponentCarIcon must already be set up by this point and the names must match the
        // prefab.
        _opponentCarCircle = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_opponentCarIcon.container, "HighlightCircle"));
        _opponentCarTriangle = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_opponentCarIcon.container, "Tail"));
        _opponentPicture = EB.Util.FindComponent<UITextureRef>(EB.Util.GetObjectExactMatch(_opponentCarIcon.container, "ProfilePicTexture"));
        _opponentCarNameLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_opponentCarIcon.container, "Player_Label"));
        // Only the name label is null-checked here; the race-type switch below writes to it again
        // for getaway and Statham races.
        if(_opponentCarNameLabel != null)
        {
            _opponentCarNameLabel.text = RaceManager.Instance.OpponentName;
        }
        _lollipop = EB.Util.GetObjectExactMatch(_opponentCarIcon.container, "Lollipop");
        // Starts with the "default" texture path from OpponentTexture.
        _opponentPicture.baseTexturePath = OpponentTexture("default");

        _opponentCarDistanceLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_opponentCarIcon.container, "Distance_Label"));

        // World-space position of the icon container as it stands once setup is complete, kept for
        // later comparison or restoring.
        _opponentCarIconOrigPos = _opponentCarIcon.container.transform.position;

        // References are gathered before the shift, touch, nitrous, bonus and pause actions are
        // initialized.
        SetupReferences();
        InitializeShiftActions();
        InitializeTouch ();
        InitializeNosActions ();
        InitializeBonusActions ();
        InitializePauseActions();

        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.GETAWAY:
                {
                    SetupEMPFill();
                    // Getaway races replace the opponent name with the string ID ID_UI_HUD_POLICE.
                    _opponentCarNameLabel.text = "ID_UI_HUD_POLICE";

                    break;
                }
            case RaceDB.RACE_TYPE.DRIFT:
                {
                    SetupLaunchButton();
                    InitializeDriftActions();
                    SetInputSensitivity();
                    // Only drift races turn on rendering of the opponent drift line on the icon.
                    _opponentCarIconDriftLine.isRendering = true;

                    // Both guards must hold; otherwise _driftHideOpponentLineTime keeps its 1.0
                    // default. The added 2 / SplineLength turns a distance of 2 along the spline
                    // into a normalized spline fraction.
                    if (RaceManager.Instance.FinishSplineTime > 0f && TrackGenerator.Instance.Spline != null)
                    {
                        _driftHideOpponentLineTime = RaceManager.Instance.FinishSplineTime + (2.0f / TrackGenerator.Instance.Spline.SplineLength);
                    }

                    // Fix for Bug 148 [MOB-22345] Using Microscope, opponent drift line visible when the regular drift icon disappears
                    GetDriftArrowRenderers();
                    break;
                }
            case RaceDB.RACE_TYPE.DRAG:
                SetupLaunchButton();
                SetupShifter();
                break;
            case RaceDB.RACE_TYPE.STREET:
                SetupLaunchButton();
                break;
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                SetupLaunchButton();
                SetupEMPFill();
                break;
            case RaceDB.RACE_TYPE.STATHAM:
                // Statham races show the string ID ID_UI_HUD_SHAW instead of the opponent's name.
                _opponentCarNameLabel.text = "ID_UI_HUD_SHAW";
                break;
            case RaceDB.RACE_TYPE.TAKEDOWN:
                { 
                    if (_prompt_Label != null)
                    {
                        // The tween is added at runtime and plays ping-pong over 0.25 seconds.
                        // With from and to both 0, it holds the label's alpha at 0 until its
                        // endpoints are changed.
                        _promptTweenAlpha = _prompt_Label.gameObject.AddComponent<TweenAlpha>();
                        _promptTweenAlpha.from = 0.0f;
                        _promptTweenAlpha.to = 0.0f;
                        _promptTweenAlpha.duration = 0.25f;
                        _promptTweenAlpha.style = UITweener.Style.PingPong;
                        _promptTweenAlpha.Play();
                    }

                    // Moves the prompt label to a local y of 100, keeping its x and z.
                    _prompt_Label.transform.localPosition = new Vector3(_prompt_Label.transform.localPosition.x, 100.0f, _prompt_Label.transform.localPosition.z);

                    break;
                }
            
            default:
                break;
        }

        // Resets the top info transition to its first frame before the HUD visibility pass below.
        _top_Info_IN.JumpToStart();
        
        // sets visibility on all hud objects, heavy behavior
        ToggleHud((bool)DebugSettings.DisableHud == false);

        InitializeParticles();

        // Runs after SetupReferences and InitializeParticles, and binds the tachometer to the
        // player engine field.
        _tachometer.SetUpTachometer(_playerCarEngine);

        _countdown = false;
        // Set once all action setup above has completed.
        _actionsInitialized = true;

        // Each race type starts its own animate-in coroutine. Getaway, Statham and takedown share
        // the rolling-start controls, the two street types share the street controls, and any
        // other race type starts none.
        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.GETAWAY:
            case RaceDB.RACE_TYPE.STATHAM:
            {
                StartCoroutine(AnimateInRollingStartControls());
                break;
            }
            case RaceDB.RACE_TYPE.TAKEDOWN:
            {
                StartCoroutine(AnimateInRollingStartControls());
                break;
            }
            case RaceDB.RACE_TYPE.STREET:
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
            {
                StartCoroutine(AnimateInStreetRaceControls());
                break;
            }
            case RaceDB.RACE_TYPE.DRIFT:
            {
                StartCoroutine(AnimateInDriftControls());
                break;
            }
            case RaceDB.RACE_TYPE.DRAG:
            {
                StartCoroutine(AnimateInDragControls());
                break;
            }
        }

        // Multitouch is enabled only after all controls have been set up.
        EnableMultitouch(true);
    }

    private void SetupAudioBank()
    {
        // Loaded from the resource path and cast to UIAudioBank.
        _audioBank = (UIAudioBank)UIAudioManager.Instance.LoadBank("UI/Audio/UIAudioBank_HUD");
        // If the bank fails to load, the emitter and the loop event stay null, so code using them
        // must handle null.
        if (_audioBank != null)
        {
           // Adds a new AudioEmitter component to this object on every call.
           _circularFeedbackEmitter = gameObject.AddComponent<AudioEmitter>();
           // Looked up by event name in the loaded bank.
           _circularFeedbackEvent = _audioBank.GetAudioEvent("ff7_ui_nitrous_sine_loop");
        }
    }
}
