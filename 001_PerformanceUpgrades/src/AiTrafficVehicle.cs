/*
 * Moves one traffic car along AI splines during a race. Each frame, Update advances a normalized
 * spline time using a speed derived from the player's engine speed. It then places the car through
 * SetPositionRotation, takes lane and spline exits from the traffic manager's sorted exit list,
 * and can respawn the car further ahead once the player has left it behind. A collision with the
 * player, an AI opponent or other traffic puts the car into a crashed state with a live Rigidbody,
 * particles and sequence events, and UnCrash reverses that state before the car is reused.
 * Initialize(TrafficManager, bool) must run with a spline already assigned, because Update moves
 * nothing until _initialized is set. Police and blockade cars reuse the same object, adding
 * lane-change behaviors and a skid toward a blockade pose.
 */
using System.Collections.Generic;
using System.Collections;
using System;

/// <summary>
/// Unity calls Update, OnCollisionEnter, OnCollisionStay and the visibility callbacks on this
/// component. Everything else happens through the public methods, which callers use to initialize,
/// place, respawn, crash and disable the car.
/// </summary>
public class AiTrafficVehicle : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// This distance is used in two ways. SetSpline converts it into a spline-time span for
    /// enabling the collider near the opponent, and UpdateBlockadeCar compares it directly with the
    /// straight-line distance to the player before turning physics on.
    /// </summary>
    private const float MAX_DISTANCE_TO_ACTIVATE_COLLIDER = 20f;
    [UnityEngine.HideInInspector]
    public int Direction = 1;
    [UnityEngine.HideInInspector]
    public float MinSpeedInKMH = 20f;
    [UnityEngine.HideInInspector]
    public float MaxSpeedInKMH = 70f;
    [UnityEngine.HideInInspector]
    public float MaxPercentOfPlayerSpeed = 0.5f;
    [UnityEngine.HideInInspector]
    public float Mass = 100f;
    [UnityEngine.HideInInspector]
    public float AngularDrag = 0.05f;
    [UnityEngine.HideInInspector]
    public bool Loop = true;

    [UnityEngine.HideInInspector]
    public float CurrentSpeed;

    [UnityEngine.HideInInspector]
    public float Drag;

    [UnityEngine.HideInInspector]
    public int lane;
    [UnityEngine.HideInInspector]
    public int previousLane;
    [UnityEngine.HideInInspector]
    public AiDriver _playerAiDriver;
    [UnityEngine.HideInInspector]
    public AiDriver _opponentAiDriver;
    [UnityEngine.HideInInspector]
    public CarEngine _playerCarEngine;
    [UnityEngine.HideInInspector]
    public AiRubberBand _aiRubberBand;
    [UnityEngine.HideInInspector]
    public AiSpline _mainSpline;

    /// <summary>
    /// Set when the player comes within the PIP distance while passing. It is read once the player
    /// has moved far enough ahead to decide whether to count a close pass.
    /// </summary>
    private bool _shouldAwardPIP = false;
    /// <summary>
    /// Smallest player distance seen during the current pass. Reposition resets it to 100 when the
    /// car respawns.
    /// </summary>
    private float _closestDistanceToPlayer = 100f;

    /// <summary>
    /// Sampled on the current spline and lane at _currentTime each frame. It is the target end
    /// point of a lane-change blend.
    /// </summary>
    private UnityEngine.Vector3 currentPosition;
    private UnityEngine.Vector3 currentForward;
    /// <summary>
    /// Sampled on the previous spline only when it differs from the current one.
    /// </summary>
    private UnityEngine.Vector3 previousPosition;
    private UnityEngine.Vector3 previousForward;

    /// <summary>
    /// When true, Update recomputes the m/s limits every frame, so edits to the km/h fields take
    /// effect while running.
    /// </summary>
    public bool _allowLiveTuning;

    /// <summary>
    /// Normalized progress along _spline, kept between 0 and 1 by the CurrentTime setter.
    /// </summary>
    private float _currentTime;

    /// <summary>
    /// Progress along _previousAiSpline. It has no clamp and can pass 1, which SetPositionRotation
    /// checks before sampling that spline.
    /// </summary>
    private float _previousTime;

    /// <summary>
    /// Cached result of StopSpawningTime; 0 means it has not been computed yet.
    /// </summary>
    private float _stopSpawningTime = 0;

    public float CurrentTime
    {
        get { return _currentTime; }
        // Clamping keeps the car on the spline. For example, a step that would reach 1.03 stops at
        // 1, so the car waits at the spline end instead of running past it.
        set { _currentTime = UnityEngine.Mathf.Clamp01(value); }
    }

    public float PreviousTime
    {
        get { return _previousTime; }
        set { _previousTime = value; }
    }

    public event EB.Action<bool> OnTrafficCarPassed;

    public UnityEngine.GameObject _brakeLightLeft;
    public UnityEngine.GameObject _brakeLightRight;

    /// <summary>
    /// NONE means the car is driving on its spline. The other two values record what caused the
    /// first crash. Hits from other traffic, and calls to Crash() with no type yet, are stored as
    /// HIT_OPPONENT.
    /// </summary>
    public enum CRASH_TYPE
    {
        NONE,
        HIT_PLAYER,
        HIT_OPPONENT
    }
    public bool IsCrashed { get { return _crashType != CRASH_TYPE.NONE; } }

    public bool IsPoliceCar 
    { 
        get { return _isPoliceCar; } 
        set { _isPoliceCar = true; } 
    }
    /// <summary>
    /// Update reads this behavior to decide police lane changes. SetNewBehavior overwrites it on
    /// initialization and on each respawn.
    /// </summary>
    public PoliceCarBehavior CurrentPoliceCarBehavior 
    { 
        get { return _behavior; } 
        set { _behavior = value; } 
    }

    private float _minSpeedInMPS = 0f;
    private float _maxSpeedInMPS = 0f;
    /// <summary>
    /// Update only drives the car while this is true. Initialize and UnCrash set it; Disable and an
    /// out-of-range Reposition clear it.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// Pairs a body material with the color that NewColor gives to the car's "debris" particle
    /// children.
    /// </summary>
    [System.Serializable]
    public class VehicleMaterial
    {
        public UnityEngine.Material _material;
        public UnityEngine.Color _debrisColor;
    }
    /// <summary>
    /// NewColor picks one entry at random each time a civilian car is reset or respawned.
    /// </summary>
    public VehicleMaterial[] VehicleMaterials;
    /// <summary>
    /// UseProperMesh chooses which of these two renderers is shown. The skinned one is used only
    /// when DebugSettings.TrafficCarsUseSkinnedMeshes is on and a skinned mesh is assigned.
    /// </summary>
    public UnityEngine.MeshRenderer BodyMesh;
    public UnityEngine.SkinnedMeshRenderer BodySkinnedMesh;
    
    /// <summary>
    /// Rest local positions of the deform bones, captured once by SetupCollisionPoints. DeformMesh
    /// offsets bones from these values and ResetMesh restores them. A bone listed twice in _bones
    /// makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<UnityEngine.GameObject, UnityEngine.Vector3> _originalBonePositions = new Dictionary<UnityEngine.GameObject, UnityEngine.Vector3>();
    public UnityEngine.GameObject[] _bones;
    private bool _isSkinned = false;

    /// <summary>
    /// Makes sure SetupCollisionPoints fills the bone dictionary only once across repeated
    /// initializations.
    /// </summary>
    private bool _collisionPointsSetup = false;

    private TrafficManager _trafficManager;
    /// <summary>
    /// Falls back to the track generator's manager when no manager is assigned. Most internal code
    /// reads the _trafficManager field directly, which Initialize(TrafficManager, bool) sets.
    /// </summary>
    public TrafficManager TrafficManager
    {
        get
        {
            if (_trafficManager == null)
            {
                _trafficManager = TrackGenerator.Instance._trafficManager;
            }
            return _trafficManager;
        }

        set
        {
            _trafficManager = value;
        }
    }

    public AiSpline Spline
    {
        get { return _spline; }
        set { _spline = value; }
    }

    /// <summary>
    /// Updated by the visibility callbacks and by UnCrash.
    /// </summary>
    private bool _visible = false;

    private float _lastYAngle = 0;

    private float _timeToAdd;

    /// <summary>
    /// Length of the previous spline. It converts speed into a time step so that PreviousTime keeps
    /// moving at world speed.
    /// </summary>
    private float _previousSplineLength;

    private CRASH_TYPE _crashType = CRASH_TYPE.NONE;
    /// <summary>
    /// Set once the player is far enough past this car, so the close-pass or cop-avoid reward is
    /// counted only once per pass. Respawning or a crash caused by the player clears it.
    /// </summary>
    private bool _passedByPlayer = false;

    private UnityEngine.GameObject _shadow;
    private UnityEngine.GameObject _headlight;

    /// <summary>
    /// Seconds left in the current one-time impact effect, starting from the particle duration. The
    /// countdown only runs while the car is crashed, and it is cleared once the player is 10 units
    /// past the car.
    /// </summary>
    private float _timeUntilOneTimeParticleAnimEnds = 0;
    private PARTICLE_EMISSION_STATUS _oneTimeParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
    private PARTICLE_EMISSION_STATUS _continuousParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
    /// <summary>
    /// Holds one list per COLLISION_DIRECTION, indexed by the enum value: LEFT 0, RIGHT 1, REAR 2,
    /// FRONT 3. Element 0 of each list is the pooled parent system and the emitting children follow
    /// it. Initialize() must add the four lists before InitializeCollisionParticles indexes into
    /// them.
    /// </summary>
    private List<List<UnityEngine.ParticleSystem>> _sideImpactOneTimeParticles = new List<List<UnityEngine.ParticleSystem>>();

    /// <summary>
    /// The ground-scrape effect, with the same layout: the parent first, then its emitting
    /// children.
    /// </summary>
    private List<UnityEngine.ParticleSystem> _continuousImpactParticles = new List<UnityEngine.ParticleSystem>();

    /// <summary>
    /// Seconds the continuous effect keeps emitting and facing the camera. Each crash contact
    /// resets it to _particleLifetime, and Update turns emission off when it reaches zero.
    /// </summary>
    private float _emittingContinuousParticleTimer = 1f;
    public float _particleLifetime = .25f;

    /// <summary>
    /// Time since the last counted hit. It grows in Update only while the car is crashed, and it
    /// must exceed TIME_UNTIL_TRAFFIC_SECOND_COLLISION before most secondary-hit events fire.
    /// </summary>
    private float _timeSinceCrashInitialImpact = 0f;
    /// <summary>
    /// While this is false, Update limits the crashed car's pitch and roll. A second hit lets the
    /// car tumble freely.
    /// </summary>
    private bool _hasBeenHitTwice = false;

    /// <summary>
    /// Velocity measured by finite difference in SetPositionRotation. OnCollisionEnter uses it as
    /// the car's speed just before impact.
    /// </summary>
    private UnityEngine.Vector3 _lastVelocity = UnityEngine.Vector3.zero;
    private UnityEngine.Renderer[] _headlightFlares;

    private UnityEngine.Renderer[] _tailLights;
    private UnityEngine.Renderer _carRenderer;

    private AiSpline _spline;
    private AiSpline _previousAiSpline;
    public float WheelDiameter = .74f;

    /// <summary>
    /// Set by ChangeLane. While true, SetPositionRotation blends between lanes instead of following
    /// one lane.
    /// </summary>
    private bool _changingLanes = false;
    /// <summary>
    /// Runs from 0 to 1 over a single lane change.
    /// </summary>
    private float _changingLanesProgress = 0f;

    /// <summary>
    /// Lane-change progress per second at minimum speed, plus the extra progress per second added
    /// at maximum speed. Initialize() computes both.
    /// </summary>
    private float _minimumLaneChangeProgressToAdd;
    private float _maximumAddedLaneChangeProgressToAdd;

    /// <summary>
    /// Stays 100 until SetSpline or Initialize reads the real spline length.
    /// </summary>
    private float _splineLength = 100f;

    /// <summary>
    /// Lane last used on the main spline, updated whenever the car is placed on it.
    /// </summary>
    private int _previousMainSplineLane = 0;
    /// <summary>
    /// Set when the car takes an exit marked lastTrafficSpline. After that, passing the car no
    /// longer respawns it.
    /// </summary>
    private bool _isLastSpline = false;
    /// <summary>
    /// Once set, ChangeSplineIfNeeded returns without looking at any exit.
    /// </summary>
    private bool _noMoreExits = false;

    /// <summary>
    /// MAX_DISTANCE_TO_ACTIVATE_COLLIDER converted to a span of time on the current spline. It is
    /// recomputed in SetSpline, because the same distance is a different time span on each spline.
    /// </summary>
    private float maxSplineTimeDistanceToActivateCollider;
    public float multiplier = 1f;

    private UnityEngine.Vector3 _lastPosition;
    /// <summary>
    /// Start point of a lane-change blend. When PreviousTime has run past the end of the previous
    /// spline, this point is moved forward by dead reckoning.
    /// </summary>
    private UnityEngine.Vector3 _positionFromPrevious;

    /// <summary>
    /// All setup happens in the Initialize coroutines; the constructor does nothing.
    /// </summary>
    public AiTrafficVehicle()
    {
    }

    /// <summary>
    /// Starts five particle-loading coroutines and counts them down through their callbacks. Every
    /// callback stops the effect, and the side, rear and front callbacks also disable emission, so
    /// each effect stays idle until a crash. CreateNewParticle contains no yield return, so each
    /// coroutine finishes inside StartCoroutine and its callback has already fired. The counter is
    /// therefore normally zero by the time the wait loop is reached.
    /// </summary>
    private IEnumerator InitializeCollisionParticles()
    {
        // this is for loading, to keep track of how many particles have been initialized
        int totalParticlesLoading = 0;

        // Impact right side light
        ++totalParticlesLoading;
        // The right-side effect goes into list 1, 0.8 units to the right of centre, stretched six
        // times along its local y.
        StartCoroutine(CreateNewParticle("fx_p_impact_side_NPC", this.gameObject, "fx_p_impact_side_right", this._sideImpactOneTimeParticles[1], new UnityEngine.Vector3(.8f, .5f, 0f), new UnityEngine.Vector3(0f, 90f, 90f), new UnityEngine.Vector3(1f, 6f, 1f), () => { StopParticles(this._sideImpactOneTimeParticles[1]); ToggleEnableParticleEmission(this._sideImpactOneTimeParticles[1], false); --totalParticlesLoading; }));

        // Impact left side light
        ++totalParticlesLoading;
        // The left-side effect goes into list 0, mirrored to -0.8 on x with opposite rotations.
        StartCoroutine(CreateNewParticle("fx_p_impact_side_NPC", this.gameObject, "fx_p_impact_side_left", this._sideImpactOneTimeParticles[0], new UnityEngine.Vector3(-.8f, .5f, 0f), new UnityEngine.Vector3(0f, -90f, -90f), new UnityEngine.Vector3(1f, 6f, 1f), () => { StopParticles(this._sideImpactOneTimeParticles[0]); ToggleEnableParticleEmission(this._sideImpactOneTimeParticles[0], false); --totalParticlesLoading; }));

        // Impact rear
        ++totalParticlesLoading;
        // The rear effect goes into list 2, 2.04 units behind the car's origin.
        StartCoroutine(CreateNewParticle("fx_p_impact_behind_NPC", this.gameObject, "fx_p_impact_behind", _sideImpactOneTimeParticles[2], new UnityEngine.Vector3(0f, .5f, -2.04f), new UnityEngine.Vector3(-14.09f, 0f, 90f), UnityEngine.Vector3.one, () => { StopParticles(this._sideImpactOneTimeParticles[2]); ToggleEnableParticleEmission(this._sideImpactOneTimeParticles[2], false); --totalParticlesLoading; }));

        // Impact front
        ++totalParticlesLoading;
        // The front effect goes into list 3, 2.3 units ahead of the car's origin.
        StartCoroutine(CreateNewParticle("fx_p_impact_front_NPC", this.gameObject, "fx_p_impact_front", this._sideImpactOneTimeParticles[3], new UnityEngine.Vector3(0f, .5f, 2.3f), new UnityEngine.Vector3(-90f, -90f, 0f), UnityEngine.Vector3.one, () => { StopParticles(this._sideImpactOneTimeParticles[3]); ToggleEnableParticleEmission(this._sideImpactOneTimeParticles[3], false); --totalParticlesLoading; }));

        // Impact ground
        ++totalParticlesLoading;
        // The ground effect's callback only stops it. ResetVisuals disables its emission
        // afterwards, when Initialize(TrafficManager, bool) runs.
        StartCoroutine(CreateNewParticle("fx_p_impact_ground_NPC", this.gameObject, "fx_p_impact_ground", this._continuousImpactParticles, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, UnityEngine.Vector3.one, () => { StopParticles(this._continuousImpactParticles); --totalParticlesLoading; }));

        // Waits one frame at a time until every callback has decremented the counter. This lets
        // Initialize() yield on the whole batch.
        while (totalParticlesLoading != 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Takes a pooled effect instance, parents it under the locator, and appends it to
    /// particleList. The parent comes first, then every child that currently emits.
    /// GetComponentsInChildren also returns the parent itself, so an emitting parent appears twice;
    /// index 0 is still the parent in either case. The callback runs on both the failure path and
    /// the success path, so the loading counter always completes.
    /// </summary>
    private IEnumerator CreateNewParticle(string particleAssetName, UnityEngine.GameObject locator, string ParticleGameObjName, List<UnityEngine.ParticleSystem> particleList, UnityEngine.Vector3 localPosition, UnityEngine.Vector3 localEulerAngles, UnityEngine.Vector3 localScale, EB.Action callback = null)
    {
        FxPoolManager.FxData fxData = null;
        // Locks on the pool singleton while taking an instance from it.
        lock (FxPoolManager.Instance)
        {
            fxData = FxPoolManager.Instance.GetFxInstance(particleAssetName);
        }

        // An instance missing from the pool is logged and skipped. The callback still runs so the
        // loader is not left waiting.
        if (fxData.Instance == null)
        {
            EB.Debug.LogError("Requested asset is null: " + particleAssetName);
            if (callback != null)
                callback();
            yield break;
        }

        // Snaps the instance to the locator in world space. The local values set after reparenting
        // then replace this placement.
        fxData.Instance.transform.position = locator.transform.position;
        fxData.Instance.transform.rotation = locator.transform.rotation;

        UnityEngine.ParticleSystem newParentParticle = fxData.ParticleSystemComponent;
        newParentParticle.transform.parent = locator.transform;
        newParentParticle.name = ParticleGameObjName;
        particleList.Add(newParentParticle);

        // These values are relative to the locator, because the system is parented to the locator
        // by this point.
        newParentParticle.transform.localPosition = localPosition;
        newParentParticle.transform.localEulerAngles = localEulerAngles;
        newParentParticle.transform.localScale = localScale;

        UnityEngine.ParticleSystem[] particles = newParentParticle.gameObject.GetComponentsInChildren<UnityEngine.ParticleSystem>();

        for (int i = 0; i < particles.Length; ++i)
        {
            if (particles[i].enableEmission)
            {
                particleList.Add(particles[i]);
            }
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Stops only element 0, the parent system. Unity's Stop also stops the parent's children by
    /// default. An empty list is left alone.
    /// </summary>
    private void StopParticles(List<UnityEngine.ParticleSystem> particleList)
    {
        if (particleList.Count == 0)
            return;

        if (particleList[0] != null)
            particleList[0].Stop();
    }

    /// <summary>
    /// Switches emission on every entry, skipping destroyed ones.
    /// </summary>
    private void ToggleEnableParticleEmission(List<UnityEngine.ParticleSystem> particleList, bool enabled)
    {
        for (int i = 0; i < particleList.Count; ++i)
        {
            if (particleList[i] != null)
                particleList[i].enableEmission = enabled;
        }
    }

    private bool _isPoliceCar = false;

    /// <summary>
    /// Step reached in the current police behavior: 0 means no lane change yet, 1 means one lane
    /// change done, and 2 means the second lane change of TWO_LANE_CHANGE is done.
    /// </summary>
    private int _behaviorIndex = 0;
    /// <summary>
    /// A blockade car skips spline driving: Update passes it to UpdateBlockadeCar and returns
    /// early.
    /// </summary>
    private bool _isBlockadeCar = false;
    private bool _isActiveInBlockade = false;

    /// <summary>
    /// Main-spline times at the two ends of the blockade skid, set by SetNewBlockadePosition.
    /// </summary>
    private float _blockadeOriginalSplineTime = 0;
    private float _blockadeTargetSplineTime = 0;

    /// <summary>
    /// World poses at the two ends of the blockade skid. UpdateBlockadeCar blends between them as
    /// the player gets closer.
    /// </summary>
    private UnityEngine.Vector3 _blockadeOriginalPosition = UnityEngine.Vector3.zero;
    private UnityEngine.Vector3 _blockadeOriginalEulerAngles = UnityEngine.Vector3.zero;
    private UnityEngine.Vector3 _blockadeTargetPosition = UnityEngine.Vector3.zero;
    private UnityEngine.Vector3 _blockadeTargetEulerAngles = UnityEngine.Vector3.zero;

    private int _blockadeOriginalLane = 0;

    /// <summary>
    /// Marks the car as a blockade car until Disable clears the flag. isActive only shows or hides
    /// the object once the car has been initialized; before that, only the flags are stored.
    /// </summary>
    public void SetBlockadeCar(bool isActive)
    {
        _isBlockadeCar = true;
        _isActiveInBlockade = isActive;
        if (_initialized)
        {
            if (_isActiveInBlockade)
            {
                if (!gameObject.activeSelf)
                    gameObject.SetActive(true);
            }
            else
            {
                if (gameObject.activeSelf)
                    gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Moves the current spline, time and lane into the "previous" slots before storing the new
    /// ones, so that a lane change has a point to blend from. On the very first call there is no
    /// previous spline to keep. An out-of-range lane is logged and clamped: on a 3-lane spline, a
    /// setLane of 4 becomes 2.
    /// </summary>
    public void SetSpline(AiSpline spline, float time, int setLane)
    {
        if (_spline != null)
            _previousAiSpline = _spline;

        _spline = spline;
        _splineLength = _spline.SplineLength;

        if (_previousAiSpline != null)
            _previousSplineLength = _previousAiSpline.SplineLength;

        this.PreviousTime = this.CurrentTime;
        this.CurrentTime = time;
        previousLane = lane;
        lane = setLane;

        if (lane < 0 || lane > spline.Lanes.Length - 1)
        {
            EB.Debug.LogError("Lane out of bounds! Clamping!");
            lane = UnityEngine.Mathf.Clamp(lane, 0, spline.Lanes.Length - 1);
        }

        if (_spline == _mainSpline)
            _previousMainSplineLane = lane;

        // Recomputed for each spline, because a fixed world distance covers a different span of
        // normalized time on each spline.
        maxSplineTimeDistanceToActivateCollider = _spline.DistanceToTime(MAX_DISTANCE_TO_ACTIVATE_COLLIDER);
    }

    public enum PoliceCarBehavior
    {
        NONE,
        QUICK_LANE_CHANGE,
        TWO_LANE_CHANGE
    }

    private PoliceCarBehavior _behavior = PoliceCarBehavior.NONE;

    /// <summary>
    /// The values 1 to 3 match the non-zero PARTICLE_EMISSION_STATUS values. The code casts between
    /// the two enums, so these numbers must stay aligned.
    /// </summary>
    public enum OBJECT_TYPE_USING_PARTICLE
    {
        PLAYER = 1,
        OPPONENT = 2,
        ENVIRONMENT = 3
    }

    public enum PARTICLE_EMISSION_STATUS
    {
        NOT_ANIMATING = 0,
        ANIMATING_FOR_PLAYER = 1,
        ANIMATING_FOR_OPPONENT = 2,
        ANIMATING_FOR_ENVIRONMENT = 3
    }

    public PARTICLE_EMISSION_STATUS OneTimeParticleStatus
    {
        get { return _oneTimeParticleStatus; }
    }

    public PARTICLE_EMISSION_STATUS ContinuousParticleStatus
    {
        get { return _continuousParticleStatus; }
    }

    /// <summary>
    /// The order matters: each value indexes _sideImpactOneTimeParticles, and Initialize() creates
    /// one list per value in this order.
    /// </summary>
    private enum COLLISION_DIRECTION
    {
        LEFT,
        RIGHT,
        REAR,
        FRONT
    }

    /// <summary>
    /// One-time setup for a pooled car. It finds named child objects, builds the per-direction
    /// particle lists, turns the collider off, derives the speed and lane-change rates, finds the
    /// tail lights and shaders, picks a renderer and gives it its own material copy, then waits for
    /// the impact particles to load. The material copy lets the alpha changes in FadeIn affect only
    /// this car.
    /// </summary>
    private IEnumerator Initialize()
    {
        Direction = 1;

        _shadow = EB.Util.GetObjectExactMatch(this.gameObject, "Shadow");
        _headlight = EB.Util.GetObjectExactMatch(this.gameObject, "Headlight");

        // fill in left, right, behind, ahead collision points
        foreach (COLLISION_DIRECTION collisionType in Enum.GetValues(typeof(COLLISION_DIRECTION)))
        {
            _sideImpactOneTimeParticles.Add(new List<UnityEngine.ParticleSystem>());
        }
        
        _headlightFlares = EB.Util.GetObjectExactMatch(this.gameObject, "Lensflare").GetComponentsInChildren<UnityEngine.Renderer>();

        _shadow = EB.Util.GetObjectExactMatch(this.gameObject, "Shadow");
        _headlight = EB.Util.GetObjectExactMatch(this.gameObject, "Headlight");

        ToggleMeshCollider(false);

        UpdateTuningData();

        // Example: with SLOWEST_LANE_CHANGE_TIME of 2 s and FASTEST_LANE_CHANGE_TIME of 0.5 s, the
        // minimum is 0.5 progress per second and the extra amount is 2 - 0.5 = 1.5. So a lane
        // change takes 2 s at minimum speed and 0.5 s at maximum speed.
        _minimumLaneChangeProgressToAdd = 1f / GameplayTuning.Instance.SLOWEST_LANE_CHANGE_TIME;
        _maximumAddedLaneChangeProgressToAdd = 1f / GameplayTuning.Instance.FASTEST_LANE_CHANGE_TIME - _minimumLaneChangeProgressToAdd;

        // The tail-light planes are found by exact child name. FadeIn fades their material alpha
        // along with the body.
        UnityEngine.GameObject leftTailLight = EB.Util.GetObjectExactMatch(this.gameObject, "geo_plane_square_l01");
        UnityEngine.GameObject rightTailLight = EB.Util.GetObjectExactMatch(this.gameObject, "geo_plane_square_r01");

        if (leftTailLight != null)
        {
            _tailLights = new UnityEngine.Renderer[2];
            _tailLights[0] = leftTailLight.GetComponent<UnityEngine.Renderer>();
        }

        if (rightTailLight != null)
        {
            _tailLights[1] = rightTailLight.GetComponent<UnityEngine.Renderer>();
        }

        opaqueShader = UnityEngine.Shader.Find("FENNEBEX/Vehicle/TrafficOpaque");
        transparentShader = UnityEngine.Shader.Find("FENNEBEX/Vehicle/TrafficTransparent");

        // On a first run, SetupCollisionPoints has not set _isSkinned yet, so the body mesh
        // renderer is chosen here. UseProperMesh later settles the final renderer.
        if (BodySkinnedMesh != null && _isSkinned)
            _carRenderer = BodySkinnedMesh.GetComponent<UnityEngine.Renderer>();

        if (_carRenderer == null)
            _carRenderer = BodyMesh.GetComponent<UnityEngine.Renderer>();

        SetupCollisionPoints();

        UnityEngine.Material m = new UnityEngine.Material(_carRenderer.material);
        _carRenderer.material = m;

        yield return StartCoroutine(InitializeCollisionParticles());
    }

    private void SetupCollisionPoints()
    {
        if (_collisionPointsSetup)
            return;

        for (int i = 0; i < _bones.Length; ++i)
        {
            _originalBonePositions.Add(_bones[i], _bones[i].transform.localPosition);
        }

        if (DebugSettings.TrafficCarsUseSkinnedMeshes && BodySkinnedMesh != null)
            _isSkinned = true;
        else
            _isSkinned = false;

        _collisionPointsSetup = true;
    }

    /// <summary>
    /// The first call runs the full setup. Later calls on a pooled car only clear its crash state.
    /// Then the exit tracking is reset and the next exit is searched. _trafficManager must be
    /// assigned before FindNextExit, which returns null without a manager. Any Rigidbody is
    /// destroyed so the car starts on the spline without physics. The current spline becomes the
    /// main spline.
    /// </summary>
    public IEnumerator Initialize(TrafficManager tm, bool setPosition = true)
    {
        if (!_initialized)
            yield return StartCoroutine(Initialize());
        else
            UnCrash();
        _trafficManager = tm;

        _initialized = true;

        // Places the car straight at CurrentTime with no lerp, so a pooled car does not glide from
        // its old position.
        if (setPosition)
            SetPositionRotation(CurrentTime, false);
        _behaviorIndex = 0;
        _lastExitIndex = 0;
        _nextExitToHit = null;
        _lastExitUsed = null;

        _nextExitToHit = FindNextExit();

        _splineLength = _spline.SplineLength;
        _previousSplineLength = _splineLength;

        if (GetComponent<UnityEngine.Rigidbody>() != null)
            Destroy(GetComponent<UnityEngine.Rigidbody>());
        ResetVisuals();

        _mainSpline = _spline;
        _previousAiSpline = _spline;

        UseProperMesh();

        // && binds tighter than ||, so this is true for GETAWAY races, and for STREET_TO_GETAWAY
        // only in its second mode. Blockade cars keep their own behavior.
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.GETAWAY || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY && RaceManager.Instance.ModeState == RaceManager.MODE_STATE.SECOND_MODE)
        {
            if (!_isBlockadeCar)
            {
                _isPoliceCar = true;
                SetNewBehavior();
            }
        }
    }

    /// <summary>
    /// Normalized main-spline time beyond which Reposition stops respawning this car. Example: a
    /// finish time of 0.9 on a 4000-unit spline gives 0.9 - 200/4000 = 0.85, and that value is
    /// cached. With no finish time, 0.95 is returned and nothing is cached.
    /// </summary>
    private float StopSpawningTime
    {
        get
        {
            if (_stopSpawningTime == 0)
            {
                if (RaceManager.Instance.FinishSplineTime != 0)
                {
                    _stopSpawningTime = RaceManager.Instance.FinishSplineTime - 200f / _splineLength;
                    return _stopSpawningTime;
                }
                else
                {
                    return 0.95f;
                }
            }
            else
            {
                return _stopSpawningTime;
            }
        }
    }

    /// <summary>
    /// Shows the skinned body when the debug flag is on and a skinned mesh exists, and otherwise
    /// the plain body. It hides the other renderer when it is assigned, and keeps the chosen one in
    /// _carRenderer for fades.
    /// </summary>
    private void UseProperMesh()
    {
        if (DebugSettings.TrafficCarsUseSkinnedMeshes && BodySkinnedMesh != null)
            _isSkinned = true;
        else
            _isSkinned = false;

        if (_isSkinned)
        {
            if (BodySkinnedMesh != null)
            {
                _isSkinned = true;

                BodySkinnedMesh.GetComponent<UnityEngine.Renderer>().enabled = true;
                _carRenderer = BodySkinnedMesh.GetComponent<UnityEngine.Renderer>();
                if (BodyMesh != null)
                {
                    BodyMesh.GetComponent<UnityEngine.Renderer>().enabled = false;
                }
            }
            else
            {
                _carRenderer = BodyMesh.GetComponent<UnityEngine.Renderer>();
                if (BodyMesh != null)
                {
                    BodyMesh.GetComponent<UnityEngine.Renderer>().enabled = true;
                }
            }
        }
        else if (BodyMesh != null)
        {
            BodyMesh.GetComponent<UnityEngine.Renderer>().enabled = true;
            _carRenderer = BodyMesh.GetComponent<UnityEngine.Renderer>();
            if (BodySkinnedMesh != null)
            {
                BodySkinnedMesh.GetComponent<UnityEngine.Renderer>().enabled = false;
            }
        }
        else
        {
            BodySkinnedMesh.GetComponent<UnityEngine.Renderer>().enabled = true;
            if (BodySkinnedMesh != null)
            {
                BodySkinnedMesh.GetComponent<UnityEngine.Renderer>().enabled = true;
            }
        }
    }
    
    /// <summary>
    /// Puts a pooled car back into a driving state. It clears the crash fields, turns the flares,
    /// shadow, headlight and brake lights back on, turns the collider off, and stops the ground
    /// effect. Only civilian cars get a new random color; police and blockade cars keep their look.
    /// </summary>
    private void ResetVisuals()
    {
        _crashType = CRASH_TYPE.NONE;
        _timeSinceCrashInitialImpact = 0;
        _hasBeenHitTwice = false;

        if (_shadow == null)
            _shadow = EB.Util.GetObjectExactMatch(this.gameObject, "Shadow");
        if (_headlight == null)
            _headlight = EB.Util.GetObjectExactMatch(this.gameObject, "Headlight");


        if (_headlightFlares == null)
            _headlightFlares = EB.Util.GetObjectExactMatch(this.gameObject, "Lensflare").GetComponentsInChildren<UnityEngine.Renderer>();

        for (int i = 0; i < _headlightFlares.Length; ++i)
        {
            _headlightFlares[i].enabled = true;
        }

        _shadow.GetComponent<UnityEngine.Renderer>().enabled = true;
        if (_headlight != null)
        {
            _headlight.GetComponent<UnityEngine.Renderer>().enabled = true;
        }
        if (_brakeLightLeft != null)
            _brakeLightLeft.GetComponent<UnityEngine.Renderer>().enabled = true;
        if (_brakeLightRight != null)
            _brakeLightRight.GetComponent<UnityEngine.Renderer>().enabled = true;

        ToggleMeshCollider(false);

        StopParticles(_continuousImpactParticles);

        _continuousParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
        ToggleEnableParticleEmission(_continuousImpactParticles, false);

        if (!_isPoliceCar && !_isBlockadeCar)
            NewColor();
    }

    /// <summary>
    /// Converts km/h to m/s by dividing by 3.6.
    /// </summary>
    private void UpdateTuningData()
    {
        _minSpeedInMPS = MinSpeedInKMH / 3.6f;
        _maxSpeedInMPS = MaxSpeedInKMH / 3.6f;
    }

    /// <summary>
    /// Per-frame driver. It returns early until RaceManager, an active or transitioning camera, and
    /// the local driver all exist. It also returns early for police cars during the first mode of
    /// STREET_TO_GETAWAY, and, in single-player STREET, TAKEDOWN and first-mode STREET_TO_GETAWAY
    /// races, until the opponent exists. Blockade cars are then handed to UpdateBlockadeCar. Only a
    /// started race moves the car along its spline. The continuous-particle timer at the end runs
    /// on any frame that gets past the early returns.
    /// </summary>
    private void Update()
    {
        if (RaceManager.Instance != null)
        {
            if (RaceManager.Instance.CameraManager != null)
            {
                if (!RaceManager.Instance.CameraManager.IsInControl && !RaceManager.Instance.CameraManager.Transitioning)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }

        if (_playerAiDriver == null)
        {
            _playerAiDriver = RaceManager.Instance.LocalAiDriver;
            if (_playerAiDriver == null)
                return;
        }

        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
        {
            if (RaceManager.Instance.ModeState == RaceManager.MODE_STATE.FIRST_MODE)
            {
                if (this.IsPoliceCar)
                {
                    return;
                }
            }
        }

        if (RaceManager.Instance.RaceData.RaceCategory != RaceDB.RACE_CATEGORY.PVP && RaceManager.Instance.RaceData.RaceCategory != RaceDB.RACE_CATEGORY.CREW_BATTLE)
        {
            switch (RaceManager.Instance.RaceData.RaceType)
            {
                case RaceDB.RACE_TYPE.STREET:
                case RaceDB.RACE_TYPE.TAKEDOWN:
                    {
                        if (_opponentAiDriver == null)
                        {
                            _opponentAiDriver = RaceManager.Instance.OpponentAiDriver;
                            if (_opponentAiDriver == null)
                                return;
                        }
                    }
                    break;
                case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                    {
                        if (_opponentAiDriver == null)
                        {
                            if (RaceManager.Instance.ModeState == RaceManager.MODE_STATE.FIRST_MODE)
                            {
                                _opponentAiDriver = RaceManager.Instance.OpponentAiDriver;
                                if (_opponentAiDriver == null)
                                    return;
                            }
                        }
                    }
                    break;
            }
        }

        if (_allowLiveTuning)
            UpdateTuningData();

        if (RaceManager.Instance != null)
        {
            if (_isBlockadeCar)
            {
                if (_isActiveInBlockade)
                {
                    UpdateBlockadeCar();
                }
                return;
            }

            if (_initialized && RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED)
            {
                CurrentSpeed = 0f;
                if (_playerCarEngine != null)
                {
                    // When no player engine is assigned, the speed stays 0, below the minimum, and
                    // the car does not move. Example: an engine speed of 50 at 0.5 gives 25, which
                    // is clamped to 19.44 and then scaled by SpeedMultiplier.
                    CurrentSpeed = UnityEngine.Mathf.Clamp(_playerCarEngine.EngineSpeed * MaxPercentOfPlayerSpeed, _minSpeedInMPS, _maxSpeedInMPS) * _trafficManager.SpeedMultiplier;
                }

                // Distance this frame divided by spline length gives the change in normalized
                // time. Example: 15 m/s over 0.02 s on a 1500-unit spline adds 0.0002. Clamp01
                // caps a single step at the whole spline, and Direction sets the sign.
                float addedTime = Direction * UnityEngine.Mathf.Clamp01(UnityEngine.Time.deltaTime * CurrentSpeed / _splineLength);

                if (_isPoliceCar)
                {
                    switch (_behavior)
                    {
                        case PoliceCarBehavior.QUICK_LANE_CHANGE:
                            {
                                if (_behaviorIndex == 1)
                                {
                                    // After its lane change, a QUICK_LANE_CHANGE police car moves
                                    // along the spline at half speed.
                                    addedTime = addedTime * .5f;
                                }
                            }
                            break;
                    }
                }

                // Besides the deltaTime used above, the step is also multiplied by Time.timeScale.
                this.CurrentTime += addedTime * UnityEngine.Time.timeScale;

                // previous spline time

                float previousSplineAddedTime = Direction * UnityEngine.Mathf.Clamp01(UnityEngine.Time.deltaTime * CurrentSpeed / _previousSplineLength);
                this.PreviousTime += previousSplineAddedTime * UnityEngine.Time.timeScale;

                currentPosition = _spline.GetPosition(_currentTime, lane);
                currentForward = _spline.GetForward(_currentTime, lane);

                if (_previousAiSpline != _spline)
                {
                    previousPosition = _previousAiSpline.GetPosition(PreviousTime, previousLane);
                    previousForward = _previousAiSpline.GetForward(PreviousTime, previousLane);
                }

                // While the car is on another spline, PreviousTime is used as its progress along
                // the main spline, for comparison with the drivers' MainSplineTime.
                float mainSplineTime = _spline == _mainSpline ? CurrentTime : PreviousTime;

                // The pass, respawn and reward logic only runs when the car is behind the player
                // along the main spline.
                if (_playerAiDriver != null && mainSplineTime < _playerAiDriver.MainSplineTime)
                {
                    // Position in the player's local frame: a negative z means the car is behind
                    // the player.
                    UnityEngine.Vector3 localToPlayer = _playerAiDriver.transform.InverseTransformPoint(transform.position);
                    float distToCar = UnityEngine.Vector3.Magnitude(localToPlayer);
                    if (!_passedByPlayer && _crashType == CRASH_TYPE.NONE)
                    {
                        // Coming within the PIP radius makes the car eligible for a close pass.
                        // The closest distance is tracked as well.
                        if (distToCar < GameplayTuning.Instance.NITROUS_MINIMUM_DISTANCE_FOR_PIP)
                        {
                            if (distToCar < _closestDistanceToPlayer)
                                _closestDistanceToPlayer = distToCar;
                            _shouldAwardPIP = true;
                        }
                        // The pass is decided once the player is more than
                        // NITROUS_MINIMUM_DISTANCE_PAST_TRAFFIC_FOR_PIP ahead. An eligible
                        // civilian car counts a close pass. A non-blockade police car counts a cop
                        // avoid whether or not the player came close.
                        if (localToPlayer.z < -GameplayTuning.Instance.NITROUS_MINIMUM_DISTANCE_PAST_TRAFFIC_FOR_PIP)
                        {
                            if (_shouldAwardPIP && !IsPoliceCar)
                            {
                                if (RaceManager.Instance.LocalPlayerController != null)
                                {
                                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficClosePass", typeof(SequenceEvent_GameEvent));
                                    RaceManager.Instance.HudUI.SetFeedback(HudUI.FEEDBACK_CONTEXT.CLOSE_PASS, HudUI.FEEDBACK_TYPE.DISCRETE, GameplayTuning.Instance.NITROUS_ADDITION_SPEED, GameplayTuning.Instance.NITROUS_ADDITION_CLOSE_PASS);
                                    ++RaceManager.Instance.LocalPlayerController.Stats.NumClosePass;
                                }
                            }
                            else
                            {
                                if (IsPoliceCar && !_isBlockadeCar)
                                {
                                    if (RaceManager.Instance.HudUI != null)
                                        RaceManager.Instance.HudUI.SetFeedback(HudUI.FEEDBACK_CONTEXT.POLICE_PASS, HudUI.FEEDBACK_TYPE.DISCRETE, GameplayTuning.Instance.NITROUS_ADDITION_SPEED, GameplayTuning.Instance.NITROUS_ADDITION_POLICE_AVOID);

                                    if (RaceManager.Instance.LocalPlayerController != null)
                                        RaceManager.Instance.LocalPlayerController.Stats.NumCopAvoid++;
                                }
                            }

                            _passedByPlayer = true;
                        }
                    }

                    // When the car is 10 units behind the player, its one-time effect is cleared.
                    // The car then respawns ahead unless it is on the last traffic spline or the
                    // manager has stopped spawning traffic. The early return skips the rest of
                    // this frame for the respawned car.
                    if (localToPlayer.z < -10)
                    {
                        if (_timeUntilOneTimeParticleAnimEnds > 0)
                        {
                            _timeUntilOneTimeParticleAnimEnds = 0;
                            _oneTimeParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
                        }

                        if (!_isLastSpline)
                        {
                            if (this._trafficManager.SpawnMoreTraffic)
                            {
                                _passedByPlayer = false;
                                _shouldAwardPIP = false;
                                _closestDistanceToPlayer = 100f;
                                UnCrash();
                                Reposition();
                                return;
                            }
                        }
                    }
                }

                // A crashed car is left to physics: the Rigidbody velocity is pulled towards zero
                // at a rate of 2 × deltaTime. At 60 fps, that keeps about 96.7% of the velocity
                // each frame.
                if (_crashType != CRASH_TYPE.NONE)
                {
                    _timeSinceCrashInitialImpact += UnityEngine.Time.deltaTime;

                    UnityEngine.Rigidbody crashedBody = GetComponent<UnityEngine.Rigidbody>();
                    if (crashedBody != null)
                        crashedBody.velocity = UnityEngine.Vector3.Lerp(crashedBody.velocity, UnityEngine.Vector3.zero, UnityEngine.Time.deltaTime * 2f);

                    // Until a second hit, pitch stays within ±7° and roll within ±3°, so the car
                    // slides without flipping. Angles are first mapped into 0 to 360: a roll of 10
                    // becomes 3, and a roll of 200 becomes 357. Yaw is kept.
                    if (_hasBeenHitTwice == false)
                    {
                        float newZAngle = (transform.eulerAngles.z + 360f) % 360;
                        if (newZAngle < 180f && newZAngle > 3f)
                            newZAngle = 3;
                        else if (newZAngle > 180f && newZAngle < 357f)
                            newZAngle = 357;
                        float newXAngle = (transform.eulerAngles.x + 360) % 360;
                        if (newXAngle < 180f && newXAngle > 7f)
                            newXAngle = 7;
                        else if (newXAngle > 180f && newXAngle < 353f)
                            newXAngle = 353;
                        transform.eulerAngles = new UnityEngine.Vector3(newXAngle, transform.eulerAngles.y, newZAngle);
                    }

                    // Counts down the one-time effect. When it ends, its status is cleared so the
                    // manager can allow another effect.
                    if (_timeUntilOneTimeParticleAnimEnds > 0)
                    {
                        _timeUntilOneTimeParticleAnimEnds -= UnityEngine.Time.deltaTime;
                        if (_timeUntilOneTimeParticleAnimEnds <= 0)
                        {
                            _timeUntilOneTimeParticleAnimEnds = 0;
                            _oneTimeParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
                        }
                    }
                }
                else
                {
                    // Turns the collider on once this car is less than the collider distance ahead
                    // of the opponent along the main spline, but only while the car is on the
                    // player's current spline. Nothing here turns it off again; ResetVisuals and
                    // UnCrash do.
                    if (_opponentAiDriver != null && mainSplineTime < _opponentAiDriver.MainSplineTime + maxSplineTimeDistanceToActivateCollider && _spline == _playerAiDriver.CurrentAiSpline)
                    {
                        ToggleMeshCollider(true);
                    }

                    // Physics is turned on once the car falls behind the player or the opponent.
                    // From then on it has a dynamic Rigidbody with gravity, and
                    // SetPositionRotation still moves the transform each frame.
                    if (!_physicsON)
                    {
                        if (mainSplineTime < _playerAiDriver.MainSplineTime)
                        {
                            ReadyForPhysics();
                        }
                        else if (_opponentAiDriver != null)
                        {
                            if (mainSplineTime < _opponentAiDriver.MainSplineTime)
                            {
                                ReadyForPhysics();
                            }
                        }
                    }

                    if (_isPoliceCar)
                    {
                        switch (_behavior)
                        {
                            case PoliceCarBehavior.QUICK_LANE_CHANGE:
                                {
                                    if (_behaviorIndex == 0)
                                    {
                                        // A quick police lane change fires once, toward the
                                        // player's lane. It requires the car to be in a different
                                        // lane, not exactly 3 lanes apart, and less than 30 units
                                        // ahead of the player. On a 3000-unit main spline, 30
                                        // units is 0.01 of spline time.
                                        if (lane != _playerAiDriver.CurrentLane && UnityEngine.Mathf.Abs(lane - _playerAiDriver.CurrentLane) != 3 && mainSplineTime < _playerAiDriver.MainSplineTime + 30f / _mainSpline.SplineLength)
                                        {
                                            ChangeLane(_spline, _currentTime, _playerAiDriver.CurrentLane, false);
                                            _behaviorIndex = 1;
                                        }
                                    }
                                }
                                break;
                            case PoliceCarBehavior.TWO_LANE_CHANGE:
                                {
                                    if (_behaviorIndex == 0)
                                    {
                                        // A two-lane-change police car first moves into the
                                        // player's lane at 80 units ahead. At 40 units it moves
                                        // again to whatever lane the player is in by then.
                                        if (mainSplineTime < _playerAiDriver.MainSplineTime + 80f / _mainSpline.SplineLength)
                                        {
                                            ChangeLane(_spline, _currentTime, _playerAiDriver.CurrentLane, false);
                                            _behaviorIndex = 1;
                                        }
                                    }
                                    else if (_behaviorIndex == 1)
                                    {
                                        if (mainSplineTime < _playerAiDriver.MainSplineTime + 40f / _mainSpline.SplineLength)
                                        {
                                            ChangeLane(_spline, _currentTime, _playerAiDriver.CurrentLane, false);
                                            _behaviorIndex = 2;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    

                    // Exits are checked before positioning, so a car that takes an exit is placed
                    // on its new spline or lane in the same frame.
                    ChangeSplineIfNeeded(false);


                    SetPositionRotation(CurrentTime, true);
                }
            }
        }

        // The ground-scrape effect faces the camera while its timer runs. Emission is turned off
        // when the timer reaches zero.
        if (_continuousParticleStatus != PARTICLE_EMISSION_STATUS.NOT_ANIMATING && _continuousImpactParticles.Count > 0 && _continuousImpactParticles[0] != null)
        {
            if (_emittingContinuousParticleTimer > 0f)
            {
                if (PerformanceManager.CurrentCamera != null)
                    _continuousImpactParticles[0].transform.LookAt(PerformanceManager.CurrentCamera.transform);
                _emittingContinuousParticleTimer -= UnityEngine.Time.deltaTime;
            }
            else
            {
                _continuousParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
                ToggleEnableParticleEmission(_continuousImpactParticles, false);
            }
        }
    }

    /// <summary>
    /// Plays the blockade skid as the player approaches. Until the local driver is known, this
    /// frame only looks it up. Inside the window from START to END, progress is 1 - (dist - END) /
    /// (START - END). Example: with START 100 and END 20, a player at 60 gives 0.5, and a player at
    /// 30 gives 0.875. Outside the window the pose does not change, so the car stays where the skid
    /// left it.
    /// </summary>
    private void UpdateBlockadeCar()
    {
        if (_playerAiDriver == null)
        {
            if (RaceManager.Instance != null)
                if (RaceManager.Instance.LocalAiDriver != null)
                {
                    _playerAiDriver = RaceManager.Instance.LocalAiDriver;
                }
            return;
        }

        float distToPlayer = (_playerAiDriver.transform.position - this.transform.position).magnitude;

        float SKID_START_DISTANCE = GameplayTuning.Instance.GETAWAY_BLOCKADE_SKID_PLAYER_DISTANCE_TO_START + GameplayTuning.Instance.GETAWAY_BLOCKADE_SKID_START_DISTANCE;
        float SKID_END_DISTANCE = GameplayTuning.Instance.GETAWAY_BLOCKADE_SKID_PLAYER_DISTANCE_TO_END;
        bool SHOULD_SKID = distToPlayer < SKID_START_DISTANCE && distToPlayer > SKID_END_DISTANCE;

        if (SHOULD_SKID)
        {
            float skidProgress = UnityEngine.Mathf.Clamp01(1 - (distToPlayer - SKID_END_DISTANCE) / (SKID_START_DISTANCE - SKID_END_DISTANCE));

            float skidAlteration = 0;
            // During the last quarter of linear progress, the position shifts gradually from the
            // lane curve toward the straight line between the recorded poses. Progress 0.875 gives
            // (0.875 - 0.75) / 0.25 = 0.5. This is computed before the easing below.
            if (skidProgress > 0.75f)
                skidAlteration = ((skidProgress - 0.75f) / 0.25f);
            // sinusOut eases progress so the car slows down as it approaches the target pose.
            // Spline time and rotation both use the eased value.
            skidProgress = EZAnimation.sinusOut(skidProgress, 0, 1, 1f);

            float newSplineTime = UnityEngine.Mathf.Lerp(_blockadeOriginalSplineTime, _blockadeTargetSplineTime, skidProgress);
            UnityEngine.Vector3 originalPosition = _mainSpline.GetPosition(newSplineTime, _blockadeOriginalLane);

            if (skidAlteration > 0)
            {
                UnityEngine.Vector3 newTargetPosition = UnityEngine.Vector3.Lerp(_blockadeOriginalPosition, _blockadeTargetPosition, skidProgress);
                transform.position = UnityEngine.Vector3.Lerp(originalPosition, newTargetPosition, skidAlteration);
            }
            else
            {
                transform.position = originalPosition;
            }
            transform.rotation = UnityEngine.Quaternion.Lerp(UnityEngine.Quaternion.Euler(_blockadeOriginalEulerAngles), UnityEngine.Quaternion.Euler(_blockadeTargetEulerAngles), skidProgress);
        }

        // Physics is turned on once the player is within 20 units, so the player can hit the
        // blockade car.
        if (distToPlayer < MAX_DISTANCE_TO_ACTIVATE_COLLIDER && !_physicsON)
        {
            ReadyForPhysics();
        }
    }


    private bool _physicsON = false;

    /// <summary>
    /// Adds a Rigidbody if there is none, copies the tuned mass and drags, and makes it an
    /// interpolated dynamic body with gravity and collisions. Calling it again reapplies the same
    /// settings, which includes setting Mass back over the post-crash mass.
    /// </summary>
    public void ReadyForPhysics()
    {
        if (GetComponent<UnityEngine.Rigidbody>() == null)
            gameObject.AddComponent<UnityEngine.Rigidbody>();
        
        GetComponent<UnityEngine.Rigidbody>().mass = Mass;
        GetComponent<UnityEngine.Rigidbody>().drag = Drag;
        GetComponent<UnityEngine.Rigidbody>().angularDrag = AngularDrag;
        GetComponent<UnityEngine.Rigidbody>().interpolation = UnityEngine.RigidbodyInterpolation.Interpolate;
        GetComponent<UnityEngine.Rigidbody>().detectCollisions = true;
        GetComponent<UnityEngine.Rigidbody>().useGravity = true;
        GetComponent<UnityEngine.Rigidbody>().isKinematic = false;

        ToggleMeshCollider(true);

        _physicsON = true;
    }

    /// <summary>
    /// Expects a Collider on this object and writes enabled only when the value changes.
    /// </summary>
    public void ToggleMeshCollider(bool enableColliders)
    {
        if (this.GetComponent<UnityEngine.Collider>().enabled != enableColliders)
            this.GetComponent<UnityEngine.Collider>().enabled = enableColliders;
    }

    public bool ChangingLanes
    {
        get { return _changingLanes; }
        set { _changingLanes = value; }
    }

    /// <summary>
    /// Returns true when an exit was taken. Instant mode is used after a respawn: it takes the exit
    /// whose range already contains the current time. Normal mode caches the next exit and takes it
    /// once _currentTime passes its fromTime. When the cache is empty, a frame only searches and
    /// does not take an exit.
    /// </summary>
    private bool ChangeSplineIfNeeded(bool instant)
    {
        if (_trafficManager.SortedExits == null || _noMoreExits)
            return false;

        if (instant)
        {
            AiSpline.Exit instantExit = FindInstantExit();
            if (instantExit != null && _currentTime > instantExit.fromTime)
            {
                ProcessExit(instantExit, true);
                return true;
            }
        }
        else
        {
            if (_nextExitToHit == null)
                _nextExitToHit = FindNextExit();
            else if (_currentTime > _nextExitToHit.fromTime)
            {
                ProcessExit(_nextExitToHit, false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The target lane is either this car's lane plus the exit's offset (setAllLanes) or the exit's
    /// fixed lane plus the offset, clamped to the target spline. Example: lane 2 with offset -1
    /// onto a 2-lane spline gives 1. An exit with no target spline is ignored and is not recorded
    /// as used, so it stays the next exit and is checked again on later frames.
    /// </summary>
    private void ProcessExit(AiSpline.Exit exit, bool instant)
    {
        if (exit.toSpline == null)
            return;

        if (exit.lastTrafficSpline)
        {
            _isLastSpline = true;
            _noMoreExits = true;
        }

        int exitToLane = exit.toLane;
        if (exit.setAllLanes)
        {
            exitToLane = UnityEngine.Mathf.Clamp(lane + exit.laneOffset, 0, exit.toSpline.Lanes.Length - 1);
        }
        else
        {
            exitToLane = UnityEngine.Mathf.Clamp(exit.toLane + exit.laneOffset, 0, exit.toSpline.Lanes.Length - 1);
        }

        switch (exit.type)
        {
            case SetSplineLaneTime.Type.SAME_SPLINE:
                {
                    // A same-spline lane change is not repeated for the exit used most recently,
                    // except during an instant placement.
                    if (instant || exit != _lastExitUsed)
                    {
                        ChangeLane(_spline, _currentTime, exitToLane, instant);
                    }
                }
                break;
            case SetSplineLaneTime.Type.TO_MAIN:
                {
                    // Lands 1.6 units before the exit's target time. On an 800-unit spline that is
                    // 0.002 of time. In instant mode, time already spent past fromTime is
                    // converted with the ratio of the two spline lengths and added on.
                    float toTime = exit.toTime - 1.6f / exit.toSpline.SplineLength;
                    if (instant)
                        toTime += (this.CurrentTime - exit.fromTime) * exit.toSpline.SplineLength / _mainSpline.SplineLength;
                    ChangeLane(_mainSpline, toTime, exitToLane, instant);
                }
                break;
            case SetSplineLaneTime.Type.TO_CUSTOM:
                {
                    float toTime = exit.toTime - 1.6f / exit.toSpline.SplineLength;
                    // For instant entry onto a custom spline, time spent on the main spline is
                    // converted into custom-spline time. Example: 0.01 on a 3000-unit main spline
                    // is 30 units, which is 0.05 on a 600-unit branch.
                    if (instant)
                        toTime += (this.CurrentTime - exit.fromTime) * _mainSpline.SplineLength / exit.toSpline.SplineLength;
                    ChangeLane(exit.toSpline, toTime, exitToLane, instant);
                }
                break;
        }
        // Records the exit so it is not chosen again, then searches for the next one from the new
        // spline, lane and time.
        _lastExitUsed = exit;
        _nextExitToHit = FindNextExit();
    }

    int _lastExitIndex = 0;

    private AiSpline.Exit _lastExitUsed;
    private float _lastExitTime;
    private AiSpline.Exit _nextExitToHit;

    /// <summary>
    /// Linear scan; the first match in SortedExits order wins. A match must start on the current
    /// spline, apply to this lane or to all lanes, differ from the last exit used, and have a
    /// fromTime still ahead of _currentTime. All three exit types use the same test.
    /// </summary>
    private AiSpline.Exit FindNextExit()
    {
        if (_trafficManager == null)
            return null;
        if (_trafficManager.SortedExits == null)
            return null;
        for (int i = 0; i < _trafficManager.SortedExits.Count; ++i)
        {
            AiSpline.Exit exit = _trafficManager.SortedExits[i];
            if (!exit.setAllLanes && exit.fromLane != lane)
                continue;
            
            if (exit == _lastExitUsed)
                continue;
            if (exit.fromSpline != _spline)
                continue;

            switch (exit.type)
            {
                case SetSplineLaneTime.Type.SAME_SPLINE:
                    {
                        if (_currentTime < exit.fromTime)
                        {
                            return exit;
                        }
                    }
                    break;
                case SetSplineLaneTime.Type.TO_CUSTOM:
                    {
                        if (_currentTime < exit.fromTime)
                        {
                            return exit;
                        }
                    }
                    break;
                case SetSplineLaneTime.Type.TO_MAIN:
                    {
                        if (_currentTime < exit.fromTime)
                        {
                            return exit;
                        }
                    }
                    break;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds an exit the car should already be inside after being dropped mid-track. For
    /// SAME_SPLINE, the current time must lie between fromTime and toTime. For TO_CUSTOM, the
    /// fromTime must be passed but the branch not yet left. A matching TO_MAIN exit whose toTime is
    /// already passed ends the search with no exit.
    /// </summary>
    private AiSpline.Exit FindInstantExit()
    {
        if (_trafficManager == null)
            return null;
        if (_trafficManager.SortedExits == null)
            return null;
        for (int i = 0; i < _trafficManager.SortedExits.Count; ++i)
        {
            AiSpline.Exit exit = _trafficManager.SortedExits[i];
            switch (exit.type)
            {
                case SetSplineLaneTime.Type.SAME_SPLINE:
                    {
                        if (exit.fromSpline == _spline)
                        {
                            if (exit.fromLane == lane || exit.setAllLanes)
                            {
                                if (_currentTime > exit.fromTime && _currentTime < exit.toTime)
                                {
                                    return exit;
                                }
                            }
                        }
                    }
                    break;
                    // This will always be from the main spline
                case SetSplineLaneTime.Type.TO_CUSTOM:
                    {
                        // if main spline
                        if (exit.fromSpline == _spline)
                        {
                            // if same lane or from all lanes
                            if (exit.fromLane == lane || exit.setAllLanes)
                            {
                                // if we've passed the from time
                                if (_currentTime > exit.fromTime)
                                {
                                    // Converts main-spline time past the exit into branch time. If
                                    // that is past the branch's return exit, the car should
                                    // already be back on the main spline, so this exit is skipped.
                                    // With no return exit, the branch counts as current while its
                                    // time is below 1.
                                    float timeOnCustom = (_currentTime - exit.fromTime) * _mainSpline.SplineLength / exit.toSpline.SplineLength;
                                    AiSpline.Exit returnExit = GetReturnExit(exit.toSpline);
                                    if (returnExit != null)
                                    {
                                        if (timeOnCustom > returnExit.fromTime)
                                            break;
                                        return exit;
                                    }
                                    else if (timeOnCustom < 1)
                                        return exit;
                                }
                            }
                        }
                    }
                    break;
                case SetSplineLaneTime.Type.TO_MAIN:
                    {
                        if (exit.fromSpline == _spline && exit.fromLane == lane && _currentTime > exit.toTime)
                        {
                            return null;
                        }
                    }
                    break;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first TO_MAIN exit leaving the given spline, or null.
    /// </summary>
    private AiSpline.Exit GetReturnExit(AiSpline spline)
    {
        for (int i = 0; i < _trafficManager.SortedExits.Count; ++i)
        {
            AiSpline.Exit exit = _trafficManager.SortedExits[i];

            if (exit.type == SetSplineLaneTime.Type.TO_MAIN)
                if (exit.fromSpline == spline)
                {
                    return exit;
                }
        }
        return null;
    }

    /// <summary>
    /// Handles impacts while the race is running, using the tag on the other object's root. Player
    /// and AI hits choose an impact side, dent a skinned body, and on a first hit crash the car
    /// with physics, stats, particles, camera shake and sequence events. Later hits only fire
    /// secondary events. Hits from other traffic only mark the crash and turn off the lights. Any
    /// crashed non-blockade car then gets the ground-scrape effect.
    /// </summary>
    private void OnCollisionEnter(UnityEngine.Collision col)
    {
        if (col.gameObject == null || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.NOT_STARTED)
            return;

        bool isPlayer = col.gameObject.transform.root.gameObject.CompareTag("Player");
        bool isAi = col.gameObject.transform.root.gameObject.CompareTag("AI");

        bool hitAi = false;

        if (isPlayer || isAi)
        {
            hitAi = col.gameObject.transform.root.gameObject.CompareTag("AI");
            
            COLLISION_DIRECTION collisionDir = COLLISION_DIRECTION.REAR;

            UnityEngine.Vector3 localPos = transform.InverseTransformPoint(col.gameObject.transform.position);

            // An object more than 1 unit behind centre and within 2 units sideways counts as REAR;
            // otherwise the sign of x picks LEFT or RIGHT. Example: (-0.5, 0, -3) is REAR, (1.5,
            // 0, 1) is RIGHT, and (-3, 0, -3) is LEFT. x exactly 0 outside the rear box keeps the
            // REAR default.
            if (localPos.z < -1 && UnityEngine.Mathf.Abs(localPos.x) < 2)
                collisionDir = COLLISION_DIRECTION.REAR;
            else if (localPos.x < 0)
                collisionDir = COLLISION_DIRECTION.LEFT;
            else if (localPos.x > 0)
                collisionDir = COLLISION_DIRECTION.RIGHT;

            if (_isSkinned)
                DeformMesh(col.gameObject.transform.position);

            if (_crashType == CRASH_TYPE.NONE)
            {
                // Uncrash should set stuff back up so we shouldn't have to do much here

                if (!_physicsON || GetComponent<UnityEngine.Rigidbody>() == null)
                {
                    ReadyForPhysics();
                }

                // Should be ready for physics here...if it had to add stuff
                if (GetComponent<UnityEngine.Rigidbody>().isKinematic)
                    GetComponent<UnityEngine.Rigidbody>().isKinematic = false;

                // The car is pushed along with the vehicle that hit it, at 1.1 times that
                // vehicle's velocity.
                if (col.rigidbody != null)
                    GetComponent<UnityEngine.Rigidbody>().velocity = col.rigidbody.velocity * 1.1f;

                _crashType = hitAi ? CRASH_TYPE.HIT_OPPONENT : CRASH_TYPE.HIT_PLAYER;

                if (RaceManager.Instance.LocalPlayerController != null)
                {
                    if (!hitAi)
                        ++RaceManager.Instance.LocalPlayerController.Stats.NumTrafficCrash;
                }
                // crash the car
                Crash();

                if (_crashType == CRASH_TYPE.HIT_PLAYER)
                    _passedByPlayer = false;

                // if the player/opponent doesn't already have a one-time particle spawning
                if (this.TrafficManager.CanEmitOneTimeParticles((OBJECT_TYPE_USING_PARTICLE)(hitAi ? 2:1)) && !DebugSettings.DisableParticles)
                {
                    if (_sideImpactOneTimeParticles[(int)collisionDir].Count > 0 && _sideImpactOneTimeParticles[(int)collisionDir][0] != null)
                    {
                        ToggleEnableParticleEmission(_sideImpactOneTimeParticles[(int)collisionDir], true);
                        _sideImpactOneTimeParticles[(int)collisionDir][0].Simulate(.001f);
                        _sideImpactOneTimeParticles[(int)collisionDir][0].Play();
                        _timeUntilOneTimeParticleAnimEnds = _sideImpactOneTimeParticles[(int)collisionDir][0].duration;
                    }

                    _oneTimeParticleStatus = (PARTICLE_EMISSION_STATUS)(hitAi ? 2 : 1);
                }

                // Both velocities are expressed in this car's frame: its own velocity just before
                // impact, and the velocity of the vehicle that hit it.
                UnityEngine.Vector3 prevVelocityDir = transform.InverseTransformDirection(_lastVelocity);
                UnityEngine.Vector3 postVelocityDir = transform.InverseTransformDirection(col.rigidbody.velocity);

                switch (collisionDir)
                {
                    case COLLISION_DIRECTION.REAR:
                        {
                            if (hitAi)
                            {
                                EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitFromBehindAi", typeof(SequenceEvent_GameEvent));
                            }
                            else
                            {
                                // Rear camera shake scales with the change in forward speed
                                // between the two. Example: with a min of 5 and a max of 25, a
                                // difference of 15 gives a strength of 0.5, clamped to 0 to 1.
                                float relativeZSpeedDifference = UnityEngine.Mathf.Abs(postVelocityDir.z - prevVelocityDir.z);
                                {
                                    float shakeStrength = UnityEngine.Mathf.Clamp01((relativeZSpeedDifference - GameplayTuning.Instance.RELATIVE_Z_SPEED_FOR_MIN_SHAKE) / (GameplayTuning.Instance.RELATIVE_Z_SPEED_FOR_MAX_SHAKE - GameplayTuning.Instance.RELATIVE_Z_SPEED_FOR_MIN_SHAKE));
                                    SequenceEvent_GenericGameEvent.GenericGameEventTarget shake = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("OnTrafficCarHitFromBehindCameraShake", shakeStrength);
                                    EB.Sequence.Runtime.Event.Activate(this.gameObject, shake, typeof(SequenceEvent_GenericGameEvent));
                                }

                                EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitFromBehind", typeof(SequenceEvent_GameEvent));
                            }
                        }
                        break;
                    case COLLISION_DIRECTION.LEFT:
                        {
                            if (hitAi)
                            {
                                EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitFromLeftAi", typeof(SequenceEvent_GameEvent));
                            }
                            else
                            {
                                // Side shake uses only the sideways speed of the vehicle that hit,
                                // normalized between the X tuning limits.
                                float relativeZSpeedDifference = UnityEngine.Mathf.Abs(postVelocityDir.x);
                                {
                                    float shakeStrength = UnityEngine.Mathf.Clamp01((relativeZSpeedDifference - GameplayTuning.Instance.RELATIVE_X_SPEED_FOR_MIN_SHAKE) / (GameplayTuning.Instance.RELATIVE_X_SPEED_FOR_MAX_SHAKE - GameplayTuning.Instance.RELATIVE_X_SPEED_FOR_MIN_SHAKE));
                                    SequenceEvent_GenericGameEvent.GenericGameEventTarget shake = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("OnTrafficCarHitFromLeftCameraShake", shakeStrength);
                                    EB.Sequence.Runtime.Event.Activate(this.gameObject, shake, typeof(SequenceEvent_GenericGameEvent));
                                }

                                EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitFromLeft", typeof(SequenceEvent_GameEvent));
                            }
                        }
                        break;
                    case COLLISION_DIRECTION.RIGHT:
                        {
                            if (hitAi)
                            {
                                EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitFromRightAi", typeof(SequenceEvent_GameEvent));
                            }
                            else
                            {
                                float relativeZSpeedDifference = UnityEngine.Mathf.Abs(postVelocityDir.x);
                                {
                                    float shakeStrength = UnityEngine.Mathf.Clamp01((relativeZSpeedDifference - GameplayTuning.Instance.RELATIVE_X_SPEED_FOR_MIN_SHAKE) / (GameplayTuning.Instance.RELATIVE_X_SPEED_FOR_MAX_SHAKE - GameplayTuning.Instance.RELATIVE_X_SPEED_FOR_MIN_SHAKE));
                                    SequenceEvent_GenericGameEvent.GenericGameEventTarget shake = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("OnTrafficCarHitFromRightCameraShake", shakeStrength);
                                    EB.Sequence.Runtime.Event.Activate(this.gameObject, shake, typeof(SequenceEvent_GenericGameEvent));
                                }

                                EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitFromRight", typeof(SequenceEvent_GameEvent));
                            }
                        }
                        break;
                }

                if (_isPoliceCar || _isBlockadeCar)
                {
                    EB.Sequence.Component.Activate(this.gameObject, "OnPoliceCarHit", typeof(SequenceEvent_GameEvent));
                }

                if (_isBlockadeCar && TrackGenerator.Instance != null && TrackGenerator.Instance._policeBlockadeManager != null)
                {
                    TrackGenerator.Instance._policeBlockadeManager.CollidedWithCar = true;
                }

                // Half a second after the impact, the mass switches to the post-collision value,
                // so the initial shove is computed with the normal mass.
                StartCoroutine("WaitToChangeMass");
            }
            else
            {
                // On a car that is already crashed, an opponent hit is counted as secondary once
                // the cooldown has passed, or right away when the first crash came from the
                // player; player hits follow the same rule. Every such hit resets the cooldown and
                // allows free tumbling, even when no event fires.
                if (hitAi)
                {
                    if (_timeSinceCrashInitialImpact > GameplayTuning.Instance.TIME_UNTIL_TRAFFIC_SECOND_COLLISION || _crashType == CRASH_TYPE.HIT_PLAYER)
                    {
                        if (!_physicsON || GetComponent<UnityEngine.Rigidbody>() == null)
                        {
                            ReadyForPhysics();
                        }

                        if (GetComponent<UnityEngine.Rigidbody>().velocity.magnitude > GameplayTuning.Instance.MAX_TRAFFIC_VELOCITY_FOR_STATIONARY)
                            EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrashAi", typeof(SequenceEvent_GameEvent));
                        else
                            EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarhitAfterCrashStationaryAi", typeof(SequenceEvent_GameEvent));
                    }
                }
                else
                {
                    if (_timeSinceCrashInitialImpact > GameplayTuning.Instance.TIME_UNTIL_TRAFFIC_SECOND_COLLISION || _crashType == CRASH_TYPE.HIT_OPPONENT)
                    {
                        if (!hitAi)
                        {
                            if (RaceManager.Instance.LocalPlayerController != null)
                                ++RaceManager.Instance.LocalPlayerController.Stats.NumSecondaryTrafficCrash;
                        }

                        if (GetComponent<UnityEngine.Rigidbody>().velocity.magnitude > GameplayTuning.Instance.MAX_TRAFFIC_VELOCITY_FOR_STATIONARY)
                            EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrash", typeof(SequenceEvent_GameEvent));
                        else
                            EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrashStationary", typeof(SequenceEvent_GameEvent));
                    }
                }

                _hasBeenHitTwice = true;
                _timeSinceCrashInitialImpact = 0;
            }
        }
        else
        {
            // A collision with other traffic marks the car as crashed and turns off its flares,
            // shadow and lights. It does not add physics here.
            if (col.transform.root.CompareTag("Traffic"))
            {
                _crashType = CRASH_TYPE.HIT_OPPONENT;

                for (int i = 0; i < _headlightFlares.Length; ++i)
                {
                    if (_headlightFlares[i] != null)
                        _headlightFlares[i].enabled = false;
                }

                if (_shadow != null && _shadow.GetComponent<UnityEngine.Renderer>() != null)
                    _shadow.GetComponent<UnityEngine.Renderer>().enabled = false;
                if (_headlight != null)
                    _headlight.GetComponent<UnityEngine.Renderer>().enabled = false;
                if (_brakeLightLeft != null)
                    _brakeLightLeft.GetComponent<UnityEngine.Renderer>().enabled = false;
                if (_brakeLightRight != null)
                    _brakeLightRight.GetComponent<UnityEngine.Renderer>().enabled = false;
            }
        }

        // The source is ENVIRONMENT for traffic hits and player or opponent otherwise. The first
        // contact starts the ground effect with its parent emission off, so only the children
        // emit. Each contact moves the effect to the first contact point and refreshes its timer.
        if (_crashType != CRASH_TYPE.NONE && !_isBlockadeCar)
        {
            // play continuous effects

            OBJECT_TYPE_USING_PARTICLE source = OBJECT_TYPE_USING_PARTICLE.ENVIRONMENT;
            if (isPlayer || isAi)
                source = (OBJECT_TYPE_USING_PARTICLE)(hitAi ? 2 : 1);

            if (this._trafficManager.CanEmitContinuousParticles(source) && _continuousImpactParticles.Count > 0 && _continuousImpactParticles[0] != null && !DebugSettings.DisableParticles)
            {
                if (this._continuousParticleStatus == PARTICLE_EMISSION_STATUS.NOT_ANIMATING)
                {
                    ToggleEnableParticleEmission(_continuousImpactParticles, true);
                    _continuousImpactParticles[0].Play();
                    _continuousImpactParticles[0].enableEmission = false;
                }

                if (col.contacts.Length > 0 && _continuousImpactParticles[0] != null)
                    _continuousImpactParticles[0].transform.position = col.contacts[0].point;
                _emittingContinuousParticleTimer = _particleLifetime;
                _continuousParticleStatus = (PARTICLE_EMISSION_STATUS)(source);
            }
        }
    }

    private IEnumerator WaitToChangeMass()
    {
        yield return new UnityEngine.WaitForSeconds(.5f);
        GetComponent<UnityEngine.Rigidbody>().mass = GameplayTuning.Instance.TRAFFIC_MASS_AFTER_COLLISION;
    }

    /// <summary>
    /// Dents the bone nearest the impact, measured in the horizontal plane with y ignored and only
    /// within 100 units. The bone moves 0.6 units from its rest position toward its parent's local
    /// origin. Example: rest (1, 0.5, 2) becomes about (0.74, 0.37, 1.48). The offset is always
    /// taken from the rest position, so repeated hits on the same bone do not add up.
    /// </summary>
    private void DeformMesh(UnityEngine.Vector3 collisionPoint)
    {
        float closestBoneDistance = 100f;
        int closestBoneIndex = -1;
        for (int i = 0; i < _bones.Length; ++i)
        {
            float distance = UnityEngine.Vector3.Scale((collisionPoint - _bones[i].transform.position), new UnityEngine.Vector3(1f, 0f, 1f)).magnitude;
            if (distance < closestBoneDistance)
            {
                closestBoneDistance = distance;
                closestBoneIndex = i;
            }
        }
        if (closestBoneIndex != -1)
        {
            _bones[closestBoneIndex].transform.localPosition = _originalBonePositions[_bones[closestBoneIndex]] - (_originalBonePositions[_bones[closestBoneIndex]]).normalized * 0.6f;
        }
    }

    /// <summary>
    /// Puts every bone back at the rest position recorded by SetupCollisionPoints.
    /// </summary>
    private void ResetMesh()
    {
        for (int i = 0; i < _bones.Length; ++i)
        {
            _bones[i].transform.localPosition = _originalBonePositions[_bones[i]];
        }
    }

    /// <summary>
    /// Continuing contact fires a secondary-hit event by tag and by whether the car is still
    /// moving, at most once per cooldown, because the timer is reset afterwards.
    /// </summary>
    private void OnCollisionStay(UnityEngine.Collision col)
    {
        if (_timeSinceCrashInitialImpact > GameplayTuning.Instance.TIME_UNTIL_TRAFFIC_SECOND_COLLISION)
        {
            if (col.transform.root.CompareTag("AI"))
            {
                if (GetComponent<UnityEngine.Rigidbody>().velocity.magnitude > GameplayTuning.Instance.MAX_TRAFFIC_VELOCITY_FOR_STATIONARY)
                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrashAi", typeof(SequenceEvent_GameEvent));
                else
                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarhitAfterCrashAiStationary", typeof(SequenceEvent_GameEvent));
            }
            else if (col.transform.root.CompareTag("Player"))
            {
                if (GetComponent<UnityEngine.Rigidbody>().velocity.magnitude > GameplayTuning.Instance.MAX_TRAFFIC_VELOCITY_FOR_STATIONARY)
                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrash", typeof(SequenceEvent_GameEvent));
                else
                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrashStationary", typeof(SequenceEvent_GameEvent));
            }
            else if (col.transform.root.CompareTag("Traffic"))
            {
                if (GetComponent<UnityEngine.Rigidbody>().velocity.magnitude > GameplayTuning.Instance.MAX_TRAFFIC_VELOCITY_FOR_STATIONARY)
                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrashByTraffic", typeof(SequenceEvent_GameEvent));
                else
                    EB.Sequence.Component.Activate(this.gameObject, "OnTrafficCarHitAfterCrashByTrafficStationary", typeof(SequenceEvent_GameEvent));
            }

            _hasBeenHitTwice = true;
            _timeSinceCrashInitialImpact = 0;
        }
    }

    /// <summary>
    /// Turns off the lights and makes sure there is a dynamic Rigidbody with gravity and a solid
    /// collider. A crash type is only assigned if none is set, so a type already recorded by
    /// OnCollisionEnter is kept.
    /// </summary>
    public void Crash()
    {
        if (_headlightFlares != null)
        {
            for (int i = 0; i < _headlightFlares.Length; ++i)
            {
                _headlightFlares[i].enabled = false;
            }
        }
        
        if (_shadow != null)
            _shadow.GetComponent<UnityEngine.Renderer>().enabled = false;
        if (_headlight != null)
        {
            _headlight.GetComponent<UnityEngine.Renderer>().enabled = false;
        }
        if (_brakeLightLeft != null)
            _brakeLightLeft.GetComponent<UnityEngine.Renderer>().enabled = false;
        if (_brakeLightRight != null)
            _brakeLightRight.GetComponent<UnityEngine.Renderer>().enabled = false;

        if (_crashType == CRASH_TYPE.NONE)
        {
            _crashType = CRASH_TYPE.HIT_OPPONENT;
        }

        if (GetComponent<UnityEngine.Rigidbody>() == null)
            gameObject.AddComponent<UnityEngine.Rigidbody>();
        if (!GetComponent<UnityEngine.Collider>().enabled)
            GetComponent<UnityEngine.Collider>().enabled = true;
        if (GetComponent<UnityEngine.Collider>().isTrigger)
            GetComponent<UnityEngine.Collider>().isTrigger = false;

        if (GetComponent<UnityEngine.Rigidbody>().isKinematic)
            GetComponent<UnityEngine.Rigidbody>().isKinematic = false;
        if (!GetComponent<UnityEngine.Rigidbody>().useGravity)
            GetComponent<UnityEngine.Rigidbody>().useGravity = true;
    }

    /// <summary>
    /// Puts a crashed car back into spline-driving mode. It clears the crash type and lane change,
    /// undents the mesh, turns the lights back on, and stops every effect. It also turns the
    /// collider off and freezes the Rigidbody as kinematic without gravity, or destroys it under
    /// the debug flag. Clearing _physicsON lets Update turn physics back on after the next pass.
    /// </summary>
    public void UnCrash()
    {
        _crashType = CRASH_TYPE.NONE;
        _visible = true;
        if (_isSkinned)
            ResetMesh();
        _changingLanes = false;

        if (_shadow == null)
            _shadow = EB.Util.GetObjectExactMatch(this.gameObject, "Shadow");
        if (_headlight == null)
            _headlight = EB.Util.GetObjectExactMatch(this.gameObject, "Headlight");

        if (_headlightFlares == null)
            _headlightFlares = EB.Util.GetObjectExactMatch(this.gameObject, "Lensflare").GetComponentsInChildren<UnityEngine.Renderer>();

        for (int i = 0; i < _headlightFlares.Length; ++i)
        {
            _headlightFlares[i].enabled = true;
        }

        _shadow.GetComponent<UnityEngine.Renderer>().enabled = true;
        if (_headlight != null)
        {
            _headlight.GetComponent<UnityEngine.Renderer>().enabled = true;
        }
        if (_brakeLightLeft != null)
            _brakeLightLeft.GetComponent<UnityEngine.Renderer>().enabled = true;
        if (_brakeLightRight != null)
            _brakeLightRight.GetComponent<UnityEngine.Renderer>().enabled = true;

        _continuousParticleStatus = PARTICLE_EMISSION_STATUS.NOT_ANIMATING;
        _emittingContinuousParticleTimer = 0;
        StopAllParticles();

        ToggleMeshCollider(false);

        if (DebugSettings.KillTrafficRigidbody)
            Destroy(GetComponent<UnityEngine.Rigidbody>());
        else if (GetComponent<UnityEngine.Rigidbody>() != null)
        {
            // Velocities are zeroed only while the body is still dynamic, before it is switched to
            // kinematic.
            if (!GetComponent<UnityEngine.Rigidbody>().isKinematic)
            {
                GetComponent<UnityEngine.Rigidbody>().angularVelocity = UnityEngine.Vector3.zero;
                GetComponent<UnityEngine.Rigidbody>().velocity = UnityEngine.Vector3.zero;
            }
            GetComponent<UnityEngine.Rigidbody>().isKinematic = true;
            GetComponent<UnityEngine.Rigidbody>().useGravity = false;
        }

        _physicsON = false;
        _initialized = true;
    }

    /// <summary>
    /// Disables emission and stops every impact effect, the ground effect and all four side lists.
    /// </summary>
    private void StopAllParticles()
    {
        ToggleEnableParticleEmission(_continuousImpactParticles, false);
        StopParticles(_continuousImpactParticles);

        for (int i = 0; i < _sideImpactOneTimeParticles.Count; ++i)
        {
            ToggleEnableParticleEmission(_sideImpactOneTimeParticles[i], false);
            StopParticles(_sideImpactOneTimeParticles[i]);
        }
    }

    /// <summary>
    /// Respawns the car ahead of the traffic. It starts from the furthest traffic car's main-spline
    /// time, or the opponent's if that is further, and adds a random gap converted to spline time.
    /// Example: a gap of 50 to 150 on a 5000-unit spline adds 0.01 to 0.03. Past the stop-spawning
    /// time, the car is parked at time 0 and left uninitialized.
    /// </summary>
    private void Reposition()
    {
        this.lane = _trafficManager.GetNextLane();
        if (_spline == _mainSpline)
            _previousMainSplineLane = lane;
        NewColor();

        float furthestTrafficCarSplineTime = (_trafficManager._furthestTrafficVehicle._spline != _mainSpline) ? _trafficManager._furthestTrafficVehicle.PreviousTime : _trafficManager._furthestTrafficVehicle.CurrentTime;

        if (RaceManager.Instance.OpponentAiDriver != null && RaceManager.Instance.OpponentAiDriver.ActualMainSplineTime > furthestTrafficCarSplineTime)
            furthestTrafficCarSplineTime = RaceManager.Instance.OpponentAiDriver.ActualMainSplineTime;

       

        this.CurrentTime = furthestTrafficCarSplineTime + UnityEngine.Random.Range(_trafficManager._minimumGapBetweenCars, _trafficManager._maximumGapBetweenCars) / _mainSpline.SplineLength;
        
        lane = UnityEngine.Mathf.Clamp(lane, 0, _spline.Lanes.Length - 1);
        if (this.CurrentTime > StopSpawningTime)
        {
            this.CurrentTime = 0f;
            SetPositionRotation(CurrentTime, false);
            _initialized = false;
            return;
        }
        // This car becomes the new furthest vehicle, so the next respawn is placed ahead of it.
        _trafficManager._furthestTrafficVehicle = this;
        SetSpline(_mainSpline, CurrentTime, lane);
        // A car dropped into the middle of an exit range is moved onto the matching lane or branch
        // immediately. Otherwise the next exit ahead is cached.
        if (!ChangeSplineIfNeeded(true))
            _nextExitToHit = FindNextExit();
        _changingLanes = false;
        SetPositionRotation(CurrentTime, false);

        // Slower devices skip the transparent fade-in.
        if (!PerformanceManager.Instance.SlowDevice)
        {
            _carRenderer.material.shader = transparentShader;
            StartCoroutine("FadeIn");
        }
        if (_isPoliceCar)
        {
            SetNewBehavior();
        }
    }
    /// <summary>
    /// Picks a police behavior by weighted chance from the skill table. Skill is clamped to 0 to
    /// 0.99, so the index floor(length × skill) stays in range: 4 entries at skill 0.6 give entry
    /// 2. With weights 0.5, 0.3 and 0.2, a roll of 0.65 falls in the middle band and gives
    /// QUICK_LANE_CHANGE. An empty table leaves the behavior at NONE.
    /// </summary>
    public void SetNewBehavior()
    {
        _behaviorIndex = 0;
        float skillLevel = 0.5f;
        _behavior = PoliceCarBehavior.NONE;

        if (RaceManager.Instance != null)
        {
            if (RaceManager.Instance.RaceData != null)
                skillLevel = UnityEngine.Mathf.Clamp(RaceManager.Instance.RaceData.SkillLevel, 0f, 0.99f);
        }

        if (GameplayTuning.Instance.GETAWAY_SKILL_LEVELS == null || GameplayTuning.Instance.GETAWAY_SKILL_LEVELS.Length == 0)
            return;
        int skillTableIndex = UnityEngine.Mathf.FloorToInt(GameplayTuning.Instance.GETAWAY_SKILL_LEVELS.Length * skillLevel);
        
        if (skillTableIndex < GameplayTuning.Instance.GETAWAY_SKILL_LEVELS.Length)
        {
            GameplayTuning.GetawaySkillLevel chanceToFollow = GameplayTuning.Instance.GETAWAY_SKILL_LEVELS[skillTableIndex];
            float noBehaviorChance = chanceToFollow.GETAWAY_POLICE_DO_NOTHING_CHANCE;
            float changeLaneChance = chanceToFollow.GETAWAY_POLICE_CHANGE_LANE_AND_BRAKE_CHANCE;
            float twoLaneChange = chanceToFollow.GETAWAY_POLICE_CHANGE_LANE_TWICE_CHANCE;
            float total = noBehaviorChance + changeLaneChance + twoLaneChange;
            float val = UnityEngine.Random.Range(0f, total);

            if (val > noBehaviorChance + changeLaneChance)
            {
                _behavior = PoliceCarBehavior.TWO_LANE_CHANGE;
            }
            else if (val > noBehaviorChance)
            {
                _behavior = PoliceCarBehavior.QUICK_LANE_CHANGE;
            }
        }
    }

    /// <summary>
    /// Fades the body and tail lights from alpha 0 to 1 over about 0.5 s of frame time, then
    /// switches back to the opaque shader.
    /// </summary>
    private IEnumerator FadeIn()
    {
        _carRenderer.material.SetFloat("_Alpha", (0));
        for (int i = 0; i < _tailLights.Length; ++i)
        {
            if (_tailLights[i] != null)
                _tailLights[i].material.SetFloat("_Alpha", (0));
        }
        float timer = 0;
        while (timer < 1)
        {
            timer += UnityEngine.Time.deltaTime * 2 * 1f;
            _carRenderer.material.SetFloat("_Alpha", (timer));
            for (int i = 0; i < _tailLights.Length; ++i)
            {
                if (_tailLights[i] != null)
                    _tailLights[i].material.SetFloat("_Alpha", (timer));
            }
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        _carRenderer.material.SetFloat("_Alpha", (1));
        for (int i = 0; i < _tailLights.Length; ++i)
        {
            if (_tailLights[i] != null)
                _tailLights[i].material.SetFloat("_Alpha", (1));
        }

        _carRenderer.material.shader = opaqueShader;
    }

    

    private UnityEngine.Shader opaqueShader;
    private UnityEngine.Shader transparentShader;

    /// <summary>
    /// Places the car for a spline time. In lane mode it follows the lane at the clamped time.
    /// During a lane change it blends from the old lane to currentPosition, which Update sampled
    /// this frame. A jump of more than 10 units snaps the car into place; otherwise lerp eases the
    /// car in at 8 × deltaTime per frame. _lastVelocity and _lastPosition are recorded for later
    /// frames and for collisions.
    /// </summary>
    public void SetPositionRotation(float time, bool lerp)
    {
        UnityEngine.Vector3 previousPosition = transform.position;
        UnityEngine.Vector3 nextPosition = previousPosition;

        if (!_changingLanes)
        {
            time = UnityEngine.Mathf.Clamp01(time);

            if (_spline != null)
            {
                nextPosition = _spline.GetPosition(time, lane);

                if (UnityEngine.Vector3.Magnitude(nextPosition - previousPosition) > 10)
                {
                    transform.position = nextPosition;
                }
                else if (lerp)
                {
                    transform.position = UnityEngine.Vector3.Lerp(transform.position, nextPosition, UnityEngine.Time.deltaTime * 8f);
                }
                else
                {
                    transform.position = nextPosition;
                }

                // While lerping, the car turns toward its actual direction of travel. Otherwise it
                // takes the spline's forward direction exactly.
                if (lerp)
                {
                    UnityEngine.Vector3 dir = transform.position - _lastPosition;
                    transform.forward = UnityEngine.Vector3.Lerp(transform.forward, dir, UnityEngine.Time.deltaTime * 8f);
                }
                else
                    transform.forward = _spline.GetForward(time, lane);
            }
        }
        else
        {
            // The progress rate grows with speed. Using the Initialize example rates, a speed
            // halfway between min and max gives 0.5 + 1.5 × 0.5 = 1.25 per second, about 0.8 s per
            // lane change. Police cars change lanes three times faster.
            _changingLanesProgress += UnityEngine.Time.deltaTime * (_minimumLaneChangeProgressToAdd + _maximumAddedLaneChangeProgressToAdd * (CurrentSpeed - _minSpeedInMPS) / (_maxSpeedInMPS - _minSpeedInMPS)) * (_isPoliceCar ? 3f : 1f);

            if (_changingLanesProgress >= 1f)
            {
                _changingLanes = false;
                _changingLanesProgress = 0f;
            }
            else
            {
                // A sine S-curve turns linear progress into a lateral weight that starts and ends
                // slowly. Progress 0.25 gives a weight of about 0.146, and 0.5 gives 0.5.
                float xPosition = UnityEngine.Mathf.Sin(-UnityEngine.Mathf.PI / 2 + UnityEngine.Mathf.PI * _changingLanesProgress) * 0.5f + 0.5f;

                UnityEngine.Vector3 secondPosition = currentPosition;

                // The start point comes from the previous lane on the same spline, or from the
                // previous spline while PreviousTime is below 1. Otherwise the start point is
                // moved forward at the current speed.
                if (_previousAiSpline == _spline)
                {
                    _positionFromPrevious = _spline.GetPosition(_currentTime, previousLane);
                }
                else if (this.PreviousTime < 1f)
                {
                    _positionFromPrevious = _previousAiSpline.GetPosition(this.PreviousTime, previousLane);
                }
                else
                {
                    _positionFromPrevious += this.transform.forward * (UnityEngine.Time.deltaTime * this.CurrentSpeed);
                }

                nextPosition = _positionFromPrevious * (1f - xPosition) + secondPosition * xPosition;


                if (UnityEngine.Vector3.Magnitude(nextPosition - previousPosition) > 10f)
                {
                    transform.position = nextPosition;
                }
                else if (lerp)
                {
                    transform.position = UnityEngine.Vector3.Lerp(transform.position, nextPosition, UnityEngine.Time.deltaTime * 8f);
                }
                else
                {
                    transform.position = nextPosition;
                }

                UnityEngine.Vector3 moveDir = transform.position - _lastPosition;
                if (lerp)
                    transform.forward = UnityEngine.Vector3.Lerp(transform.forward, moveDir, UnityEngine.Time.deltaTime * 8f);
                else
                    transform.forward = moveDir;
            }
        }

        _lastVelocity = (transform.position - _lastPosition) / UnityEngine.Time.deltaTime;
        _lastPosition = transform.position;
    }

    /// <summary>
    /// Moves the car onto a spline, time and lane through SetSpline. A non-instant change starts a
    /// blend from progress 0; an instant change lands directly in the new lane.
    /// </summary>
    public void ChangeLane(AiSpline newSpline, float newTime, int newLane, bool instant)
    {
        SetSpline(newSpline, newTime, newLane);
        if (_spline == _mainSpline)
            _previousMainSplineLane = lane;

        if (!instant)
        {
            _changingLanes = true;
        }
        else
        {
            _changingLanes = false;
        }

        _changingLanesProgress = 0f;
    }

    void OnBecameVisible()
    {
        _visible = true;
    }

    void OnBecameInvisible()
    {
        _visible = false;
    }

    /// <summary>
    /// Gives the body a random material and gives every child particle system named "debris" the
    /// matching color. A null entry leaves the car unchanged.
    /// </summary>
    private void NewColor()
    {
        int randomColor = UnityEngine.Random.Range(0, VehicleMaterials.Length);

        if (VehicleMaterials[randomColor] != null && VehicleMaterials[randomColor]._material != null)
        {
            if (_isSkinned)
                this.BodySkinnedMesh.material = VehicleMaterials[randomColor]._material;
            else
                this.BodyMesh.material = VehicleMaterials[randomColor]._material;

            UnityEngine.ParticleSystem[] particles = this.gameObject.GetComponentsInChildren<UnityEngine.ParticleSystem>();
            foreach (UnityEngine.ParticleSystem p in particles)
            {
                if (p.name == "debris")
                    p.startColor = VehicleMaterials[randomColor]._debrisColor;
            }
        }
    }

    /// <summary>
    /// The first blockade car, and any uncrashed one, moves immediately. Other crashed cars wait
    /// until the player is 15 units past them.
    /// </summary>
    public void NewBlockadePosition(UnityEngine.Vector3 position, UnityEngine.Vector3 eulerAngles, int index, float splineTime)
    {
        if (index == 0 || _crashType == CRASH_TYPE.NONE)
        {
            SetNewBlockadePosition(position, eulerAngles, splineTime);
        }
        else
        {
            StartCoroutine(WaitToSetNewBlockadePosition(position, eulerAngles, splineTime));
        }
    }

    /// <summary>
    /// Checks the car's position relative to the player once per frame, and moves it once the car
    /// is 15 units behind the player.
    /// </summary>
    private IEnumerator WaitToSetNewBlockadePosition(UnityEngine.Vector3 position, UnityEngine.Vector3 eulerAngles, float splineTime)
    {
        float distance = _playerAiDriver.transform.InverseTransformPoint(this.transform.position).z;

        while (distance > -15f)
        {
            distance = _playerAiDriver.transform.InverseTransformPoint(this.transform.position).z;
            yield return null;
        }

        SetNewBlockadePosition(position, eulerAngles, splineTime);
    }

    /// <summary>
    /// Finds where the blockade pose lies on the main spline. The reference lane is n/2 - 1 for an
    /// even lane count and floor(n/2) + 1 for an odd one: 4 lanes give 1, 5 give 3. The spline time
    /// is shifted by the distance from that lane's sample to the pose, backward or forward
    /// depending on which neighbour one unit away is closer. The closest lane by sideways offset is
    /// then chosen.
    /// </summary>
    private void SetNewBlockadePosition(UnityEngine.Vector3 position, UnityEngine.Vector3 eulerAngles, float splineTime)
    {
        int roadSidePlayerLane = -1;

        if (_mainSpline.Lanes.Length % 2 == 0)
        {
            roadSidePlayerLane = ((int)(_mainSpline.Lanes.Length * .5f)-1);
        }
        else
        {
            roadSidePlayerLane = ((int)(_mainSpline.Lanes.Length * .5) + 1);
        }

        UnityEngine.Vector3 originalSideOfRoadPos = _mainSpline.GetPosition(splineTime, roadSidePlayerLane); // base
        float splineLength = _mainSpline.SplineLength;
        float splineTimeStep = 1f / splineLength;
        UnityEngine.Vector3 previousSideOfRoadPos = _mainSpline.GetPosition(splineTime - (splineTimeStep), roadSidePlayerLane);
        UnityEngine.Vector3 nextSideOfRoadPos = _mainSpline.GetPosition(splineTime + (splineTimeStep), roadSidePlayerLane);
        float prevDist = (previousSideOfRoadPos - position).magnitude;
        float nextDist = (nextSideOfRoadPos - position).magnitude;

        if (prevDist < nextDist)
        {
            splineTime -= (originalSideOfRoadPos - position).magnitude / splineLength;
        }
        else
        {
            splineTime += (originalSideOfRoadPos - position).magnitude / splineLength;
        }

        float currentDistance = 100f;
        int closestLaneIndex = 0;

        UnityEngine.Vector3 splineRoadDir = _mainSpline.GetForward(splineTime);

        for (int i = 0; i < _mainSpline.Lanes.Length; ++i)
        {
            // Sideways offset of each lane sample from the pose, measured in a frame facing along
            // the road, so distance along the road does not affect which lane is chosen.
            float dist =
                UnityEngine.Mathf.Abs(EB.Util.InverseTransformPoint(UnityEngine.Quaternion.LookRotation(splineRoadDir, UnityEngine.Vector3.up), position, _mainSpline.GetPosition(splineTime, i)).x);

            if (dist < currentDistance)
            {
                currentDistance = dist;
                closestLaneIndex = i;
            }
        }


        // The car starts GETAWAY_BLOCKADE_SKID_START_DISTANCE further along in that lane, facing
        // against the spline. UpdateBlockadeCar then skids it back to the blockade pose.
        float newSplineTime = splineTime + GameplayTuning.Instance.GETAWAY_BLOCKADE_SKID_START_DISTANCE / _mainSpline.SplineLength;

        UnityEngine.Vector3 spawnPosition = _mainSpline.GetPosition(newSplineTime, closestLaneIndex);
        transform.position = spawnPosition;
        transform.forward = -_mainSpline.GetForward(newSplineTime, closestLaneIndex);

        _blockadeOriginalSplineTime = newSplineTime;
        _blockadeTargetSplineTime = splineTime;
        _blockadeOriginalLane = closestLaneIndex;

        _blockadeOriginalPosition = transform.position;
        _blockadeOriginalEulerAngles = transform.eulerAngles;

        UnCrash();
        _blockadeTargetPosition = position;
        _blockadeTargetEulerAngles = eulerAngles;
    }

    /// <summary>
    /// Parks the car at time 0 and clears the initialized and blockade flags, so Update neither
    /// drives it nor passes it to UpdateBlockadeCar. It does nothing unless the car is initialized
    /// or is a blockade car.
    /// </summary>
    public void Disable()
    {
        if (_initialized || _isBlockadeCar)
        {
            this.CurrentTime = 0f;
            SetPositionRotation(CurrentTime, false);
            _initialized = false;
            _isBlockadeCar = false;
        }
    }
}
