/*
 * Drives the race camera each LateUpdate in one of three modes picked from the race type: drag,
 * street-style chase, or drift. SetTarget is called directly or through OnReturnControl. It caches
 * the followed transform, the race participants and the drag locators, subscribes to engine,
 * nitrous and landing events, and chooses the starting FOV and mode. LateUpdate then runs the
 * mode's updater, blends a pending smooth return from another camera, and applies shake last.
 * While a director holds control, or the camera is paused, inactive or has no target, only
 * director look-at and shake run. Shift-up and nitrous events feed per-frame FOV and distance
 * effects through _pushingFOV and _nitrousBlend. ResetAllCameraParameters undoes the subscriptions
 * and restores defaults between races.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Expects a Camera on the same GameObject, since nearly every method goes through
/// GetComponent&lt;Camera&gt;().
/// </summary>
public class GameplayCameraManager : MonoBehaviour
{
    /// <summary>
    /// Selected in SetTarget from the race type. NONE is the value before the first SetTarget and
    /// after ResetAllCameraParameters, and LateUpdate only logs a warning for it.
    /// </summary>
    public enum CameraMode
    {
        DRAG,
        DRIFT,
        STREET_RACE,
        NONE
    }

    /// <summary>
    /// Only consulted when _overrideDragCamera is set. Each value then pins the drag camera to
    /// exactly one locator, with no distance blending.
    /// </summary>
    public enum DragCameraState
    {
        ReallyWinning,
        Winning,
        Close,
        Losing,
        ReallyLosing
    }

    // Internal states are primarily used for bloom effects on shifting in Drag mode
    private enum SHIFT_STATE
    {
        EARLY,
        PERFECT,
        LATE,

    }

    #region Fields
    private Transform _target = null;
    private float _currentFOV = 65.0f;
    /// <summary>
    /// Written in OnReturnControl as the player's z in the opponent's local space, clamped to
    /// -5..5. Put back to 0 by ResetAllCameraParameters.
    /// </summary>
    private float _lastZPos = 0.0f; // This field is used for keeping track of the player AI's position on the spline relative to the opponent AI.
    private float _lastYRotation = 250.0f;
    private float _zAngle = 0.0f;

    private float _distanceToAdd = 0.0f;

    private Vector3 _targetLookAtOffset = new Vector3(0.0f, 0.5f, 8f);
    public bool _freeRoamCamera = false;
    private Vector3 _currentLookAtPoint = Vector3.zero;
    public bool _overrideDragCamera = false;
    private float _lastVelocity = 0.0f;
    private float _lastAcceleration = 0.0f;

    public DragCameraState _dragCameraOverride = DragCameraState.ReallyWinning;

    public CameraMode CurrentCameraMode
    {
        get{ return _currentCameraMode; }
    }

    /// <summary>
    /// The field initializer reads CameraTuning.Instance when the component is constructed, so that
    /// singleton has to exist before this component is created.
    /// </summary>
    private float _targetFOV = CameraTuning.Instance.STREET_DEFAULT_FOV; 
    /// <summary>
    /// Set by an instant SetTarget so the next street update skips one frame of FOV easing and
    /// keeps the FOV that was just forced.
    /// </summary>
    private bool _updateFOVInOneFrame = false;
    /// <summary>
    /// A value of 1 or more means no return is in progress. SetTarget restarts it at 0 only for
    /// non-instant returns.
    /// </summary>
    private float _returnTimer = 1.0f;
    private bool _inControl = true;

    private Vector3 _positionRelativeToCar = Vector3.zero;
    private Quaternion _rotationOnResumeControl = Quaternion.identity;
    private Vector3 _lookAtOffset = Vector3.zero;
    private Vector3 _lookAtRotationOffset = Vector3.zero;
    /// <summary>
    /// True while ShiftUpFOVPush runs. It blocks the default FOV easing in the drag and street
    /// updaters and stops a second push from starting.
    /// </summary>
    private bool _pushingFOV = false;

    /// <summary>
    /// Set by InitializeRace and cleared by ResetAllCameraParameters. While it is false, LateUpdate
    /// runs no mode update.
    /// </summary>
    public bool _active = false;

    private float _fallTimer = 0.0f; 
    private float _fallingDistanceToAdd = 0.0f; 
    private Vector3 _lookAtPosition = Vector3.zero;

    /// <summary>
    /// Set by OnCarLanded. For one second after a landing, the street updater keeps the camera at
    /// or above this height.
    /// </summary>
    private float _landingMinimumCameraHeight = 0.0f;
    private float _onCarLandedTimer = 0.0f;
    private bool _carJustLanded = false;

    private CameraMode _currentCameraMode = CameraMode.NONE;

    // Street camera specifics
    private float _nitrousBlend = 0.0f;
    private Vector3 _lastLocalPosition = Vector3.zero;
    private bool _returnFromLookAt = false;
    private GameObject _lookAtObject = null;
    private DirectorInformation.LookAtOffsetType _lookAtOffsetType = DirectorInformation.LookAtOffsetType.NO_OFFSET;
    /// <summary>
    /// Last frame's smoothed look-toward-opponent blend, so the blend eases in and out rather than
    /// jumping.
    /// </summary>
    private float _prevBlendToLookAtOpponent = 0.0f;
    private float nodTimer = 0;
    private float nodTarget = 0f;

    // Drag camera specifics.
    private float _lastDistance = 0.0f;
    private Vector3 _lastPosition = Vector3.zero;
    private float _accelerationOffset = 0.0f;
    private Transform _reallyWinningLocator;
    private Transform _winningLocator;
    private Transform _closeLocator;
    private Transform _losingLocator;
    private Transform _reallyLosingLocator;
    /// <summary>
    /// Camera local position relative to the car, carried from frame to frame. Vector3.zero is
    /// treated as not yet captured.
    /// </summary>
    private Vector3 _currentDragPosition = Vector3.zero;
    private GameObject dragCameraLocators;



    // Drift camera specifics.
    private GameObject _driftPivot;
    private float _accDistance;
    private float _lastacc;

    // Collision controller from target car.
    private CollisionController _playerCollisionController = null;
    private CollisionController _opponentCollisionController = null;

    // Ai drivers for both cars involved in race.
    private AiDriver _aiDriver = null;
    private AiDriver _opponentAiDriver = null;

    // CarControllers for both cars involved in the race.
    private CarController _playerCarController = null;
    private CarController _opponentCarController = null;

    // Car engine used for certain effects on the drift cam.
    private CarEngine _playerCarEngine = null;

    // Holds the ideal camera position to lerp towards.
    private Transform _idealCameraPosition = null;

    // Temp last speed.
    private float lastSpeed = 0.0f;

    // For managing fov shifting
    private float _minRPM = 0f;
    private int _lastGear = 0;
    /// <summary>
    /// Smoothed percentage from the previous drag frame, used so pull-back and vignette ease rather
    /// than snap.
    /// </summary>
    private float _lastPercent = 0.0f;

    // flag for making sure all events are set up only once;
    private bool _carEngineEventsInitialized = false;
    private bool _nosEventsInitialized = false;
    private bool _cameraPaused = false;

    private bool driftCameraSetup = false;

    /// <summary>
    /// Kept across frames. Only a frame with the flywheel in effect puts it back to EARLY, and
    /// PERFECT can only be reached from EARLY.
    /// </summary>
    private SHIFT_STATE _shiftState = SHIFT_STATE.EARLY;

    // This is for controlling the pull-back effect at the start of the race
    private float _dragCurrentPullBackAmount = 0f;
    /// <summary>
    /// Largest backward offset, in world units along world z, applied by the drag pull-back when
    /// the RPM percentage reaches 1.
    /// </summary>
    private float _dragPullBackAmount = 2f;

    // Smooth Return
    private GameObject _smoothReturnCameraGO;
    private Camera _smoothReturnCamera;
    private bool _smoothReturnActive;
    private float _smoothReturnTotalTime = 1.0f;
    private float _smoothReturnDelayTime = 0.0f;
    private float _smoothReturnTimer = 0.0f;
    private Transform _smoothReturnLookAt;
    private float _smoothReturnCameraRoll;
    /// <summary>
    /// Easing function from EZAnimation. It is called with elapsed time, start 0, change 1 and the
    /// total time, which yields a 0..1 weight.
    /// </summary>
    private EZAnimation.Interpolator _smoothReturnInterpolator;
    private EBCameraShake _smoothReturnShake;

    private float cameraNodContribution = 0.0f;
    /// <summary>
    /// Set by ResetAllCameraParameters to make a running ShiftUpFOVPush leave its loops. Cleared
    /// when a new push starts and when a push ends.
    /// </summary>
    private bool _stopCoroutine;

    #endregion

    /// <summary>
    /// True while a smooth return blend is still running.
    /// </summary>
    public bool Transitioning
    {
        get { return _smoothReturnActive; }
    }

    /// <summary>
    /// Must run before SetTarget in a drag race so the locator object exists when SetTarget parents
    /// it to the car. The hidden "Mimic" object is created once and reused until
    /// ResetAllCameraParameters destroys it.
    /// </summary>
    public void InitializeRace()
    {
        driftCameraSetup = false;

        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
        {
            InstantiateDragCameraLocators();
        }

        if (_idealCameraPosition == null)
        {
            // Hidden from the hierarchy. The street camera moves and aims this transform each
            // frame and then copies its pose, so smoothing happens on it rather than on the
            // camera.
            GameObject mimicCar = new GameObject("Mimic");
            mimicCar.hideFlags = HideFlags.HideInHierarchy;
            _idealCameraPosition = mimicCar.transform;
        }

        EBCameraShakeManager.Instance.ClearAllCameraShakes();
        _active = true;
    }

    #region Camera Smooth Return
    /// <summary>
    /// Stores the blend settings and resets the timer so the delay counts from this call. The
    /// actual switch from the other camera to this one is deferred one frame. A null camera only
    /// logs an error and changes nothing.
    /// </summary>
    public void SetSmoothReturn(GameObject camGO, Camera cam, Transform lookAt, float roll, float delayTime, float totalTime, EZAnimation.EASING_TYPE type = EZAnimation.EASING_TYPE.SINUS_IN_OUT)
    {
        if (cam == null)
        {
            EB.Debug.LogError("Cannot set smooth return camera, it is NULL!");
            return;
        }

        _smoothReturnCameraGO = camGO;
        _smoothReturnCamera = cam;
        _smoothReturnDelayTime = delayTime;
        _smoothReturnTotalTime = totalTime;
        _smoothReturnTimer = 0.0f;
        _smoothReturnActive = true;

        // Resolves the easing function once here, so UpdateSmoothReturn only has to call it.
        _smoothReturnInterpolator = EZAnimation.GetInterpolator(type);
        _smoothReturnCameraRoll = roll;
        _smoothReturnLookAt = lookAt;

        // The shake component is looked up on the other camera's parent, and only when that parent
        // exists.
        if (cam.transform.parent != null)
        {
            _smoothReturnShake = cam.transform.parent.GetComponent<EBCameraShake>();
        }

        // this must get called 1 frame late due to needing to wait for the _lookAtCar of the PlayerShadow to be set before we change the cameras
        EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
        {
            // The null checks are Unity object checks, so a camera destroyed during the one-frame
            // wait is skipped. Copying its pose and FOV first means the first blended frame starts
            // exactly where the other camera was, before it is disabled.
            if (_smoothReturnCameraGO != null && cam != null)
            {
                this.transform.position = _smoothReturnCameraGO.transform.position;
                this.transform.rotation = _smoothReturnCameraGO.transform.rotation;
                this.FOV = cam.fieldOfView;

                cam.enabled = false;
                cam.gameObject.SetActive(false);
            }

            // This camera is enabled even when the other one was gone, so rendering still comes
            // back to it.
            this.gameObject.SetActive(true);
            this.GetComponent<Camera>().enabled = true;
        }));

    }
    #endregion

    /// <summary>
    /// False while a director holds control or while the smooth return blend is running.
    /// </summary>
    public bool IsInControl
    {
        get { return _inControl && !_smoothReturnActive; }
    }

    /// <summary>
    /// An aspect above 1.35 picks the wide locator set. A 16:9 screen (about 1.78) gets the wide
    /// set and a 4:3 screen (about 1.33) gets the standard one. If neither a scene instance nor the
    /// prefab is found, an error is logged and dragCameraLocators stays null.
    /// </summary>
    private void InstantiateDragCameraLocators()
    {
        // Cameras which need wide aspect
        bool wideScreen = this.GetComponent<Camera>().aspect > 1.35f;

        if (wideScreen)
        {
            // Instantiate appends "(Clone)" to the name, so this finds an instance left from an
            // earlier race and reuses it instead of creating a duplicate. GameObject.Find only
            // sees active objects.
            dragCameraLocators = GameObject.Find("DragCameraLocatorsWide(Clone)");

            if (dragCameraLocators == null)
            {
                GameObject prefab = (GameObject)Resources.Load("Camera/DragCameraLocatorsWide");

                if (prefab != null)
                {
                    dragCameraLocators = (GameObject)Instantiate(prefab);
                }
                else
                {
                    EB.Debug.LogError("Cannot find Camera/DragCameraLocatorsWide");
                }
            }
        }
        else
        {
            dragCameraLocators = GameObject.Find("DragCameraLocators(Clone)");

            if (dragCameraLocators == null)
            {
                GameObject prefab = (GameObject)Resources.Load("Camera/DragCameraLocators");

                if (prefab != null)
                {
                    dragCameraLocators = (GameObject)Instantiate(prefab);
                }
                else
                {
                    EB.Debug.LogError("Cannot find Camera/DragCameraLocators");
                }
            }
        }
    }

    /// <summary>
    /// Hands the camera to a director. Clearing _inControl makes LateUpdate apply only director
    /// look-at and shake. Parenting to the player car, when asked for, lets the director's shot
    /// move with the car. The cut is reported to PerformanceManager.
    /// </summary>
    public void OnDirectorControl(bool childToCar = false)
    {
        EB.Debug.Log("GameplayCameraManager - OnDirectorControl");

        if (childToCar && RaceManager.Instance.PlayerCarGameObject != null)
        {
            transform.parent = RaceManager.Instance.PlayerCarGameObject.transform;
        }

        _inControl = false;

        if (EBCameraShakeManager.Instance != null)
        {
            EBCameraShakeManager.Instance.StopAllCameraShakes();
        }

        PerformanceManager.Instance.NotifyCameraDidCut(this.GetComponent<Camera>());
    }

    /// <summary>
    /// Takes control back from a director. It resolves a target if none is cached and records the
    /// drag spline offset. It then reruns SetTarget, copies any director look-at settings locally
    /// and clears the shared ones, and reports a camera cut.
    /// </summary>
    public void OnReturnControl(bool instantReturn)
    {
        _inControl = true;
        EB.Debug.Log("GameplayCameraManager - OnReturnControl");

        // Cache the target to the player car if it doesn't exist.
        if (_target == null)
        {
            // Drag races follow the engine transform and other races follow the player's animation
            // node. If neither exists, _target stays as it was.
            if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG && RaceManager.Instance.LocalPlayerCarEngine != null)
            {
                _target = RaceManager.Instance.LocalPlayerCarEngine.transform;
            }
            else if(RaceManager.Instance.PlayerAnimNode != null)
            {
                _target = RaceManager.Instance.PlayerAnimNode.transform;
            }           
        }

        // Undoes any parenting from OnDirectorControl before SetTarget repositions the camera.
        transform.parent = null;

        // Keep our last position on the spline.
        if (_currentCameraMode == CameraMode.DRAG && _opponentAiDriver != null && _aiDriver != null)
        {
            // Player position in the opponent's local space, so positive z means the player is
            // ahead along the opponent's forward. It is clamped to ±5.
            _lastZPos = Mathf.Clamp(_opponentAiDriver.transform.InverseTransformPoint(_aiDriver.transform.position).z, -5.0f, 5.0f);
            // Mathf.Sign returns 1 for zero. Examples: _lastZPos 5 gives 250 - 25 = 225, _lastZPos
            // 0 gives 250, and _lastZPos -2.5 gives 250 + 0.5 × 56 = 278.
            float rotAmount = 250.0f + (Mathf.Abs(_lastZPos) / 5.0f * (Mathf.Sign(_lastZPos) == 1.0f ? -25.0f : 56.0f));
            _lastYRotation = rotAmount;
        }

        // Reruns the full setup. The engine and nitrous subscriptions are skipped through their
        // flags, so repeated returns do not subscribe those handlers twice.
        SetTarget(_target.gameObject, instantReturn);

        // Preserve the field of view sent by DirectorInformation if we returned from look at.
        if (DirectorInformation.LookAtEnabled)
        {
            // The settings are copied before the shared DirectorInformation values are cleared,
            // because clearing them stops UpdateLookAt from steering the camera on later frames.
            _returnFromLookAt = true;
            _lookAtObject = DirectorInformation.LookAtObject;
            _lookAtOffset = DirectorInformation.LookAtOffset;
            _lookAtRotationOffset = DirectorInformation.LocalRotationOffset;
            _lookAtOffsetType = DirectorInformation.OffsetType;

            DirectorInformation.LookAtEnabled = false;
            DirectorInformation.LookAtObject = null;
            DirectorInformation.LookAtOffset = Vector3.zero;
            DirectorInformation.LocalRotationOffset = Vector3.zero;
        }
        else
        {
            _returnFromLookAt = false;
        }

        PerformanceManager.Instance.NotifyCameraDidCut(this.GetComponent<Camera>());
    }

    /// <summary>
    /// Clears both the local copy and the shared DirectorInformation look-at state. Targets,
    /// subscriptions and mode are left untouched, unlike ResetAllCameraParameters.
    /// </summary>
    public void Reset()
    {
        _lookAtObject = null;
        _lookAtOffset = Vector3.zero;
        _lookAtRotationOffset = Vector3.zero;
        _returnFromLookAt = false;

        DirectorInformation.LookAtEnabled = false;
        DirectorInformation.LookAtObject = null;
        DirectorInformation.LookAtOffset = Vector3.zero;
        DirectorInformation.LocalRotationOffset = Vector3.zero;
    }

    /// <summary>
    /// With no target, LateUpdate skips every mode update. A later OnReturnControl resolves a new
    /// target from RaceManager.
    /// </summary>
    public void SetNullTarget()
    {
        _target = null;
    }

    /// <summary>
    /// The setter writes straight through to Camera.fieldOfView. The getter returns the cached
    /// value, so a change made directly on the Camera is not seen here.
    /// </summary>
    public float FOV
    {
        get{ return _currentFOV; }
        set
        {
            _currentFOV = value;
            GetComponent<Camera>().fieldOfView = _currentFOV;
        }
    }

    #region Public Functions
    /// <summary>
    /// Does nothing when there is no race data, the race has finished, the object is null or there
    /// is no Camera. Otherwise it binds the camera to the given object and fills in any
    /// participants not cached yet. It finishes by choosing the camera mode from the race type.
    /// </summary>
    public void SetTarget(GameObject go, bool instantReturn = false)
    {
        if (RaceManager.Instance.RaceData == null || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
            return;
        }

        if (go != null && GetComponent<Camera>() != null)
        {
            _target = go.transform;
            GetComponent<Camera>().transform.parent = null;

            // Set the far plane depending on our performance settings.
            if (PerformanceManager.Instance != null)
            {
                GetComponent<Camera>().farClipPlane = PerformanceManager.Instance.GetFarPlaneDistance();
            }
            else
            {
                EB.Debug.LogError("PerformanceManger.Instance is null??");
            }

            // A non-instant return changes only TargetFOV and lets the per-mode easing bring the
            // live FOV there. An instant return sets both at once and flags the street updater to
            // skip one frame of easing.
            if (!instantReturn)
            {
                if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
                {
                    TargetFOV = CameraTuning.Instance.DRAG_DEFAULT_FOV;
                }
                else if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
                {
                    TargetFOV = CameraTuning.Instance.TARGET_DRIFT_FOV;
                }
                else
                {
                    TargetFOV = CameraTuning.Instance.STREET_DEFAULT_FOV;
                }
            }
            else
            {
                if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
                {
                    FOV = CameraTuning.Instance.DRAG_DEFAULT_FOV;
                    TargetFOV = CameraTuning.Instance.DRAG_DEFAULT_FOV;
                }
                else if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
                {
                    FOV = CameraTuning.Instance.TARGET_DRIFT_FOV;
                    TargetFOV = CameraTuning.Instance.TARGET_DRIFT_FOV;
                }
                else
                {
                    FOV = CameraTuning.Instance.STREET_DEFAULT_FOV;
                    TargetFOV = CameraTuning.Instance.STREET_DEFAULT_FOV;
                }

                _updateFOVInOneFrame = true;
            }

            // The locators are parented to the target at zero local offset, so their world poses
            // follow the car. Each locator is looked up by exact name once and kept until reset.
            if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
            {
                if (dragCameraLocators != null)
                {
                    dragCameraLocators.transform.parent = _target.transform;
                    dragCameraLocators.transform.localPosition = Vector3.zero;
                    dragCameraLocators.transform.localEulerAngles = Vector3.zero;

                    if (_reallyWinningLocator == null)
                    {
                        _reallyWinningLocator = EB.Util.GetObjectExactMatch(dragCameraLocators, "Locator_ReallyWinning").transform;
                    }

                    if (_winningLocator == null)
                    {
                        _winningLocator = EB.Util.GetObjectExactMatch(dragCameraLocators, "Locator_Winning").transform;
                    }

                    if (_closeLocator == null)
                    {
                        _closeLocator = EB.Util.GetObjectExactMatch(dragCameraLocators, "Locator_Close").transform;
                    }

                    if (_losingLocator == null)
                    {
                        _losingLocator = EB.Util.GetObjectExactMatch(dragCameraLocators, "Locator_Losing").transform;
                    }

                    if (_reallyLosingLocator == null)
                    {
                        _reallyLosingLocator = EB.Util.GetObjectExactMatch(dragCameraLocators, "Locator_ReallyLosing").transform;
                    }
                }
                else
                {
                    EB.Debug.LogError("DragCameraLocators are null! Why were they not loaded? Camera set up has failed.");
                }
            }

            // Each participant is fetched only while its field is null, so later SetTarget calls
            // keep the first values found.
            if (_aiDriver == null)
            {
                _aiDriver = RaceManager.Instance.LocalAiDriver;
            }

            if (_playerCarController == null)
            {
                _playerCarController = RaceManager.Instance.LocalCarController;
            }

            // The opponent driver and controller are only taken when an opponent car GameObject
            // exists. A solo race leaves them null, and later steps check for that.
            if (_opponentAiDriver == null)
            {
                GameObject opponentGO = RaceManager.Instance.OpponentCarGameObject;
                if (opponentGO != null)
                {
                    _opponentAiDriver = RaceManager.Instance.OpponentAiDriver;
                    _opponentCarController = RaceManager.Instance.OpponentCarController;                  
                }
            }

            // Collision controllers are not set for drift or drag races.
            if (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG)
            {
                // Subscribes OnCarLanded on the player's collision controller and takes the
                // opponent's controller when there is an opponent.
                SetCollisionControllers();
            }
          
            // These flags keep the shift-up and nitrous handlers from being added again on
            // repeated SetTarget calls. ResetAllCameraParameters clears them.
            if (!_carEngineEventsInitialized)
            {
                SetCarEngine();
            }

            if (!_nosEventsInitialized)
            {
                SetCarNOS();
            }

            transform.parent = null;

            _inControl = true;

            // Only the yaw and the height matter here, because x and z are replaced on the next
            // SetIdealCameraPosition. The street updater reads this yaw and height as its starting
            // values for smoothing.
            if (_idealCameraPosition != null)
            {
                _idealCameraPosition.eulerAngles = new Vector3(0.0f, _target.transform.eulerAngles.y, 0.0f);
                _idealCameraPosition.transform.position = new Vector3(0.0f, _target.transform.position.y + CameraTuning.Instance.STREET_DEFAULT_HEIGHT_ABOVE_CAR);
            }
            else
            {
                EB.Debug.LogWarning("_idealCameraPosition is null... did something else cause it to not be created?");
            }
            // Records the camera's pose relative to the target at the moment control comes back.
            _positionRelativeToCar = _target.transform.InverseTransformPoint(transform.position);
            _rotationOnResumeControl = transform.rotation;

            // Restarts the return timer only when no return is running and the return is not
            // instant.
            if (_returnTimer >= 1.0f && !instantReturn)
            {
                _returnTimer = 0.0f;
            }

            // Drag mode parents the camera to the car so UpdateDragRaceCamera can work in
            // car-local space. An instant street return runs one street update at once so the
            // first rendered frame is already in place. Unlisted race types keep the previous
            // mode.
            switch (RaceManager.Instance.RaceData.RaceType)
            {
                case RaceDB.RACE_TYPE.DRAG:
                    transform.parent = _target.transform;
                    _currentCameraMode = CameraMode.DRAG;
                    break;
                case RaceDB.RACE_TYPE.STREET:
                case RaceDB.RACE_TYPE.TAKEDOWN:
                case RaceDB.RACE_TYPE.GETAWAY:
                case RaceDB.RACE_TYPE.STATHAM:
                case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                    _currentCameraMode = CameraMode.STREET_RACE;
                    if (instantReturn)
                    {
                        UpdateStreetRaceCamera();
                    }
                    break;
                case RaceDB.RACE_TYPE.DRIFT:
                    _currentCameraMode = CameraMode.DRIFT;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Destroys the hidden ideal-position object and removes the event handlers. It asks a running
    /// FOV push to stop, drops all cached references and puts the listed fields back to their
    /// initial values. Fields not listed, such as _minRPM, _shiftState, _currentDragPosition and
    /// the pull-back values, keep their values into the next race.
    /// </summary>
    public void ResetAllCameraParameters()
    {
        // Clear all set objects in the manager.
        if (_idealCameraPosition != null && _idealCameraPosition.gameObject != null)
        {
            Destroy(_idealCameraPosition.gameObject);
        }

        if (_playerCarEngine != null)
        {
            // C# delegate removal matches on target and method, so a newly built delegate for the
            // same handler removes the earlier subscription.
            _playerCarEngine.OnShiftUp -= new EB.Action<bool>(OnShiftUp);
        }

        if (_playerCollisionController != null)
        {
            _playerCollisionController.OnCarLanded -= new EB.Action<float, GameObject>(OnCarLanded);
        }

        if (_aiDriver != null && _aiDriver.CarEngine != null && _aiDriver.CarEngine.CarNOS != null)
        {
            _aiDriver.CarEngine.CarNOS.OnUseNitrous -= new EB.Action<float, float>(OnUseNitrous);
        }

        if (EBCameraShakeManager.Instance != null)
        {
            EBCameraShakeManager.Instance.ClearAllCameraShakes();
        }

        // The running ShiftUpFOVPush sees this on its next loop check. It then restores its
        // starting FOV and clears the flag itself.
        _stopCoroutine = true;

        _aiDriver = null;
        _opponentAiDriver = null;
        _playerCarController = null;
        _opponentCarController = null;
        _playerCarEngine = null;
        _playerCollisionController = null;
        _opponentCollisionController = null;
        _target = null;

        _currentFOV = 65.0f;

        _lastZPos = 0.0f;
        _lastYRotation = 250.0f;
        _zAngle = 0.0f;
        _distanceToAdd = 0.0f;

        _targetLookAtOffset = new Vector3(0.0f, 0.5f, 8f);
        _currentLookAtPoint = Vector3.zero;

        _lastVelocity = 0.0f;
        _lastAcceleration = 0.0f;

        // CameraTuning is checked here because reset can run during teardown. The other FOV fields
        // fall back to their literal defaults.
        if (CameraTuning.Instance != null)
        {
            _targetFOV = CameraTuning.Instance.STREET_DEFAULT_FOV;
        }

        _updateFOVInOneFrame = false;

        _returnTimer = 1.0f;
        _inControl = true;

        _positionRelativeToCar = Vector3.zero;
        _rotationOnResumeControl = Quaternion.identity;

        _pushingFOV = false;

        _fallTimer = 0.0f;
        _fallingDistanceToAdd = 0.0f;

        _nitrousBlend = 0.0f;
        _returnFromLookAt = false;
        _lookAtObject = null;
        _lookAtOffset = Vector3.zero;
        _lookAtRotationOffset = Vector3.zero;
        _lookAtOffsetType = DirectorInformation.LookAtOffsetType.NO_OFFSET;
        nodTimer = 0;
        nodTarget = 0f;

        _lastDistance = 0.0f;
        _lastPosition = Vector3.zero;
        _accelerationOffset = 0.0f;
        _lookAtPosition = Vector3.zero;
        _lastLocalPosition = Vector3.zero;

        _driftPivot = null;
        _accDistance = 0.0f;
        _lastacc = 0.0f;

        _idealCameraPosition = null;

        lastSpeed = 0.0f;

        _currentCameraMode = CameraMode.NONE;

        _freeRoamCamera = false;
        _overrideDragCamera = false;
        _active = false;

        _reallyWinningLocator = null;
        _winningLocator = null;
        _closeLocator = null;
        _losingLocator = null;
        _reallyLosingLocator = null;
        dragCameraLocators = null;

        _carEngineEventsInitialized = false;
        _nosEventsInitialized = false;
        _cameraPaused = false;

        _smoothReturnCameraGO = null;
        _smoothReturnCamera = null;
        _smoothReturnActive = false;
        _smoothReturnTotalTime = 1.0f;
        _smoothReturnDelayTime = 0.0f;
        _smoothReturnTimer = 0.0f;
        _smoothReturnLookAt = null;
        _smoothReturnCameraRoll = 0.0f;

        // Bloom intensity 0 and vignette 0 clear the drag shift effects from the last race.
        RenderGlobals.SetBloom(0.0f, 1.0f, 1.0f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
        RenderGlobals.SetVignette(0.0f, 0.1f);
    }
    #endregion

    /// <summary>
    /// On the first SetTarget of a street race this runs after SetCollisionControllers. That leaves
    /// _playerCollisionController set to the CollisionController on the engine's GameObject. In
    /// drag and drift races this is the only place that field is set.
    /// </summary>
    private void SetCarEngine()
    {
        _playerCarEngine = RaceManager.Instance.LocalPlayerCarEngine;
        _playerCarEngine.OnShiftUp += new EB.Action<bool>(OnShiftUp);
        _carEngineEventsInitialized = true;

        _playerCollisionController = _playerCarEngine.GetComponent<CollisionController>();
    }

    /// <summary>
    /// Subscribes only when a local AI driver is cached. The flag is set either way, so later
    /// SetTarget calls do not try again until a reset.
    /// </summary>
    private void SetCarNOS()
    {
        if (_aiDriver != null)
        {
            _aiDriver.CarEngine.CarNOS.OnUseNitrous += new EB.Action<float, float>(OnUseNitrous);
        }
        _nosEventsInitialized = true;
    }

    /// <summary>
    /// Subscribes OnCarLanded on the player's racer info collision controller. The opponent's
    /// controller is only taken when an opponent driver exists.
    /// </summary>
    private void SetCollisionControllers()
    {
        _playerCollisionController = RaceManager.Instance.PlayerRacerInfo._collisionController;
        _playerCollisionController.OnCarLanded += new EB.Action<float, GameObject>(OnCarLanded);

        if (_opponentAiDriver != null)
        {
            _opponentCollisionController = RaceManager.Instance.OpponentRacerInfo._collisionController;
        }
    }

    /// <summary>
    /// Runs after all Update calls, so the cars' poses for this frame are already final. The order
    /// matters: the mode update sets the pose, the smooth return blends from it, and shake is
    /// applied last to the final transform.
    /// </summary>
    private void LateUpdate()
    {
        if (_freeRoamCamera)
        {
            // Free roam hands the view back to Unity's transform-driven matrix. This undoes the
            // override that UpdateCameraShake writes, and no camera logic or shake runs.
            GetComponent<Camera>().ResetWorldToCameraMatrix();
            return;
        }
        else if (_target == null || _cameraPaused || !_active || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED || !_inControl)
        {
            // When blocked, only director look-at and shake are applied, so a director-driven or
            // paused camera can still aim and shake.
            UpdateLookAt();
            UpdateCameraShake();
            return;
        }

        switch (_currentCameraMode)
        {
            case CameraMode.STREET_RACE:
                UpdateStreetRaceCamera();
                break;
            case CameraMode.DRAG:
                UpdateDragRaceCamera();
                break;
            case CameraMode.DRIFT:
                UpdateDriftCamera();
                break;
            default:
                EB.Debug.LogWarning("NO CAMERA MODE SET IN GAMEPLAYCAMERAMANAGER!");
                break;
        }

        UpdateSmoothReturn();

        UpdateCameraShake();

        // Keeps the camera's scale at one every frame while a mode is running.
        this.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The blend weight stays 0 until the delay has passed and then rises to 1 over the total time.
    /// With delay 0.5 and total 1, a timer of 0.3 shows the other camera's pose and a timer of 1.0
    /// gives about half for sinus in-out easing. The blend ends once the timer passes 1.5.
    /// </summary>
    void UpdateSmoothReturn()
    {
        if (!_smoothReturnActive || _smoothReturnCamera == null)
        {
            return;
        }

        float target = Mathf.Max(_smoothReturnTimer - _smoothReturnDelayTime, 0.0f);
        float smoothing = _smoothReturnInterpolator(target, 0.0f, 1.0f, _smoothReturnTotalTime);

        this.transform.position = Vector3.Lerp(_smoothReturnCameraGO.transform.position, this.transform.position, smoothing);

        if (_smoothReturnLookAt != null)
        {
            // Re-aims the other camera at the look-at target every frame, so the pose it
            // contributes to the blend keeps tracking the target.
            _smoothReturnCamera.transform.LookAt(_smoothReturnLookAt);

            if (_smoothReturnCameraRoll != 0.0f)
            {
                _smoothReturnCameraGO.transform.Rotate(new Vector3(0.0f, 0.0f, _smoothReturnCameraRoll), Space.Self);
            }
        }

        this.transform.rotation = Quaternion.Slerp(_smoothReturnCameraGO.transform.rotation, this.transform.rotation, smoothing);

        this.FOV = Mathf.Lerp(_smoothReturnCamera.fieldOfView, this.FOV, smoothing);

        // The timer advances only on frames where a mode update ran, because LateUpdate returns
        // earlier while blocked.
        _smoothReturnTimer += Time.deltaTime;

        if (target > _smoothReturnTotalTime)
        {
            _smoothReturnActive = false;
        }
    }

    /// <summary>
    /// While paused, LateUpdate only applies director look-at and shake, and the camera holds its
    /// pose.
    /// </summary>
    public void PauseCamera()
    {
        _cameraPaused = true;
    }

    public void ResumeCamera()
    {
        _cameraPaused = false;
    }

    /// <summary>
    /// Setting worldToCameraMatrix stops Unity from deriving the view from the transform until
    /// ResetWorldToCameraMatrix is called. The shake is applied as an extra matrix on top of the
    /// transform's world-to-local matrix.
    /// </summary>
    void UpdateCameraShake()
    {
        if (EBCameraShakeManager.Instance != null)
        {
            GetComponent<Camera>().worldToCameraMatrix = EBCameraShakeManager.Instance.CameraShakeMatrix * transform.worldToLocalMatrix;
        }
    }

    /// <summary>
    /// Aims the camera at the director's look-at object using one of three offset types: local to
    /// the object, world, or none. The rotation offset is then added as Euler degrees after aiming.
    /// </summary>
    private void UpdateLookAt()
    {
        if (DirectorInformation.LookAtEnabled && DirectorInformation.LookAtObject != null)
        {
            switch(DirectorInformation.OffsetType)
            {
                case DirectorInformation.LookAtOffsetType.LOCAL_OFFSET:
                    transform.LookAt(DirectorInformation.LookAtObject.transform.TransformPoint(DirectorInformation.LookAtOffset));
                    break;
                case DirectorInformation.LookAtOffsetType.WORLD_OFFSET:
                    transform.LookAt(DirectorInformation.LookAtObject.transform.position + DirectorInformation.LookAtOffset);
                    break;
                case DirectorInformation.LookAtOffsetType.NO_OFFSET:
                    transform.LookAt(DirectorInformation.LookAtObject.transform);
                    break;
            }         

            transform.eulerAngles += DirectorInformation.LocalRotationOffset;
        }
    }

    /// <summary>
    /// Goal FOV for the drag and drift easing. ShiftUpFOVPush reads it as the baseline to return
    /// to.
    /// </summary>
    public float TargetFOV
    {
        get{ return _targetFOV; }
        set{ _targetFOV = value;}
    }

    #region Drag Camera
    /// <summary>
    /// Picks a locator pair from how far the player is ahead of or behind the opponent, or from the
    /// override, and blends them. It eases the camera toward that pose in car-local space, then
    /// adds the RPM pull-back, vignette and shift bloom.
    /// </summary>
    private void UpdateDragRaceCamera()
    {
        // Cause the camera to stop moving if player has finished their race.
        if (RaceManager.Instance.PlayerFinishedRace)
        {
            return;
        }

        // The first frame captures the current local position, so the easing starts from where the
        // camera already is.
        if(_currentDragPosition == Vector3.zero)
        {
            _currentDragPosition = this.transform.localPosition;
        }

        // Tracks the minimum RPM (the RPM to start of rev) from 0 on, while not in flywheel.
        if(_minRPM == 0)
        {
            if (_playerCarEngine != null && _playerCarEngine.CarTorque != null)
            {
                _minRPM = _playerCarEngine.CarTorque.MinRevRPM;
            }
        }

        // Lerp back to default if we aren't pushing fov and we aren't using nitrous.
        if (!_pushingFOV && _nitrousBlend <= 0.02f)
        {
            // A rate of deltaTime × 2 closes about 3% of the gap per frame at 60 fps.
            TargetFOV = Mathf.Lerp(TargetFOV, CameraTuning.Instance.DRAG_DEFAULT_FOV, Time.deltaTime * 2);
            FOV = TargetFOV;
        }

        // Set the direction to where our opponent is. Also keep in mind the velocities of your opponents and you to ramp up pushing and pulling
        // backwards.
        if (RaceManager.Instance.OpponentCarGameObject != null && RaceManager.Instance.LocalAiDriver != null)
        {
            // Player position in the opponent's local space, so positive means ahead and negative
            // means behind. It is clamped to ±15 units.
            float distanceFromOpponent = Mathf.Clamp(RaceManager.Instance.OpponentCarGameObject.transform.InverseTransformPoint(RaceManager.Instance.LocalAiDriver.transform.position).z, -15.0f, 15.0f);

            Transform startTransform = _closeLocator;
            Transform endTransform = _closeLocator;
            float lerpAmount = 1.0f;

            if (!_overrideDragCamera) 
            {
                // First gear always shows the really-losing view, whatever the distance. A
                // lerpAmount of 1 means startTransform is used alone.
                if ( _playerCarEngine.Gear == 1 )
                {
					startTransform = _reallyLosingLocator;
					lerpAmount = 1.0f;
				}
                else if (distanceFromOpponent > CameraTuning.Instance.MIN_DISTANCE_REALLY_WINNING)
                {
                    startTransform = _reallyWinningLocator;
                }
                else if (distanceFromOpponent > CameraTuning.Instance.MIN_DISTANCE_WINNING)
                {
                    startTransform = _reallyWinningLocator;
                    endTransform = _winningLocator;
                    // The thresholds must fall in the order REALLY_WINNING > WINNING > CLOSE >
                    // LOSING > REALLY_LOSING, or these divisions go negative or divide by zero.
                    // For thresholds of 10 and 5, a distance of 7.5 gives 0.5, halfway between the
                    // two locators.
                    lerpAmount = Mathf.Clamp01((distanceFromOpponent - CameraTuning.Instance.MIN_DISTANCE_WINNING) / (CameraTuning.Instance.MIN_DISTANCE_REALLY_WINNING - CameraTuning.Instance.MIN_DISTANCE_WINNING));
                }
                else if (distanceFromOpponent > CameraTuning.Instance.MIN_DISTANCE_CLOSE)
                {
                    startTransform = _winningLocator;
                    endTransform = _closeLocator;
                    lerpAmount = Mathf.Clamp01((distanceFromOpponent - CameraTuning.Instance.MIN_DISTANCE_CLOSE) / (CameraTuning.Instance.MIN_DISTANCE_WINNING - CameraTuning.Instance.MIN_DISTANCE_CLOSE));
                }
                else if (distanceFromOpponent > CameraTuning.Instance.MIN_DISTANCE_LOSING)
                {
                    startTransform = _closeLocator;
                    endTransform = _losingLocator;
                    lerpAmount = Mathf.Clamp01((distanceFromOpponent - CameraTuning.Instance.MIN_DISTANCE_LOSING) / (CameraTuning.Instance.MIN_DISTANCE_CLOSE - CameraTuning.Instance.MIN_DISTANCE_LOSING));
                }
                else if (distanceFromOpponent > CameraTuning.Instance.MIN_DISTANCE_REALLY_LOSING)
                {
                    startTransform = _losingLocator;
                    endTransform = _reallyLosingLocator;
                    lerpAmount = Mathf.Clamp01((distanceFromOpponent - CameraTuning.Instance.MIN_DISTANCE_REALLY_LOSING) / (CameraTuning.Instance.MIN_DISTANCE_LOSING - CameraTuning.Instance.MIN_DISTANCE_REALLY_LOSING));
                }
                else
                {
                    startTransform = _reallyLosingLocator;
					lerpAmount = 1.0f;
				}
            }
            else
            {
                // The override uses a single locator and keeps lerpAmount at 1. An unlisted value
                // leaves the close locator in place.
                switch (_dragCameraOverride)
                {
                    case DragCameraState.ReallyWinning:
                        startTransform = _reallyWinningLocator;
                        break;
                    case DragCameraState.Winning:
                        startTransform = _winningLocator;
                        break;
                    case DragCameraState.Close:
                        startTransform = _closeLocator;
                        break;
                    case DragCameraState.Losing:
                        startTransform = _losingLocator;
                        break;
                    case DragCameraState.ReallyLosing:
                        startTransform = _reallyLosingLocator;
                        break;
                }
            }

            Vector3 targetPos;
            Quaternion targetRot;

            // An exact 1 skips the blend. Otherwise endTransform gets weight 1 - lerpAmount and
            // startTransform gets lerpAmount.
            if (lerpAmount == 1.0f)
            {
                targetPos = startTransform.position;
                targetRot = startTransform.rotation;
            }
            else
            {
                targetPos = Vector3.Lerp(endTransform.position, startTransform.position, lerpAmount);
                targetRot = Quaternion.Slerp(endTransform.rotation, startTransform.rotation, lerpAmount);
            }

            // Nitrous shifts the goal back along world z by blend × shift distance before it is
            // turned into car-local space. Position eases from last frame's local pose at
            // deltaTime × STREET_POSITION_DAMPING.
            transform.localPosition = Vector3.Lerp( _currentDragPosition, _target.InverseTransformPoint(targetPos + new Vector3(0.0f, 0.0f, -_nitrousBlend * CameraTuning.Instance.DRAG_NITROUS_CAMERA_SHIFT_DISTANCE)), Time.deltaTime * CameraTuning.Instance.STREET_POSITION_DAMPING);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * CameraTuning.Instance.STREET_ROTATION_DAMPING);

            // This is stored before the pull-back below, so next frame starts from the unpulled
            // pose and the pull-back offset does not build up over frames.
            _currentDragPosition = transform.localPosition;
        }
        else
        {
            // With no opponent or local driver, the camera eases quickly toward the close locator
            // at a rate of 10.
            transform.position = Vector3.Lerp(transform.position, _closeLocator.transform.position, Time.deltaTime * 10.0f);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(_closeLocator.transform.eulerAngles), Time.deltaTime * 10.0f);
        }

        // This causes a back pull on the camera before they revved, making it seem like they are moving.
        float percent = 1.0f;
        // Example: min RPM 1000, perfect shift 6000 and RPM 3500 give (3500 - 1000) / 5000 = 0.5.
        // With the flywheel in effect, the minimum follows the live RPM, so revving starts from 0.
        if(_playerCarEngine.FlywheelInEffect)
        {
            _minRPM = _playerCarEngine.RPM;
            percent = 0.0f;
        }
        else
        {
            float rpm = _playerCarEngine.RPM;
            float perfectRPM = _playerCarEngine.PerfectShiftRPM;
            percent = Mathf.Clamp01((rpm - _minRPM) / (perfectRPM - _minRPM));
        }

        // Smoothed twice, first the percentage and then the pull-back, so sudden RPM jumps do not
        // jolt the camera.
        percent = Mathf.Lerp(_lastPercent, percent, Time.deltaTime * 3.0f);
        _lastPercent = percent;
        _dragCurrentPullBackAmount = Mathf.Lerp(_dragCurrentPullBackAmount, percent * _dragPullBackAmount, Time.deltaTime * 3.0f);

        this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z - _dragCurrentPullBackAmount);

        // early bail so we don't do this on 1st gear
        if( _playerCarEngine.Gear < 2 )
            return;
        // Vignette strength follows the smoothed RPM percentage from second gear on.
        RenderGlobals.SetVignette(percent, 0.1f);

        // shift window calculation
        float diffFromRPM = _playerCarEngine.RPM - _playerCarEngine.PerfectShiftRPM;
        float diffFromRPMAbs = Mathf.Abs(diffFromRPM);
        float shiftWindowRPM = _playerCarEngine.CarTorque.ShiftWindowPercentage * _playerCarEngine.PerfectShiftRPM;
        
        // FlyWheel Check
        if( _playerCarEngine.FlywheelInEffect )
        {
            _shiftState = SHIFT_STATE.EARLY;
        }

        // Past the perfect shift RPM counts as late.
        if( diffFromRPM > 0f )
        {
            _shiftState = SHIFT_STATE.LATE;
        }

        // check perfect
        // otherwise to avoid Perfect + Late it needs to not have been set late previously
        if( diffFromRPMAbs < shiftWindowRPM && _shiftState == SHIFT_STATE.EARLY )
        {
            _shiftState = SHIFT_STATE.PERFECT;
        }

        // Early and perfect states give white bloom that grows with the percentage up to 0.75. A
        // late state gives a fixed red bloom, but none while the flywheel is in effect.
        switch( _shiftState )
        {
            case SHIFT_STATE.PERFECT:
            case SHIFT_STATE.EARLY:
                RenderGlobals.SetBloom(percent * 0.75f, 1.0f, 1.0f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
                break;
            // late shift
            case SHIFT_STATE.LATE:
                if (_playerCarEngine.FlywheelInEffect)
                {
                    RenderGlobals.SetBloom(0.0f, 1.0f, 1.0f, new Color(1.0f, 1.0f, 1.0f, 0.0f));
                }
                else
                {
                    RenderGlobals.SetBloom(0.75f, 1.0f, 1.0f, Color.red);
                }
                break;           
        }
    }
    #endregion
    /// <summary>
    /// Moves the hidden ideal transform behind the car with eased yaw and height, plus extra
    /// distance for acceleration and falls. It copies that pose to the camera, turning toward the
    /// opponent when close. It keeps the camera above the ground for a second after a landing.
    /// </summary>
    private void UpdateStreetRaceCamera()
    {
        if (_target == null || _idealCameraPosition == null)
        {
            return;
        }

        float targetYAngle = _target.eulerAngles.y;
        // Nitrous lowers the target height by blend × drop percent × (default height - minimum
        // height). With default 2, minimum 1, drop 0.5 and blend 1, the camera sits 0.5 lower.
        float targetHeight = _target.position.y + CameraTuning.Instance.STREET_DEFAULT_HEIGHT_ABOVE_CAR - (_nitrousBlend > 0.0f ? _nitrousBlend * CameraTuning.Instance.STREET_NITROUS_CAMERA_DROP_PERCENT * (CameraTuning.Instance.STREET_DEFAULT_HEIGHT_ABOVE_CAR - CameraTuning.Instance.STREET_MINIMUM_HEIGHT_ABOVE_CAR) : 0.0f);
        

        // These are read back from the ideal transform, that is, last frame's result, which makes
        // the yaw and height smoothing run from frame to frame.
        float yAngle = _idealCameraPosition.eulerAngles.y;
        float currentHeight = _idealCameraPosition.position.y;

        float blendToLookAtOpponent = 0.0f;
        float distanceForward = 2.0f;
        float cameraLift = 0.0f;

        if (RaceManager.Instance.LocalAiDriver != null && RaceManager.Instance.OpponentAiDriver != null && RaceManager.Instance.OpponentCarEngine != null)
        {
            Vector3 diff = RaceManager.Instance.LocalAiDriver.transform.InverseTransformPoint(RaceManager.Instance.OpponentAiDriver.transform.position);
            float diffMagnitude = diff.magnitude;

            // Closer than the minimum gives the full lift, and the lift fades linearly to 0 at the
            // maximum. With minimum 5, maximum 15 and full lift 1, a distance of 10 gives 0.5.
            if (diffMagnitude < CameraTuning.Instance.STREET_MINIMUM_DIST_TO_OPP_TO_LIFT_CAM)
            {
                cameraLift = CameraTuning.Instance.STREET_MAX_HEIGHT_TO_LIFT_CLOSE_TO_OPP;
            }
            else if (diffMagnitude < CameraTuning.Instance.STREET_MAXIMUM_DIST_TO_OPP_TO_LIFT_CAM)
            {
                cameraLift = (1.0f - (diffMagnitude - CameraTuning.Instance.STREET_MINIMUM_DIST_TO_OPP_TO_LIFT_CAM) / (CameraTuning.Instance.STREET_MAXIMUM_DIST_TO_OPP_TO_LIFT_CAM - CameraTuning.Instance.STREET_MINIMUM_DIST_TO_OPP_TO_LIFT_CAM)) * CameraTuning.Instance.STREET_MAX_HEIGHT_TO_LIFT_CLOSE_TO_OPP;
            }

            float zValue = diff.z;
            float xValue = diff.x;

            // if both cars are within 15mph of each other, then we do the lerp, otherwise we just force the blend to be zero.
            if(Mathf.Abs(_playerCarEngine.EngineSpeed - RaceManager.Instance.OpponentCarEngine.EngineSpeed) < 15.0f)
            {
                // The blend peaks when the opponent is level on z and fades to 0 at ±10 units. For
                // example, z = -5 gives 0.5. A z of exactly 0 matches neither branch and gives 0.
                if (zValue < 0.0f && zValue > -10.0f)
                {
                    blendToLookAtOpponent = 1.0f - Mathf.Clamp01(zValue / -10.0f);
                }
                else if (zValue < 10.0f && zValue > 0.0f)
                {
                    blendToLookAtOpponent = 1.0f - Mathf.Clamp01(zValue / 10.0f);
                }
            }

            // Smoothing only happens while opponent data exists. Otherwise the blend stays 0 and
            // the stored previous value is left as it was.
            blendToLookAtOpponent = Mathf.Lerp(_prevBlendToLookAtOpponent, blendToLookAtOpponent, Time.deltaTime * 3.0f);
            _prevBlendToLookAtOpponent = blendToLookAtOpponent;
        }

        // Sine easing keeps the 0..1 range but rises faster early on, so 0.5 becomes about 0.71.
        blendToLookAtOpponent = Mathf.Sin(blendToLookAtOpponent * Mathf.PI * 0.5f);
        yAngle = Mathf.LerpAngle(yAngle, targetYAngle, CameraTuning.Instance.STREET_ROTATION_DAMPING * Time.deltaTime);

        Quaternion currentRotation = Quaternion.Euler(0.0f, yAngle, 0.0f);

        if (_playerCollisionController != null && _playerCollisionController.Jumping)
        {
            // Vertical speed over 25, clamped to 0..1. Rising puts the camera lower over the car
            // and falling puts it higher. A fall at 12.5 m/s gives 0.5, so the height is the car's
            // y + 1.5.
            float jumpHeight = Mathf.Clamp01(Mathf.Abs(_playerCollisionController.GetComponent<Rigidbody>().velocity.y / 25.0f));

            if (_playerCollisionController.GetComponent<Rigidbody>().velocity.y > 0.0f)
            {
                //we are going up
                targetHeight = _playerCollisionController.transform.position.y + 1.0f - (jumpHeight * 0.5f);
            }
            else
            {
                //we are going down
                targetHeight = _playerCollisionController.transform.position.y + 1.0f + (jumpHeight * 1.0f);
            }

            currentHeight = Mathf.Lerp(currentHeight, targetHeight + cameraLift, CameraTuning.Instance.STREET_JUMP_HEIGHT_DAMPING * Time.deltaTime);
        }
        else
        {
            // Only grounded driving clamps the height between the minimum (plus lift) and the
            // maximum above the car. Jumps use their own damping without a clamp.
            currentHeight = Mathf.Lerp(currentHeight, targetHeight + cameraLift, CameraTuning.Instance.STREET_HEIGHT_DAMPING * Time.deltaTime);
            currentHeight = Mathf.Clamp(currentHeight, _target.transform.position.y + CameraTuning.Instance.STREET_MINIMUM_HEIGHT_ABOVE_CAR + cameraLift, _target.transform.position.y + CameraTuning.Instance.STREET_MAXIMUM_HEIGHT_ABOVE_CAR);
        }

        float currentVelocity = 0.0f;

        // Extra distance added as your car drives, but doesn't only depend on speed but on accelleration which is heavily depended on gear ratio
        if (RaceManager.Instance.PlayerCarGameObject != null)
        {
            Rigidbody playerRigidbody = RaceManager.Instance.PlayerCarGameObject.GetComponent<Rigidbody>();

            if (playerRigidbody != null)
            {
                currentVelocity = playerRigidbody.velocity.magnitude;

                // This is the change in speed per frame, not per second. Speeding up adds 0.5
                // units per second, slowing by more than 0.05 per frame removes 2 per second, and
                // the total stays within 0..0.5.
                float accelerationSinceLastFrame = currentVelocity - _lastVelocity;
                
                if (accelerationSinceLastFrame > 0.0f)
                {
                    _distanceToAdd += Time.deltaTime * 0.5f;
                }
                else if (accelerationSinceLastFrame < -0.05f)
                {
                    _distanceToAdd += -Time.deltaTime * 2.0f;
                }

                // Some clamping so we aren't adding a crazy number of meters.
                _distanceToAdd = Mathf.Clamp(_distanceToAdd, 0.0f, 0.5f);

                // While airborne, each frame adds clamp01(timer²) × maximum, so the pull-out grows
                // faster the longer the fall lasts. The line after clamps it to the maximum. On
                // the ground it eases back toward 0.
                if (_playerCollisionController != null && !_playerCollisionController.Grounded)
                {
                    _fallTimer += Time.deltaTime * CameraTuning.Instance.STREET_FALL_PULL_OUT_DISTANCE_MULTIPLIER;
                    _fallingDistanceToAdd += Mathf.Clamp01(Mathf.Pow(_fallTimer, 2.0f)) * CameraTuning.Instance.STREET_FALL_PULL_OUT_DISTANCE_MAXIMUM;
                }
                else
                {
                    _fallTimer = 0.0f;
                    _fallingDistanceToAdd = Mathf.Lerp(_fallingDistanceToAdd, 0.0f, Time.deltaTime * CameraTuning.Instance.STREET_POSITION_DAMPING);
                }

                _fallingDistanceToAdd = Mathf.Clamp(_fallingDistanceToAdd, 0.0f, CameraTuning.Instance.STREET_FALL_PULL_OUT_DISTANCE_MAXIMUM);                
            }
        }

        if (_inControl)
        {
            // Computes this frame's ideal pose before it is copied to the camera below.
            SetIdealCameraPosition(currentRotation, currentHeight);

            // Skips the FOV easing for exactly one frame after an instant return, then clears the
            // flag.
            if (!_updateFOVInOneFrame)
            {
                if (!_pushingFOV && _nitrousBlend <= 0.02f)
                {
                    FOV = Mathf.Lerp(FOV, CameraTuning.Instance.STREET_DEFAULT_FOV, Time.deltaTime);
                }
            }
            else
            {
                _updateFOVInOneFrame = false;
            }

            // Moves the camera back along the ideal transform's facing by up to 2 units as the
            // opponent blend rises, which widens the shot when the cars are side by side.
            Vector3 targetCameraPosition = _idealCameraPosition.TransformPoint(new Vector3(0.0f, 0.0f, -blendToLookAtOpponent * distanceForward));
            Quaternion targetCameraRotation = _idealCameraPosition.rotation;

            if (blendToLookAtOpponent > 0.0f)
            {
                Quaternion oldRot = _idealCameraPosition.rotation;
                //we save the current look at and rotation, because we dont want the looking at to affect the calculations for the positioning of the camera, so we need to save, look at, grab the look at rotation, then revert back.
                if (RaceManager.Instance.LocalAiDriver != null && _opponentAiDriver != null)
                {
                    // The look target mixes the player and opponent positions by the focus bias,
                    // plus 5 units along the player's spline forward.
                    _idealCameraPosition.LookAt(RaceManager.Instance.LocalAiDriver.transform.position * CameraTuning.Instance.STREET_FOCUS_ON_PLAYER_BIAS + _opponentAiDriver.transform.position * (1.0f - CameraTuning.Instance.STREET_FOCUS_ON_PLAYER_BIAS) + RaceManager.Instance.LocalAiDriver.ActualSplineTimeForward * 5.0f);
                }
                Quaternion lookedAt = _idealCameraPosition.rotation; 
                _idealCameraPosition.rotation = oldRot;

                targetCameraRotation = Quaternion.Slerp(oldRot, lookedAt, blendToLookAtOpponent);
            }

            // The camera copies the ideal pose directly, because all smoothing was done on the
            // ideal transform.
            transform.position = targetCameraPosition;
            transform.rotation = targetCameraRotation;
        }

        if (_carJustLanded)
        {
            _onCarLandedTimer += Time.deltaTime;

            // Shake's vertical offset is removed before comparing and added back after, so the
            // landing floor applies to the unshaken height and the shake still shows.
            float cameraYPos = transform.position.y - EBCameraShakeManager.Instance.CameraShakePositionOffset.y;

            if (_onCarLandedTimer < 1.0f && cameraYPos < _landingMinimumCameraHeight)
            {
                float newCameraYPosition = _landingMinimumCameraHeight + EBCameraShakeManager.Instance.CameraShakePositionOffset.y;
                transform.position = new Vector3(transform.position.x, newCameraYPosition, transform.position.z);
            }
            else if (_onCarLandedTimer > 1.0f)
            {
                _carJustLanded = false;
            }
        }

    // Kept for the next frame's speed-change test. It stays 0 when no player rigidbody was found.
    _lastVelocity = currentVelocity;
  }

    /// <summary>
    /// Casts straight down from the camera against the "ground" layer only. A hit sets a floor 0.5
    /// units above the ground and opens a one-second window. No hit leaves the landing clamp off.
    /// </summary>
    private void OnCarLanded(float velocity, GameObject obj)
    {
        RaycastHit hit;

        if (Physics.Raycast(transform.position, Vector3.down, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("ground")))
        {
            _landingMinimumCameraHeight = hit.point.y + 0.5f;
            _onCarLandedTimer = 0.0f;
            _carJustLanded = true;
        }
    }

    /// <summary>
    /// Before the start, it only records the camera's pose relative to the car and a look-at point.
    /// After the start, it places the camera behind and above the car's DriftPivot child and aims
    /// ahead of it, with roll from the engine. Nothing happens until that pivot exists.
    /// </summary>
    private void UpdateDriftCamera()
    {
        if (RaceManager.Instance.PlayerFinishedRace || _playerCarEngine == null)
        {
            return;
        }

        if (RaceManager.Instance.RaceNotStarted)
        {
            _lastLocalPosition = _playerCarEngine.transform.InverseTransformPoint(transform.position);
            _lookAtPosition = transform.position + transform.forward * CameraTuning.Instance.DRIFT_LOOK_AT_POINT_DISTANCE_AHEAD_OF_PLAYER;

            return;
        }

        if (_driftPivot == null)
        {
            _driftPivot = EB.Util.GetObjectExactMatch(_playerCarEngine.gameObject, "DriftPivot");

            if (_driftPivot == null)
            {
                return;
            }
        }

        // Eases toward the nitrous drift FOV while NOS is in use and toward the normal drift FOV
        // otherwise.
        TargetFOV = Mathf.Lerp(TargetFOV, _playerCarEngine.CarNOS.UsingNOS ? CameraTuning.Instance.TARGET_DRIFT_NITROUS_FOV : CameraTuning.Instance.TARGET_DRIFT_FOV, Time.deltaTime * 2);
        FOV = TargetFOV;

        Vector3 forward = _playerCarEngine.transform.forward;
        Vector3 offsetToUse = DebugSettings.DriftShowLines ? CameraTuning.Instance.DRIFT_POSITION_OFFSET_LINES : CameraTuning.Instance.DRIFT_POSITION_OFFSET;
        float dist = DebugSettings.DriftShowLines ? CameraTuning.Instance.DRIFT_LOOK_AT_POINT_DISTANCE_AHEAD_OF_PLAYER_LINES : CameraTuning.Instance.DRIFT_LOOK_AT_POINT_DISTANCE_AHEAD_OF_PLAYER;

        // Offset z is taken along the car's forward and offset y along world up. The debug-lines
        // setting swaps in its own offset and look-ahead distance.
        transform.position = _driftPivot.transform.position - forward * offsetToUse.z + Vector3.up * offsetToUse.y;
        transform.LookAt(_driftPivot.transform.position + forward * dist);
        transform.localEulerAngles += new Vector3(0.0f, 0.0f, _playerCarEngine.RollExaggerationAmount * CameraTuning.Instance.DRIFT_ROLL_MULTIPLIER);
    }

    //only used currently for debugging (when game playing cameras are tested with free cams on)
    private void OnDrawGizmos()
    {
        // Green marks the ideal position and white marks the camera's actual position, so any lag
        // between them is visible.
        if (_idealCameraPosition != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(_idealCameraPosition.transform.position, 0.5f);
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(transform.position, 0.5f);
        }
    }

    /// <summary>
    /// Puts the ideal transform behind the target along currentRotation's forward at the summed
    /// distance and the given height. It aims ahead along the spline, then eases pitch and yaw from
    /// last frame and adds a roll from the turn angle. It assumes the player collision controller
    /// and local AI driver are set.
    /// </summary>
    private void SetIdealCameraPosition(Quaternion currentRotation, float currentHeight)
    {
        if (_idealCameraPosition == null)
        {
            return;
        }

        _idealCameraPosition.position = _target.transform.position;
        _idealCameraPosition.position -= currentRotation * Vector3.forward * (DistanceToUse + _distanceToAdd + _fallingDistanceToAdd);
        _idealCameraPosition.position = new Vector3(_idealCameraPosition.position.x, currentHeight, _idealCameraPosition.position.z);

        // These angles are read before LookAt, so the easing runs from last frame's aim toward the
        // new one.
        float wholeXAngle = _idealCameraPosition.eulerAngles.x;
        float wholeYAngle = _idealCameraPosition.eulerAngles.y;

        if (!_playerCollisionController.Jumping)
        {
            _idealCameraPosition.LookAt(_target.transform.position + (_aiDriver.ActualSplineTimeForward * CameraTuning.Instance.STREET_LOOK_AT_OFFSET.z) + Vector3.up * CameraTuning.Instance.STREET_LOOK_AT_OFFSET.y);
        }
        else
        {
            _idealCameraPosition.LookAt(_target.transform.position + (_aiDriver.ActualSplineTimeForward * CameraTuning.Instance.STREET_JUMP_LOOK_AT_OFFSET.z) + Vector3.up * CameraTuning.Instance.STREET_JUMP_LOOK_AT_OFFSET.y);
        }

        float targetXAngle = _idealCameraPosition.eulerAngles.x;
        float targetYAngle = _idealCameraPosition.eulerAngles.y;

        // Slerp at first codependently, we will then derive a z angle that will mimic the stock car z angle on a spline and lerp rotation towards that.
        // this will cause the camera to seem somewhat dynamic during turns.
        float slerpXAngle = Mathf.LerpAngle(wholeXAngle, targetXAngle, Time.deltaTime * CameraTuning.Instance.STREET_ROTATION_DAMPING);
        float slerpYAngle = Mathf.LerpAngle(wholeYAngle, targetYAngle, Time.deltaTime * CameraTuning.Instance.STREET_ROTATION_DAMPING);

        if (_aiDriver.CurrentAiSpline != null)
        {
            // The turn angle is clamped to ±5 before scaling. A turn angle of 2 with a max roll of
            // 1.5 gives a target roll of 3 degrees, and the roll is left unchanged when no spline
            // exists.
            _zAngle = Mathf.Lerp(_zAngle, Mathf.Clamp(_aiDriver.GetTurnAngle, -5f, 5f) * CameraTuning.Instance.STREET_MAX_ROLL_ANGLE, Time.deltaTime * CameraTuning.Instance.STREET_ROTATION_DAMPING);
        }

        _idealCameraPosition.eulerAngles = new Vector3(slerpXAngle, slerpYAngle, _zAngle);
    }

    #region Nitrous Features

    // Based on what the nitrous blend is, determine how far from the target we need to be.
    private float DistanceToUse
    {
        get
        {
            if (_nitrousBlend > 0.0f)
            {
                float dist = Mathf.Lerp(CameraTuning.Instance.STREET_DISTANCE_FROM_CAR, CameraTuning.Instance.STREET_NITROUS_DISTANCE_FROM_CAR, _nitrousBlend);
                return dist;
            }

            return CameraTuning.Instance.STREET_DISTANCE_FROM_CAR;
        }
    }

    /// <summary>
    /// Called with elapsed and total nitrous time. The blend rises on a quarter sine during the
    /// fade-in and holds at 1. It then falls on a quarter sine in the fade-out. With a fade-in of
    /// 0.2, a time fraction of 0.1 gives sin(π/4) ≈ 0.71. Shorter bursts are scaled down, so half
    /// the full duration gives half the strength.
    /// </summary>
    private void OnUseNitrous(float currentDuration, float totalDuration)
    {
        float timeScale = currentDuration / totalDuration;

        if (timeScale < CameraTuning.Instance.STREET_NITROUS_EFFECT_FADE_IN)
        {
            _nitrousBlend = Mathf.Sin(timeScale * (0.5f / CameraTuning.Instance.STREET_NITROUS_EFFECT_FADE_IN) * Mathf.PI);
        }
        else if (timeScale < 1.0f - CameraTuning.Instance.STREET_NITROUS_EFFECT_FADE_OUT)
        {
            _nitrousBlend = 1.0f;
        }
        else
        {
            _nitrousBlend = 1.0f - Mathf.Sin((timeScale - (1.0f - CameraTuning.Instance.STREET_NITROUS_EFFECT_FADE_OUT)) * (0.5f / CameraTuning.Instance.STREET_NITROUS_EFFECT_FADE_OUT) * Mathf.PI);
        }

        _nitrousBlend *= totalDuration / _playerCarEngine.CarNOS.TotalNosDuration;

        // Street and drift FOV follow the blend directly. Drag reads the blend in its own update
        // instead.
        if (CurrentCameraMode == CameraMode.STREET_RACE)
        {
            FOV = Mathf.Lerp(CameraTuning.Instance.STREET_DEFAULT_FOV, CameraTuning.Instance.STREET_NITROUS_FOV, _nitrousBlend);
        }
        else if (CurrentCameraMode == CameraMode.DRIFT)
        {
            FOV = Mathf.Lerp(CameraTuning.Instance.TARGET_DRIFT_FOV, CameraTuning.Instance.TARGET_DRIFT_NITROUS_FOV, _nitrousBlend);
        }
    }
    #endregion

    #region FOV Shift
    /// <summary>
    /// Ignores AI shifts, shifts while NOS is in use, a finished race, a push already running and
    /// an inactive GameObject, where a coroutine cannot start. Otherwise it starts the push by
    /// name.
    /// </summary>
    private void OnShiftUp(bool isAI)
    {
        if (_playerCarEngine == null || _playerCarEngine.CarNOS == null)
        {
            return;
        }

        if (_playerCarEngine.CarNOS.UsingNOS || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
            return;
        }

        if (!isAI)
        {
            if (!_pushingFOV && gameObject.activeSelf)
            {
                _stopCoroutine = false;
                StartCoroutine("ShiftUpFOVPush");
            }
        }
    }

    /// <summary>
    /// Narrows the FOV by the push amount over half the push duration, then widens it back over the
    /// other half. With a baseline of 65, an amount of 5 and a duration of 0.4, the FOV reaches 60
    /// at 0.2 s and 65 at 0.4 s. A stop request skips the remaining loops but still restores the
    /// baseline.
    /// </summary>
    private IEnumerator ShiftUpFOVPush()
    {
        _pushingFOV = true;

        // The baseline is captured once, so both halves and the final restore return to the same
        // value.
        float _originalFOV = TargetFOV;
        float timer = 0.0f;

        while (timer < CameraTuning.Instance.SHIFTING_FOV_PUSH_DURATION * 0.5f && !_stopCoroutine)
        {
            // Nitrous takes over the FOV. Leaving here clears _pushingFOV, so default easing and
            // later pushes can run again.
            if (_playerCarEngine.CarNOS.UsingNOS)
            {
                _pushingFOV = false;
                yield break;
            }

            timer += Time.deltaTime;
            float progress = EZAnimation.sinusInOut(timer, 0f, 1f, CameraTuning.Instance.SHIFTING_FOV_PUSH_DURATION * 0.5f);
            FOV = Mathf.Lerp(_originalFOV, _originalFOV - CameraTuning.Instance.SHIFTING_FOV_PUSH_AMOUNT, progress);
            // Yields once per frame, so each step adds that frame's deltaTime.
            yield return new WaitForEndOfFrame();
        }

        timer = 0.0f;

        while (timer < CameraTuning.Instance.SHIFTING_FOV_PUSH_DURATION * 0.5f && !_stopCoroutine)
        {
            if (_playerCarEngine.CarNOS.UsingNOS)
            {
                _pushingFOV = false;
                yield break;
            }

            timer += Time.deltaTime;
            float progress = EZAnimation.sinusInOut(timer, 0f, 1f, CameraTuning.Instance.SHIFTING_FOV_PUSH_DURATION * 0.5f);
            FOV = Mathf.Lerp(_originalFOV - CameraTuning.Instance.SHIFTING_FOV_PUSH_AMOUNT, _originalFOV, progress);
            yield return new WaitForEndOfFrame();
        }

        // Sets the exact baseline, since the eased loop can end a little short of it.
        TargetFOV = _originalFOV;
        FOV = TargetFOV;

        _pushingFOV = false;
        _stopCoroutine = false;
    }
    #endregion
}
