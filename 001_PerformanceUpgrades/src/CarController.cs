/*
 * Drives the visual and audio feedback of one car in a race: NOS exhaust particles and speed
 * lines, tire and burnout smoke, skid-mark state, rim blur, collision and landing particles,
 * backfire puffs, distance travelled, and distance-based engine, skid, road-noise and siren
 * volumes. Initialize must be run first as a coroutine. It finds sibling components and builds the
 * wheel and NOS lists. Unless extras are stripped or the car is a ghost, it also loads pooled
 * effects from FxPoolManager through parallel loader coroutines, and a shared counter tracks when
 * each loader's callback has fired. Only at its end does _initialized become true, which gates
 * Update, FixedUpdate and collision particle playback. The non-AI car subscribes to its
 * CollisionController's events and plays the resulting particles on its own CarController or the
 * opponent's.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using SOLTALIX.Rendering;
using EB.Sequence.Runtime;

public class CarController : MonoBehaviour
{
	#region Enum

	/// <summary>
	/// Values double as indexes into _collisionParticleList, which gets one inner list per value in
	/// declaration order, so reordering or inserting values changes which effect each index holds.
	/// </summary>
	private enum COLLISION_PARTICLE_TYPE
	{
		RIGHT,
		LEFT,
		BEHIND,
		FRONT,
		GROUND,
		SIDE_LOOPING,
	}

	/// <summary>
	/// The integer values 0, 1 and 2 are the codes InitializeDriftSmokeColors stores in
	/// driftSmokeTypeList, and UpdateSmokeColor casts those integers back to this enum.
	/// </summary>
	private enum DRIFT_SMOKE_COLOR_TYPE
	{
		LOW,
		MED,
		OTHER
	}

	private enum NOS_PARTICLE_STATE
	{
		NOT_EMITTING,
		STOPPED_NOT_EMITTING,
		PLAYING,
		PLAYING_EMITTING
	}

	/// <summary>
	/// Used as indexes into NOS._particleList: Initialize adds one inner list per value, so BURST
	/// is list 0 and LOOPING is list 1.
	/// </summary>
	private enum NOS_PARTICLE_TYPE
	{
		BURST,
		LOOPING
	}

	/// <summary>
	/// States of the UpdateNOS machine; NONE means neither NOS particle group is showing.
	/// </summary>
	private enum NOS_STATE
	{
		NONE,
		NOS,
		SUPER_NOS
	}

	private enum NOS_TYPE
	{
		NOS,
		SUPER_NOS,
	}

	/// <summary>
	/// REAR is 0 and FRONT is 1 in the two-entry smoke lists. ToggleDifferentialSmokeParticles and
	/// UpdateSmokeParticlesAlpha use the literals 1 for FWD and 0 otherwise, which match these
	/// values.
	/// </summary>
	private enum SMOKE_PARTICLE
	{
		REAR,
		FRONT,
	}

	/// <summary>
	/// In UpdateWheels, while the engine is on and not revving, FORCE_ON feeds the full-blur speed,
	/// NONE feeds the real engine speed, and FORCE_OFF leaves the speed at 0, so the rims end
	/// unblurred.
	/// </summary>
	public enum WHEEL_BLUR_STATE
	{
		NONE,
		FORCE_ON,
		FORCE_OFF
	}

	#endregion
	#region Consts and Fields


	// CarVisuals
	private const int NOS_TIME_BETWEEN_EMISSION_OFF_AND_STOP_PLAYING = 1;
	/// <summary>
	/// Read from the post-effects manager near the end of Initialize. When true, NOS start and stop
	/// leave the speed lines alone.
	/// </summary>
	private bool _motionBlurEnabled;
	/// <summary>
	/// Child named exactly "Model"; collision and landing particles are parented under it, and
	/// collision particles are not created at all when it is missing.
	/// </summary>
	private GameObject _modelGameObj;

	// References
	private CarEngine _carEngine;
	private PlayerController _playerController;
	private LaunchController _launchController;
	private CarCreator _carCreator;
	private AiDriver _aiDriver;
	/// <summary>
	/// Copied from RaceManager by InitializeOpponent; OnCollideWithOpponentCar reads its Rigidbody
	/// to get the relative speed of an impact.
	/// </summary>
	private AiDriver _opponentAiDriver;
	private DriftAiDriver _driftAiDriver;
	/// <summary>
	/// Filled by GetComponent&lt;CarController&gt; on this car's own object, so it refers to this
	/// component; environment handlers play ground particles through it.
	/// </summary>
	private CarController _playerCarController;
	/// <summary>
	/// The opponent's controller, set by InitializeOpponent; opponent-car and AI-tagged environment
	/// collisions play their particles on it.
	/// </summary>
	private CarController _opponentCarController;
	private CollisionController _playerCollisionController;
	private CollisionController _opponentCollisionController;
	private Skidmarks _skidmarks;
	private CarNOS _carNOS;
	/// <summary>
	/// Set only after SetCollisionController has subscribed the player's handlers, and OnDestroy
	/// unsubscribes only when it is true, so the two stay paired.
	/// </summary>
	private bool _collisionControllerEventsInitialized;

	// Particles
	private NOS _nos;
	private NOS _superNos;
	private bool _usingNOS;
	/// <summary>
	/// Current state of the UpdateNOS machine; DisableNOS puts it back to NONE.
	/// </summary>
	private NOS_STATE _currentNosState;
	private NOS_PARTICLE_STATE _currentParticleState;
	/// <summary>
	/// Seconds since NOS stopped being used while particles were showing. It is reset only on
	/// entering NOS from NONE, and once it passes 1 second the particles are disabled.
	/// </summary>
	private float _nitrousFadeTimer;

	// SMOKE
	private bool _smokeOn;
	private bool _forceSmokeOn;
	private bool _forceTireSkidAudioOn;
	private bool _launchSmokeOn;
	private bool _forceLaunchSmokeOn;
	/// <summary>
	/// Countdown shared by in-game and launch smoke. Starting smoke or forcing it sets it to
	/// _maxSmokeTimer (0.5 s), UpdateSmokeTimer runs it down to 0, and the fade alpha is twice what
	/// remains, so 0.5 s gives 1.0 and 0.2 s gives 0.4.
	/// </summary>
	private float _smokeTimer;
	/// <summary>
	/// Two inner lists indexed by SMOKE_PARTICLE; only the driven axle's list is filled, and it
	/// stays empty for stripped or ghost cars, which is what Update tests through Count.
	/// </summary>
	private List<List<ParticleSystem>> _InGameSmokeParticles = new List<List<ParticleSystem>>();
	private List<List<ParticleSystem>> _launchSmokeParticles = new List<List<ParticleSystem>>();
	private float _maxSmokeTimer = 0.5f;
	/// <summary>
	/// One inner list per COLLISION_PARTICLE_TYPE once InitializeCollisionParticles has run; empty
	/// otherwise, which PlayCollisionParticles checks.
	/// </summary>
	private List<List<ParticleSystem>> _collisionParticleList = new List<List<ParticleSystem>>();
	/// <summary>
	/// Parallel to _InGameSmokeParticles: the authored emission rate of each smoke system, captured
	/// right after creation, and 0 for null entries. Drift smoke scales these rates instead of the
	/// live ones, so repeated scaling never compounds.
	/// </summary>
	private List<List<float>> _defaultInGameSmokeParticleEmissionRates = new List<List<float>>();
	/// <summary>
	/// Only filled, with two inner lists (FR then FL), in drift races on FWD cars.
	/// </summary>
	private List<List<ParticleSystem>> _driftOppositeWheelSmoke = new List<List<ParticleSystem>>();
	/// <summary>
	/// Flat list of the authored rates of _driftOppositeWheelSmoke, indexed as list index times
	/// list length plus particle index.
	/// </summary>
	private List<float> _driftOppositeWheelSmokeEmissionRates = new List<float>();
	/// <summary>
	/// Cleared for one second after a rear impact on the opponent plays its BEHIND particles, so
	/// repeated contacts do not restart that effect every frame.
	/// </summary>
	private bool _canFireBehindCollisionParticles = true;

	// SKIDMARKS
	private bool _skidmarksOn;
	/// <summary>
	/// Set by InitializeSkidMarks only when a Skidmarks component exists; until then Update never
	/// calls UpdateSkidMarks.
	/// </summary>
	private bool _updateSkidMarks;

	// Car Brake Lights
	private MeshRenderer _leftBrakeLight;
	private MeshRenderer _rightBrakeLight;

	// WHEELS
	private List<Renderer> _wheelRenderersFront = new List<Renderer>();
	/// <summary>
	/// Blur-rim renderers; those whose material lacks _RimBlur are disabled in InitializeWheels.
	/// </summary>
	private List<Renderer> _wheelBlurRenderersFront = new List<Renderer>();
	private List<Renderer> _wheelRenderersRear = new List<Renderer>();
	private List<Renderer> _wheelBlurRenderersRear = new List<Renderer>();
	private List<Animation> _tireAnimationsFront = new List<Animation>();
	private List<Animation> _tireAnimationsRear = new List<Animation>();
	/// <summary>
	/// True when any rim material has a _RimBlur property, forced false on slow devices. When
	/// false, UpdateWheels snaps the blur to 0 or 1 instead of blending.
	/// </summary>
	private bool _shouldLerpWheelBlur;
	private WHEEL_BLUR_STATE _wheelBlurState;
	/// <summary>
	/// Last amount SetWheelBlur applied to each axle. The starting -1 lies outside the 0 to 1
	/// range, so the first call, even with 0, is not skipped as unchanged.
	/// </summary>
	private float _FrontWheelBlurAmount = -1;
	private float _RearWheelBlurAmount = -1;
	private bool _wheelsBlurredFront;
	private bool _wheelsBlurredRear;
	private bool _fullWheelBlurFront;
	private bool _fullWheelBlurRear;
	/// <summary>
	/// Eases toward 1 after the local launch while revving, and feeds a rising speed into the blur
	/// calculation.
	/// </summary>
	private float _launchWheelBlurAmount;

	// Audio
	private float _soundRadiusRange;
	/// <summary>
	/// Span between the min and max engine modulation, taken from the AI or the player bounds
	/// depending on _isAI.
	/// </summary>
	private float _engineSoundVolRange;
	private float _sfxVolRange;
	private bool _playSirens;
	/// <summary>
	/// Found by tag in Initialize, but UpdateAudio overwrites it every frame with the current
	/// camera before measuring distance.
	/// </summary>
	private GameObject _directorCameraGameObj;
	private bool _isAI;
	/// <summary>
	/// Engine volume factor handed to CarEngine each frame. After the race finishes it falls by
	/// Time.deltaTime per frame down to 0, a fade of about one second from 1.
	/// </summary>
	private float _audioMod = 1.0f;

	// Driving Info
	private float _distanceTravelled;
	/// <summary>
	/// Previous and current positions of the distance tracker in world space.
	/// </summary>
	private Vector3 _prevPosition = Vector3.zero;
	private Vector3 _curPosition = Vector3.zero;
	private bool _initialized;
	private bool _distanceTrackingStarted;

	// Particles
	private float _currentRoadNoiseVolume;
	/// <summary>
	/// Road-noise volume the current volume eases toward; it goes negative below the minimum
	/// road-noise speed.
	/// </summary>
	private float _targetRoadNoiseVolume;
	private Color _lowRezDriftSmokeColor1_LIGHT;
	private Color _lowRezDriftSmokeColor2_LIGHT;
	private Color _medDriftSmokeColor_LIGHT;
	private Color _otherDriftSmokeColor_LIGHT;
	/// <summary>
	/// Parallel to _InGameSmokeParticles: one int code per smoke system, filled by
	/// InitializeDriftSmokeColors.
	/// </summary>
	private List<int[]> driftSmokeTypeList;
	/// <summary>
	/// The dark drift colours are read from GameplayTuning when the component instance is created,
	/// so GameplayTuning.Instance must exist by then.
	/// </summary>
	private Color _lowRezDriftSmokeColor1_DARK = GameplayTuning.Instance.DRIFT_LOW_RES_DARK_1;
	private Color _lowRezDriftSmokeColor2_DARK = GameplayTuning.Instance.DRIFT_LOW_RES_DARK_2;
	private Color _medDriftSmokeColor_DARK = GameplayTuning.Instance.DRIFT_MED_RES_DARK;
	private Color _otherDriftSmokeColor_DARK = GameplayTuning.Instance.DRIFT_OTHER_DARK;
	private List<ParticleSystem> _backfireParticleList = new List<ParticleSystem>();
	private List<EBGenericTrailRendererInstance> _driftTrailList = new List<EBGenericTrailRendererInstance>();
	private List<ParticleSystem> _landingParticleList = new List<ParticleSystem>();
	/// <summary>
	/// Cleared for 0.5 seconds after a landing sound, so back-to-back landing events play only one
	/// sound.
	/// </summary>
	private bool _landingAudioCanPlay = true;
	private List<ParticleSystem> _speedLinesParticleList = new List<ParticleSystem>();

	#endregion

	#region Events

	/// <summary>
	/// Raised by OnCollideWithTrafficCar when a Player-tagged car's contact point lies more than
	/// 0.5 units ahead along its own z axis.
	/// </summary>
	public event EB.Action OnPlayerHitTrafficFromBehind;
	/// <summary>
	/// Raised the same way for an AI-tagged car; InitializeOpponent hooks the opponent's traffic
	/// collisions into this controller so it can raise it.
	/// </summary>
	public event EB.Action OnOpponentHitTrafficFromBehind;

	#endregion

	#region Properties

	/// <summary>
	/// Only stores a flag; UpdateNOS reads CarEngine.CarNOS.UsingNOS, not this property.
	/// </summary>
	public bool UsingNOS
	{
		get
		{
			return _usingNOS;
		}

		set
		{
			_usingNOS = value;
		}
	}

	#endregion

	#region Initialization

	/// <summary>
	/// Must finish before this car shows any effects; Update and FixedUpdate do nothing until the
	/// last step sets _initialized. stripExtras or a ghost car skips particle loading and collision
	/// hookup, which leaves the particle lists empty.
	/// </summary>
	public IEnumerator Initialize( bool isAi, bool stripExtras )
	{
		_isAI = isAi;

		// CarNOS is searched under the root of the hierarchy, only once, and given a back
		// reference to this controller.
		if( _carNOS == null )
		{
			_carNOS = transform.root.gameObject.GetComponentInChildren<CarNOS>();
		}

		if( _carNOS != null )
		{
			_carNOS.CarController = this;
		}

		// At this point _nos is still null on a first run, so DisableNOS returns at its guard
		// without touching particles.
		DisableNOS();

		if( _modelGameObj == null )
		{
			_modelGameObj = EB.Util.GetObjectExactMatch( this.gameObject, "Model" );
		}

		// Spans cached for UpdateAudio, which divides by _soundRadiusRange and scales by the other
		// two.
		_soundRadiusRange = Tuning.Instance.SoundMaxRadius - Tuning.Instance.SoundMinRadius;

		_engineSoundVolRange = _isAI ? Tuning.Instance.MaxAiEngineSoundMod - Tuning.Instance.MinAiEngineSoundMod : Tuning.Instance.MaxPlayerEngineSoundMod - Tuning.Instance.MinPlayerEngineSoundMod;

		_sfxVolRange = Tuning.Instance.MaxCarSFXVolume - Tuning.Instance.MinCarSFXVolume;

		_carEngine = this.gameObject.GetComponent<CarEngine>();
		_playerController = this.gameObject.GetComponent<PlayerController>();
		_launchController = this.gameObject.GetComponent<LaunchController>();
		_playerCarController = this.gameObject.GetComponent<CarController>();
		_carCreator = this.gameObject.GetComponent<CarCreator>();
		_aiDriver = this.gameObject.GetComponentInChildren<AiDriver>();
		// Skid marks are only created when trail quality is not OFF; otherwise _skidmarks stays
		// null and InitializeSkidMarks does nothing.
		if( PerformanceManager.TrailQuality != PerformanceManager.TRAIL_QUALITY.OFF )
		{
			_skidmarks = this.gameObject.AddComponent<Skidmarks>();
		}

		// Backfire puffs play on each upshift; OnDestroy removes this handler.
		_carEngine.OnShiftUp += OnShiftUp;

		InitializeWheels();

		InitializeBrakeLights();

		// The NOS groups need one inner list per NOS_PARTICLE_TYPE before InitializeNOSParticles
		// indexes them by BURST and LOOPING.
		_nos = new NOS( NOS_TYPE.NOS );
		_superNos = new NOS( NOS_TYPE.SUPER_NOS );

		int _totalNOSParticleTypes = Enum.GetValues( typeof( NOS_PARTICLE_TYPE ) ).Length;
		for( int i = 0 ; i < _totalNOSParticleTypes ; i++ )
		{
			_nos._particleList.Add( new List<ParticleSystem>() );
			_superNos._particleList.Add( new List<ParticleSystem>() );
		}

		if( !stripExtras && !_carEngine.IsGhostCar )
		{
			// Waits until every particle loader has reported back, so code after this line can
			// rely on the particle lists being filled.
			yield return StartCoroutine( InitializeParticles() );

			// Drift races use a DriftAiDriver and never subscribe collision events; every other
			// race type goes through SetCollisionController.
			if( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT )
			{
				if( _driftAiDriver == null )
				{
					_driftAiDriver = this.gameObject.GetComponent<DriftAiDriver>();
				}
			}
			else
			{
				SetCollisionController();
			}

			if( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STATHAM )
			{
				this.gameObject.AddComponent<StathamModeController>();
			}

			_directorCameraGameObj = GameObject.FindWithTag( "DirectorCamera" );

			// When an AI car finishes loading, it tells the local car to pick up its opponent
			// references. The local car must therefore already be registered in RaceManager, or
			// the call is skipped.
			if( _isAI && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.GETAWAY && RaceManager.Instance.LocalCarController != null )
			{
				RaceManager.Instance.LocalCarController.InitializeOpponent();
			}
		}

		_motionBlurEnabled = EBPostFXManager.Instance.IsActive( ePOSTFX.MOTIONBLUR );

		if( !_isAI )
		{
			if( ( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.GETAWAY ) || ( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY ) )
			{
				_playSirens = true;
			}
		}

		// Burnout smoke starts with emission off on the driven axle; on an empty list, as with
		// stripped cars, the call returns at once.
		ToggleDifferentialSmokeParticles( _launchSmokeParticles, false );

		// Set last so that per-frame updates and collision particles never see half-built lists.
		_initialized = true;
	}

	/// <summary>
	/// Starts every loader at once and waits on a shared counter. Each loader raises the count
	/// before it starts and lowers it in its callback. A loader that finishes without yielding
	/// lowers it during StartCoroutine, which is why the raise comes first. Every loader must call
	/// its callback on each exit path, or the poll loop below never ends.
	/// </summary>
	private IEnumerator InitializeParticles()
	{
		// Wait until all particle systems are finished loading
		// More will be added to totalParticlesLoading as neccessary

		int totalParticlesInitializing = 0;

		totalParticlesInitializing++;
		StartCoroutine( InitializeAllSmokeParticles( delegate
		{
			totalParticlesInitializing--;
		}
		) );

		totalParticlesInitializing++;
		StartCoroutine( InitializeBackfireParticles( delegate
		{
			totalParticlesInitializing--;
		}
		) );

		// Speed lines are skipped in drag races and when motion blur is on.
		if( !_motionBlurEnabled && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG )
		{
			totalParticlesInitializing++;
			StartCoroutine( InitializeSpeedLines( delegate
			{
				totalParticlesInitializing--;
			}
			) );
		}

		totalParticlesInitializing++;
		StartCoroutine( InitializeCollisionParticles( delegate
		{
			totalParticlesInitializing--;
		}
		) );

		totalParticlesInitializing++;
		StartCoroutine( InitializeNOSParticles( delegate
		{
			totalParticlesInitializing--;
		}
		) );

		totalParticlesInitializing++;
		StartCoroutine( InitializeLandingParticles( delegate
		{
			totalParticlesInitializing--;
		}
		) );

		// Drift arrow trails load only in drift races with the debug line setting on.
		if( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT )
		{
			if( (bool)DebugSettings.DriftShowLines )
			{
				totalParticlesInitializing++;
				StartCoroutine( InitializeDriftParticles( delegate
				{
					totalParticlesInitializing--;
				}
				) );
			}
		}

		while( totalParticlesInitializing != 0 )
		{
			yield return null;
		}
	}

	/// <summary>
	/// Called on the local car by an AI car's Initialize. It copies the opponent references from
	/// RaceManager and hooks the opponent's traffic collisions, so this controller can raise
	/// OnOpponentHitTrafficFromBehind. RaceManager.OpponentCarGameObject must be set when it runs.
	/// </summary>
	public void InitializeOpponent()
	{
		if( RaceManager.Instance.OpponentCarController != null )
		{
			_opponentCarController = RaceManager.Instance.OpponentCarController;
		}
		if( RaceManager.Instance.OpponentAiDriver != null )
		{
			_opponentAiDriver = RaceManager.Instance.OpponentAiDriver;
		}

		CollisionController component = RaceManager.Instance.OpponentCarGameObject.GetComponent<CollisionController>();
		if( component != null )
		{
			_opponentCollisionController = component;
			_opponentCollisionController.OnCollideWithTrafficCar += OnCollideWithTrafficCar;
		}
	}

	/// <summary>
	/// Player cars always emit; AI cars only within the distance window of WithinVisibleView.
	/// </summary>
	public bool CanEmitParticles
	{
		get
		{
			if( !_isAI )
			{
				return true;
			}

			return WithinVisibleView;
		}
	}

	/// <summary>
	/// Same window as CanEmitParticles, applied without the player exemption; OnShiftUp and
	/// OnCarLanded use it for opponent effects.
	/// </summary>
	public bool CanEmitOpponentParticles
	{
		get
		{
			return WithinVisibleView;
		}
	}

	public bool CanDrawOpponentSkidMark
	{
		get
		{
			if( !_isAI )
			{
				return true;
			}

			return WithinVisibleView;
		}
	}

	/// <summary>
	/// Uses the sign of DistanceFromOpponent: a positive value is compared with the behind
	/// threshold, and any other value is negated and compared with the ahead threshold. With a
	/// behind threshold of 50, a distance of 30 is visible; with an ahead threshold of 60, a
	/// distance of -80 gives 80, which is not.
	/// </summary>
	private bool WithinVisibleView
	{
		get
		{
			if( RaceManager.Instance.DistanceFromOpponent > 0.0f )
			{
				return RaceManager.Instance.DistanceFromOpponent < Tuning.Instance.OpponentParticleEmissionBehindDistanceThreshold;
			}
			else
			{
				return -RaceManager.Instance.DistanceFromOpponent < Tuning.Instance.OpponentParticleEmissionAheadDistanceThreshold;
			}
		}
	}

	/// <summary>
	/// The CollisionController sits on the AiDriver's object. Only the non-AI car subscribes, and
	/// it adds the opponent's stay-with-environment event only if _opponentAiDriver is already
	/// known.
	/// </summary>
	private void SetCollisionController()
	{
		if( _aiDriver == null )
		{
			return;
		}
		_playerCollisionController = _aiDriver.GetComponent<CollisionController>();

		if( !_isAI && _playerCollisionController != null )
		{
			_playerCollisionController.OnCollideWithEnvironment += OnCollideWithEnvironment;
			_playerCollisionController.OnCollideWithOpponentCar += OnCollideWithOpponentCar;
			_playerCollisionController.OnCollisionStayWithEnvironment += OnCollisionStayWithEnvironment;
			_playerCollisionController.OnCollisionStayWithOpponentCar += OnCollisionStayWithOpponentCar;
			_playerCollisionController.OnCarLanded += OnCarLanded;
			_playerCollisionController.OnCollideWithTrafficCar += OnCollideWithTrafficCar;

			if( _opponentAiDriver != null )
			{
				_opponentCollisionController = _opponentAiDriver.GetComponent<CollisionController>();
				_opponentCollisionController.OnCollisionStayWithEnvironment += OnCollisionStayWithEnvironment;
			}
			_collisionControllerEventsInitialized = true;
		}
	}

	/// <summary>
	/// Puts rim blur back to 0 and stops tire animations, undoes the event subscriptions made in
	/// SetCollisionController, InitializeOpponent and Initialize, and destroys the speed-line
	/// effects. Those are parented under the camera, so destroying the car does not remove them.
	/// </summary>
	private void OnDestroy()
	{
		ResetWheels( _wheelRenderersFront, _wheelBlurRenderersFront, _tireAnimationsFront );
		ResetWheels( _wheelRenderersRear, _wheelBlurRenderersRear, _tireAnimationsRear );
		if( _collisionControllerEventsInitialized )
		{
			if( _playerCollisionController != null )
			{
				_playerCollisionController.OnCollideWithEnvironment -= OnCollideWithEnvironment;
				_playerCollisionController.OnCollisionStayWithEnvironment -= OnCollisionStayWithEnvironment;
				_playerCollisionController.OnCollideWithOpponentCar -= OnCollideWithOpponentCar;
				_playerCollisionController.OnCollideWithTrafficCar -= OnCollideWithTrafficCar;
				_playerCollisionController.OnCollisionStayWithOpponentCar -= OnCollisionStayWithOpponentCar;
				_playerCollisionController.OnCarLanded -= OnCarLanded;
			}
			if( _opponentCollisionController != null )
			{
				_opponentCollisionController.OnCollisionStayWithEnvironment -= OnCollisionStayWithEnvironment;
				_opponentCollisionController.OnCollideWithTrafficCar -= OnCollideWithTrafficCar;
			}
		}
		if( _speedLinesParticleList != null )
		{
			for( int i = 0 ; i < _speedLinesParticleList.Count ; i++ )
			{
				if( _speedLinesParticleList[ i ] != null )
				{
					Destroy( _speedLinesParticleList[ i ].gameObject );
				}
			}
		}
		if( _carEngine != null )
		{
			_carEngine.OnShiftUp -= OnShiftUp;
		}
		// Stops the pending particle-stop and cooldown coroutines so none of them runs against
		// destroyed objects.
		this.StopAllCoroutines();
		if( _skidmarks != null )
		{
			Destroy( _skidmarks );
		}
	}

	/// <summary>
	/// Stops NOS particles and speed lines and puts the NOS state back to NONE.
	/// </summary>
	public void EndRace()
	{
		DisableNOS();
	}
	#endregion

	#region Particles And Skidmarks

	#region Distance Travelled

	public float DistanceTravelled
	{
		get
		{
			return _distanceTravelled;
		}
	}

	#endregion

	#region Brake Lights

	/// <summary>
	/// The car must have a child named exactly "BrakelightOn", which is activated without a null
	/// check. Each flare renderer is looked up only if not already cached, and both are enabled.
	/// </summary>
	private void InitializeBrakeLights()
	{
		GameObject brakelightObj = EB.Util.GetObjectExactMatch( this.gameObject, "BrakelightOn" );

		brakelightObj.SetActive( true );

		GameObject leftBrake = EB.Util.GetObjectExactMatch( brakelightObj, "brakeflare_l01" );
		if( leftBrake != null && _leftBrakeLight == null )
		{
			_leftBrakeLight = leftBrake.GetComponent<MeshRenderer>();
		}

		GameObject rightBrake = EB.Util.GetObjectExactMatch( brakelightObj, "brakeflare_r01" );
		if( rightBrake != null && _rightBrakeLight == null )
		{
			_rightBrakeLight = rightBrake.GetComponent<MeshRenderer>();
		}

		if( _leftBrakeLight != null )
		{
			_leftBrakeLight.enabled = true;
		}

		if( _rightBrakeLight != null )
		{
			_rightBrakeLight.enabled = true;
		}
	}

	/// <summary>
	/// AI cars get no speed lines. For the player, the effect is parented under the camera and
	/// created stopped, with emission off, until NOS turns it on.
	/// </summary>
	private IEnumerator InitializeSpeedLines( EB.Action callback )
	{
		if( _isAI )
		{
			if( callback != null )
			{
				callback();
			}
			yield break;
		}

		yield return StartCoroutine( CreateNewParticle( "fx_p_speed_lines_screen", RaceManager.Instance.CameraManager.gameObject, "fx_p_speed_lines_screen", _speedLinesParticleList, true, false ) );

		ToggleSpeedLines( false );

		if( callback != null )
		{
			callback();
		}
	}

	#endregion

	#region Collision Particles

	/// <summary>
	/// One inner list is added per collision type before anything loads, so every enum index is
	/// valid even while loading. Offsets are in model space: right and left sides at x of plus and
	/// minus 0.8, behind at z -2, front at z 2.3. Side, behind and front effects are stopped when
	/// ready and later fired as one-shots. Ground and side-looping effects play from the start with
	/// emission off, so later only their emission is switched.
	/// </summary>
	private IEnumerator InitializeCollisionParticles( EB.Action callback )
	{
		if( _modelGameObj == null )
		{
			if( callback != null )
			{
				callback();
			}
			yield break;
		}

		COLLISION_PARTICLE_TYPE[] collisionTypes = (COLLISION_PARTICLE_TYPE[])Enum.GetValues( typeof( COLLISION_PARTICLE_TYPE ) );
		foreach( COLLISION_PARTICLE_TYPE collisionType in collisionTypes )
		{
			_collisionParticleList.Add( new List<ParticleSystem>() );
		}

		int totalParticlesLoading = 0;

		totalParticlesLoading++;
		StartCoroutine( CreateNewParticle( "fx_p_impact_side", _modelGameObj, "fx_p_impact_side_right", _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.RIGHT ], new Vector3( 0.8f, 0.5f, 0.0f ), new Vector3( 0.0f, 90.0f, 270.0f ), Vector3.one, false, false, delegate( GameObject particleGameObj )
		{
			StopParticles( _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.RIGHT ] );
			totalParticlesLoading--;
		}
		) );

		totalParticlesLoading++;
		StartCoroutine( CreateNewParticle( "fx_p_impact_side", _modelGameObj, "fx_p_impact_side_left", _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.LEFT ], new Vector3( -0.8f, 0.5f, 0.0f ), new Vector3( 0.0f, 270.0f, 270.0f ), Vector3.one, false, false, delegate( GameObject particleGameObj )
		{
			StopParticles( _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.LEFT ] );
			totalParticlesLoading--;
		}
		) );


		totalParticlesLoading++;
		StartCoroutine( CreateNewParticle( "fx_p_impact_behind", _modelGameObj, "fx_p_impact_behind", _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.BEHIND ], new Vector3( 0.0f, 0.5f, -2.0f ), new Vector3( -14.0f, 0.0f, 90.0f ), Vector3.one, false, false, delegate( GameObject particleGameObj )
		{
			StopParticles( _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.BEHIND ] );
			totalParticlesLoading--;
		}
		) );

		totalParticlesLoading++;
		StartCoroutine( CreateNewParticle( "fx_p_impact_front", _modelGameObj, "fx_p_impact_front", _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.FRONT ], new Vector3( 0.0f, 0.5f, 2.3f ), new Vector3( 270.0f, 270.0f, 0.0f ), Vector3.one, false, false, delegate( GameObject particleGameObj )
		{
			StopParticles( _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.FRONT ] );
			totalParticlesLoading--;
		}
		) );

		totalParticlesLoading++;
		StartCoroutine( CreateNewParticle( "fx_p_impact_ground", _modelGameObj, "fx_p_impact_ground", _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.GROUND ], true, false, delegate( GameObject particleGameObj )
		{
			ToggleEnableParticleEmission( _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.GROUND ], false );
			totalParticlesLoading--;
		}
		) );

		totalParticlesLoading++;
		StartCoroutine( CreateNewParticle( "fx_p_impact_side_looping", _modelGameObj, "fx_p_impact_side_looping", _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.SIDE_LOOPING ], true, false, delegate( GameObject particleGameObj )
		{
			ToggleEnableParticleEmission( _collisionParticleList[ (int)COLLISION_PARTICLE_TYPE.SIDE_LOOPING ], false );
			totalParticlesLoading--;
		}
		) );

		while( totalParticlesLoading != 0 )
		{
			yield return null;
		}

		if( callback != null )
		{
			callback();
		}
	}

	/// <summary>
	/// A non-empty list means the puffs were already made, so it reports back at once. One puff is
	/// created per exhaust locator and moved to that locator's stored local pose.
	/// </summary>
	private IEnumerator InitializeBackfireParticles( EB.Action callback )
	{
		if( _carCreator == null )
		{
			if( callback != null )
			{
				callback();
			}
			yield break;
		}

		if( _backfireParticleList.Count != 0 )
		{
			if( callback != null )
			{
				callback();
			}

			yield break;
		}

		_backfireParticleList.Clear();

		for( int i = 0 ; i < _carCreator.ExhaustLocators.Count ; i++ )
		{
			if( _carCreator.ExhaustLocators[ i ] != null )
			{
				// The callback reads the loop variable i. This only works because
				// CreateNewParticle runs to its callback inside StartCoroutine, before i advances;
				// a yield placed ahead of that callback would make later callbacks read the wrong
				// locator.
				yield return StartCoroutine( CreateNewParticle( "fx_p_back_fire_puff", _carCreator.ExhaustLocators[ i ]._gameObject, "fx_p_back_fire_puff", _backfireParticleList, false, false, delegate( GameObject particleGameObj )
				{
					particleGameObj.transform.localPosition = _carCreator.ExhaustLocators[ i ]._localPosition;
					particleGameObj.transform.localRotation = _carCreator.ExhaustLocators[ i ]._localRotation;
				}
				) );
			}
		}

		if( callback != null )
		{
			callback();
		}
	}

	/// <summary>
	/// A single landing effect under the model, created stopped; OnCarLanded plays it.
	/// </summary>
	private IEnumerator InitializeLandingParticles( EB.Action callback )
	{
		yield return StartCoroutine( CreateNewParticle( "fx_p_impact_landing", _modelGameObj, "fx_p_impact_landing", _landingParticleList, false, false ) );

		if( callback != null )
		{
			callback();
		}
	}

	/// <summary>
	/// Places one drift arrow trail on each front wheel, 0.03 above the tyre's lowest point: a
	/// front radius of 0.35 puts it at y -0.32 in wheel space. Both instances get the same object
	/// name.
	/// </summary>
	private IEnumerator InitializeDriftParticles( EB.Action callback )
	{
		GameObject wheelFL = EB.Util.GetObjectExactMatch( this.gameObject, "Wheel_FL" );
		GameObject wheelFR = EB.Util.GetObjectExactMatch( this.gameObject, "Wheel_FR" );

		int totalParticlesLoading = 0;

		totalParticlesLoading++;
		StartCoroutine( CreateNewTrailRendererInstance( "fx_r_drift_arrows", wheelFL, "fx_r_drift_arrows_FR", _driftTrailList, new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius + 0.03f, 0.0f ), Vector3.forward, Vector3.one, true, delegate()
		{
			totalParticlesLoading--;
		}
		) );

		totalParticlesLoading++;
		StartCoroutine( CreateNewTrailRendererInstance( "fx_r_drift_arrows", wheelFR, "fx_r_drift_arrows_FR", _driftTrailList, new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius + 0.03f, 0.0f ), Vector3.forward, Vector3.one, true, delegate()
		{
			totalParticlesLoading--;
		}
		) );

		while( totalParticlesLoading != 0 )
		{
			yield return null;
		}

		if( callback != null )
		{
			callback();
		}
	}

	#region NOS Particles

	/// <summary>
	/// Creates four effects per exhaust locator (NOS burst, NOS loop, super NOS burst and super NOS
	/// loop) and leaves them all stopped with emission off. As with the backfire puffs, the
	/// callbacks read i and rely on running before the loop moves on.
	/// </summary>
	private IEnumerator InitializeNOSParticles( EB.Action callback )
	{
		if( _carCreator == null )
		{
			if( callback != null )
			{
				callback();
			}
			yield break;
		}

		int totalParticlesLoading = 0;

		for( int i = 0 ; i < _carCreator.ExhaustLocators.Count ; i++ )
		{
			if( _carCreator.ExhaustLocators[ i ] != null )
			{
				totalParticlesLoading++;
				StartCoroutine( CreateNewParticle( "fx_p_nos_exhaust_start_burst", _carCreator.ExhaustLocators[ i ]._gameObject, "fx_p_nos_exhaust_start_burst", _nos._particleList[ (int)NOS_PARTICLE_TYPE.BURST ], false, false, delegate( GameObject particleGameObj )
				{
					particleGameObj.transform.localPosition = _carCreator.ExhaustLocators[ i ]._localPosition;
					particleGameObj.transform.localRotation = _carCreator.ExhaustLocators[ i ]._localRotation;
					totalParticlesLoading--;
				}
				) );

				totalParticlesLoading++;
				StartCoroutine( CreateNewParticle( "fx_p_nos_exhaust", _carCreator.ExhaustLocators[ i ]._gameObject, "fx_p_nos_exhaust", _nos._particleList[ (int)NOS_PARTICLE_TYPE.LOOPING ], false, false, delegate( GameObject particleGameObj )
				{
					particleGameObj.transform.localPosition = _carCreator.ExhaustLocators[ i ]._localPosition;
					particleGameObj.transform.localRotation = _carCreator.ExhaustLocators[ i ]._localRotation;
					totalParticlesLoading--;
				}
				) );

				totalParticlesLoading++;
				StartCoroutine( CreateNewParticle( "fx_p_super_nos_exhaust_start_burst", _carCreator.ExhaustLocators[ i ]._gameObject, "fx_p_super_nos_exhaust_start_burst", _superNos._particleList[ (int)NOS_PARTICLE_TYPE.BURST ], false, false, delegate( GameObject particleGameObj )
				{
					particleGameObj.transform.localPosition = _carCreator.ExhaustLocators[ i ]._localPosition;
					particleGameObj.transform.localRotation = _carCreator.ExhaustLocators[ i ]._localRotation;
					totalParticlesLoading--;
				}
				) );

				totalParticlesLoading++;
				StartCoroutine( CreateNewParticle( "fx_p_super_nos_exhaust", _carCreator.ExhaustLocators[ i ]._gameObject, "fx_p_super_nos_exhaust", _superNos._particleList[ (int)NOS_PARTICLE_TYPE.LOOPING ], false, false, delegate( GameObject particleGameObj )
				{
					particleGameObj.transform.localPosition = _carCreator.ExhaustLocators[ i ]._localPosition;
					particleGameObj.transform.localRotation = _carCreator.ExhaustLocators[ i ]._localRotation;
					totalParticlesLoading--;
				}
				) );
			}
		}

		while( totalParticlesLoading != 0 )
		{
			yield return null;
		}

		PlayNOSParticles( false );
		PlaySuperNOSParticles( false );

		if( callback != null )
		{
			callback();
		}
	}

	#endregion

	#region Smoke Particles

	/// <summary>
	/// Looks up "Model" again rather than using _modelGameObj. Both smoke lists always get two
	/// inner lists, but only one axle is filled: the front for FWD and the rear for BWD and AWD.
	/// Emission is then switched off on every list so that smoke only appears when UpdateSmoke or
	/// UpdateLaunchSmoke asks for it.
	/// </summary>
	private IEnumerator InitializeAllSmokeParticles( EB.Action callback )
	{
		GameObject modelObj = EB.Util.GetObjectExactMatch( this.gameObject, "Model" );
		if( modelObj == null )
		{
			if( callback != null )
			{
				callback();
			}
			yield break;
		}

		_InGameSmokeParticles.Clear();
		_launchSmokeParticles.Clear();
		_defaultInGameSmokeParticleEmissionRates.Clear();
		_driftOppositeWheelSmokeEmissionRates.Clear();

		for( int i = 0 ; i < 2 ; i++ )
		{
			_InGameSmokeParticles.Add( new List<ParticleSystem>() );
			_launchSmokeParticles.Add( new List<ParticleSystem>() );
			_defaultInGameSmokeParticleEmissionRates.Add( new List<float>() );
			if( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT && _carEngine.CarDifferential.Differential == CarDifferential.CAR_DIFFERENTIAL.FWD )
			{
				_driftOppositeWheelSmoke.Add( new List<ParticleSystem>() );
			}
		}

		switch( _carEngine.CarDifferential.Differential )
		{
			case CarDifferential.CAR_DIFFERENTIAL.FWD:
				yield return StartCoroutine( InitializeSmokeParticles( SMOKE_PARTICLE.FRONT ) );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.BWD:
				yield return StartCoroutine( InitializeSmokeParticles( SMOKE_PARTICLE.REAR ) );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.AWD:
				yield return StartCoroutine( InitializeSmokeParticles( SMOKE_PARTICLE.REAR ) );
				break;
		}

		ToggleEnableParticleEmission( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ], false );
		ToggleEnableParticleEmission( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.REAR ], false );

		ToggleEnableParticleEmission( _launchSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ], false );
		ToggleEnableParticleEmission( _launchSmokeParticles[ (int)SMOKE_PARTICLE.REAR ], false );

		if( callback != null )
		{
			callback();
		}
	}

	/// <summary>
	/// The particles created here pass moveTransformUp as true, so they end up under the wheel's
	/// parent at the wheel-relative offset rather than under the wheel itself. Drag races get only
	/// burnout smoke, drift races get drift smoke, and other race types get lane-change smoke. For
	/// the front axle in drift races, the four effects load concurrently. Because each completes
	/// synchronously, the FR systems enter the list before the FL ones.
	/// </summary>
	private IEnumerator InitializeSmokeParticles( SMOKE_PARTICLE smokeParticle )
	{
		switch( smokeParticle )
		{
			case SMOKE_PARTICLE.FRONT:
				switch( RaceManager.Instance.RaceData.RaceType )
				{
					case RaceDB.RACE_TYPE.DRAG:
						break;
					case RaceDB.RACE_TYPE.DRIFT:
						int totalParticlesLoading = 0;

						totalParticlesLoading++;
						StartCoroutine( CreateNewParticle( "fx_p_smoke_drift_right", "Wheel_FR", "fx_p_smoke_drift_FR", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true, delegate( GameObject particleGameObj )
						{
							totalParticlesLoading--;
						}
						) );

						totalParticlesLoading++;
						StartCoroutine( CreateNewParticle( "fx_p_smoke_drift_left", "Wheel_FL", "fx_p_smoke_drift_FL", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true, delegate( GameObject particleGameObj )
						{
							totalParticlesLoading--;
						}
						) );

						totalParticlesLoading++;
						// Only reached for FWD drift cars, which is exactly when
						// InitializeAllSmokeParticles created the two _driftOppositeWheelSmoke
						// lists.
						StartCoroutine( CreateNewParticle( "fx_p_smoke_drift_opposite", "Wheel_FR", "fx_p_smoke_drift_opposite_FR", _driftOppositeWheelSmoke[ 0 ], new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true, delegate( GameObject particleGameObj )
						{
							totalParticlesLoading--;
						}
						) );

						totalParticlesLoading++;
						StartCoroutine( CreateNewParticle( "fx_p_smoke_drift_opposite", "Wheel_FL", "fx_p_smoke_drift_opposite_FL", _driftOppositeWheelSmoke[ 1 ], new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true, delegate( GameObject particleGameObj )
						{
							totalParticlesLoading--;
						}
						) );

						while( totalParticlesLoading != 0 )
						{
							yield return null;
						}

						ToggleDifferentialSmokeParticles( _InGameSmokeParticles, true );
						ToggleDifferentialSmokeParticles( _driftOppositeWheelSmoke, true );

						// Captures authored rates, recording 0 for null entries and overwriting an
						// entry already present rather than appending. The flat index assumes both
						// lists are the same length: with three systems each, FL's second system
						// lands at 1 times 3 plus 1, which is 4.
						for( int i = 0 ; i < 2 ; i++ )
						{
							for( int j = 0 ; j < _driftOppositeWheelSmoke[ i ].Count ; j++ )
							{
								int currentIndex = i * _driftOppositeWheelSmoke[ i ].Count + j;
								if( _driftOppositeWheelSmoke[ i ][ j ] == null )
								{
									_driftOppositeWheelSmokeEmissionRates.Add( 0.0f );
									continue;
								}
								if( _driftOppositeWheelSmokeEmissionRates.Count > currentIndex )
								{
									_driftOppositeWheelSmokeEmissionRates[ currentIndex ] = _driftOppositeWheelSmoke[ i ][ j ].emissionRate;
									continue;
								}
								_driftOppositeWheelSmokeEmissionRates.Add( _driftOppositeWheelSmoke[ i ][ j ].emissionRate );
							}
						}
						break;
					default:
						yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_lane_change", "Wheel_FR", "fx_p_smoke_lane_change_FR", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true ) );

						yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_lane_change", "Wheel_FL", "fx_p_smoke_lane_change_FL", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.FrontWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true ) );
						break;
				}

				yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_burnout_right", "Wheel_FR", "fx_p_smoke_burnout_right_FR", _launchSmokeParticles[ (int)smokeParticle ], Vector3.zero, Vector3.zero, Vector3.one, false, true ) );

				yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_burnout_left", "Wheel_FL", "fx_p_smoke_burnout_left_FL", _launchSmokeParticles[ (int)smokeParticle ], Vector3.zero, new Vector3( 0.0f, 180.0f, 0.0f ), Vector3.one, false, true ) );
				break;
			case SMOKE_PARTICLE.REAR:
				switch( RaceManager.Instance.RaceData.RaceType )
				{
					case RaceDB.RACE_TYPE.DRAG:
						break;
					case RaceDB.RACE_TYPE.DRIFT:
						yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_drift_right", "Wheel_RR", "fx_p_smoke_drift_RR", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.RearWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true ) );

						yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_drift_left", "Wheel_RL", "fx_p_smoke_drift_RL", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.RearWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true ) );

						ToggleDifferentialSmokeParticles( _InGameSmokeParticles, true );
						break;
					default:
						yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_lane_change", "Wheel_RR", "fx_p_smoke_lane_change_RR", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.RearWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true ) );

						yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_lane_change", "Wheel_RL", "fx_p_smoke_lane_change_RL", _InGameSmokeParticles[ (int)smokeParticle ], new Vector3( 0.0f, -_carEngine.CarWheels.RearWheelRadius, 0.0f ), Vector3.zero, Vector3.one, false, true ) );
						break;
				}

				yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_burnout_right", "Wheel_RR", "fx_p_smoke_burnout_right_RR", _launchSmokeParticles[ (int)smokeParticle ], Vector3.zero, Vector3.zero, Vector3.one, false, true ) );

				yield return StartCoroutine( CreateNewParticle( "fx_p_smoke_burnout_left", "Wheel_RL", "fx_p_smoke_burnout_left_RL", _launchSmokeParticles[ (int)smokeParticle ], Vector3.zero, new Vector3( 0.0f, 180.0f, 0.0f ), Vector3.one, false, true ) );
				break;
		}

		// Records each in-game smoke system's authored emission rate at the same index it has in
		// the particle list, which UpdateDriftSmokeEmissionRate relies on when scaling.
		for( int i = 0 ; i < _InGameSmokeParticles[ (int)smokeParticle ].Count ; i++ )
		{
			if( _InGameSmokeParticles[ (int)smokeParticle ][ i ] == null )
			{
				_defaultInGameSmokeParticleEmissionRates[ (int)smokeParticle ].Add( 0.0f );
				continue;
			}
			if( _defaultInGameSmokeParticleEmissionRates[ (int)smokeParticle ].Count > i )
			{
				_defaultInGameSmokeParticleEmissionRates[ (int)smokeParticle ][ i ] = _InGameSmokeParticles[ (int)smokeParticle ][ i ].emissionRate;
				continue;
			}
			_defaultInGameSmokeParticleEmissionRates[ (int)smokeParticle ].Add( _InGameSmokeParticles[ (int)smokeParticle ][ i ].emissionRate );
		}
	}

	/// <summary>
	/// Sorts each smoke system by a name substring: "med" gives code 1, else "low" gives code 0,
	/// and anything else gives code 2. Each system's start colour becomes the light colour for its
	/// type, and when several systems share a type, the last one wins. A low system's second colour
	/// is 0.33 darker per channel: a start colour of 0.9 grey gives 0.57 grey at full alpha.
	/// </summary>
	private void InitializeDriftSmokeColors()
	{
		driftSmokeTypeList = new List<int[]>();
		for( int i = 0 ; i < _InGameSmokeParticles.Count ; i++ )
		{
			if( _InGameSmokeParticles[ i ] != null )
			{
				List<ParticleSystem> list = _InGameSmokeParticles[ i ];
				driftSmokeTypeList.Add( new int[ list.Count ] );
				for( int j = 0 ; j < list.Count ; j++ )
				{
					ParticleSystem particleSystem = list[ j ];
					if( particleSystem != null )
					{

						if( particleSystem.name.Contains( "med" ) )
						{
							driftSmokeTypeList[ i ][ j ] = 1;
							_medDriftSmokeColor_LIGHT = particleSystem.startColor;
						}
						else if( particleSystem.name.Contains( "low" ) )
						{
							driftSmokeTypeList[ i ][ j ] = 0;
							_lowRezDriftSmokeColor1_LIGHT = particleSystem.startColor;
							_lowRezDriftSmokeColor2_LIGHT = new Color( particleSystem.startColor.r - 0.33f, particleSystem.startColor.g - 0.33f, particleSystem.startColor.b - 0.33f, 1f );
						}
						else
						{
							driftSmokeTypeList[ i ][ j ] = 2;
							_otherDriftSmokeColor_LIGHT = particleSystem.startColor;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Requires driftSmokeTypeList built by InitializeDriftSmokeColors and a DriftAiDriver. The
	/// alpha is 1 when the absolute XOffset equals the perfect offset and 0 at the maximum offset;
	/// Color.Lerp clamps values outside that range. With a perfect offset of 0.5, a maximum of 2.5
	/// and an XOffset of 1.5, the alpha is 1 minus 1.0 over 2.0, which is 0.5, halfway between the
	/// dark and light colours.
	/// </summary>
	private void UpdateSmokeColor()
	{
		float alpha = 1f - ( Mathf.Abs( _driftAiDriver.XOffset ) - GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT ) / ( GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET - GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT );
		for( int i = 0 ; i < _InGameSmokeParticles.Count ; i++ )
		{
			if( _InGameSmokeParticles[ i ] != null )
			{
				List<ParticleSystem> list = _InGameSmokeParticles[ i ];
				for( int j = 0 ; j < list.Count ; j++ )
				{
					ParticleSystem particleSystem = list[ j ];
					if( particleSystem != null )
					{
						switch( (DRIFT_SMOKE_COLOR_TYPE)driftSmokeTypeList[ i ][ j ] )
						{
							case DRIFT_SMOKE_COLOR_TYPE.LOW:
								// Random.Range with int bounds excludes 100, so the blend factor
								// runs from 0 to 0.99 in steps of 0.01 and is redrawn on every
								// call.
								float random = UnityEngine.Random.Range( 0, 100 ) / 100.0f;
								Color s_lowRezColor1 = Color.Lerp( _lowRezDriftSmokeColor1_LIGHT, _lowRezDriftSmokeColor2_LIGHT, random );
								Color d_lowRezColor1 = Color.Lerp( _lowRezDriftSmokeColor1_DARK, _lowRezDriftSmokeColor2_DARK, random );
								particleSystem.startColor = Color.Lerp( d_lowRezColor1, s_lowRezColor1, alpha );
								break;
							case DRIFT_SMOKE_COLOR_TYPE.MED:
								particleSystem.startColor = Color.Lerp( _medDriftSmokeColor_DARK, _medDriftSmokeColor_LIGHT, alpha );
								break;
							case DRIFT_SMOKE_COLOR_TYPE.OTHER:
								particleSystem.startColor = Color.Lerp( _otherDriftSmokeColor_DARK, _otherDriftSmokeColor_LIGHT, alpha );
								break;
						}
					}
				}
			}
		}
	}

	#endregion

	#region Skidmarks

	/// <summary>
	/// Public entry point that positions the skid marks and lets Update start evaluating them; it
	/// does nothing when trails are off.
	/// </summary>
	public void InitializeSkidMarks()
	{
		if( _skidmarks != null )
		{
			_skidmarks.SetSkidMarkPosition();
			_updateSkidMarks = true;
		}
	}

	#endregion

	#region Supporting Particle Functions

	/// <summary>
	/// Finds the locator as a child with exactly this name and forwards with an identity local
	/// transform. The wrapper delegate passes the optional callback through, so the core overload
	/// always gets a non-null callback.
	/// </summary>
	private IEnumerator CreateNewParticle( string particleAssetName, string locatorName, string ParticleGameObjName, List<ParticleSystem> particleList, bool play, bool moveTransformUp, EB.Action<GameObject> callback = null )
	{
		GameObject locatorGameObj = EB.Util.GetObjectExactMatch( this.gameObject, locatorName ) as GameObject;
		yield return StartCoroutine( CreateNewParticle( particleAssetName, locatorGameObj, ParticleGameObjName, particleList, Vector3.zero, Vector3.zero, Vector3.one, play, moveTransformUp, delegate( GameObject particleGameObj )
		{
			if( callback != null )
			{
				callback( particleGameObj );
			}
		}
		) );
	}

	/// <summary>
	/// Same as the overload above but takes the locator object directly.
	/// </summary>
	private IEnumerator CreateNewParticle( string particleAssetName, GameObject locator, string ParticleGameObjName, List<ParticleSystem> particleList, bool play, bool moveTransformUp, EB.Action<GameObject> callback = null )
	{
		yield return StartCoroutine( CreateNewParticle( particleAssetName, locator, ParticleGameObjName, particleList, Vector3.zero, Vector3.zero, Vector3.one, play, moveTransformUp, delegate( GameObject particleGameObj )
		{
			if( callback != null )
			{
				callback( particleGameObj );
			}
		}
		) );
	}

	/// <summary>
	/// Name-based locator lookup with an explicit local transform.
	/// </summary>
	private IEnumerator CreateNewParticle( string particleAssetName, string locatorName, string ParticleGameObjName, List<ParticleSystem> particleList, Vector3 localPosition, Vector3 localEulerAngles, Vector3 localScale, bool play, bool moveTransformUp, EB.Action<GameObject> callback = null )
	{
		GameObject locatorGameObj = EB.Util.GetObjectExactMatch( this.gameObject, locatorName ) as GameObject;
		yield return StartCoroutine( CreateNewParticle( particleAssetName, locatorGameObj, ParticleGameObjName, particleList, localPosition, localEulerAngles, localScale, play, moveTransformUp, delegate( GameObject particleGameObj )
		{
			if( callback != null )
			{
				callback( particleGameObj );
			}
		}
		) );
	}

	/// <summary>
	/// Core creator. It takes an instance from the shared pool under a lock, places it at the
	/// locator, parents its root particle system there, names it and applies the local transform.
	/// With moveTransformUp, it then re-parents the system one level up. Every enabled, non-null
	/// system is appended to particleList and played if asked. On success there is no yield, so the
	/// whole body, callback included, runs inside the caller's StartCoroutine.
	/// </summary>
	private IEnumerator CreateNewParticle( string particleAssetName, GameObject locator, string ParticleGameObjName, List<ParticleSystem> particleList, Vector3 localPosition, Vector3 localEulerAngles, Vector3 localScale, bool play, bool moveTransformUp, EB.Action<GameObject> callback = null )
	{
		FxPoolManager.FxData fxData = null;
		lock( FxPoolManager.Instance )
		{
			fxData = FxPoolManager.Instance.GetFxInstance( particleAssetName );
		}

		// A missing asset is logged and still reported through the callback with null, so the
		// caller's loading counters still drop.
		if( fxData.Instance == null )
		{
			EB.Debug.LogError( "Requested asset is null: " + particleAssetName );
			if( callback != null )
			{
				callback( null );
			}
			yield break;
		}

		if( locator != null )
		{
			fxData.Instance.transform.position = locator.transform.position;
			fxData.Instance.transform.rotation = locator.transform.rotation;
		}

		ParticleSystem newParentParticle = fxData.ParticleSystemComponent;

		if( locator != null )
		{
			newParentParticle.transform.parent = locator.transform;
		}

		newParentParticle.name = ParticleGameObjName;
		newParentParticle.transform.localPosition = localPosition;
		newParentParticle.transform.localEulerAngles = localEulerAngles;
		newParentParticle.transform.localScale = localScale;

		// Unity keeps the world pose when the parent changes, so the system stays where the local
		// offset put it but stops following the locator itself.
		if( moveTransformUp && locator != null )
		{
			newParentParticle.transform.parent = locator.transform.parent;
		}

		for( int i = 0 ; i < fxData.EnabledParticles.Count ; i++ )
		{
			if( fxData.EnabledParticles[ i ] == null )
			{
				continue;
			}
			particleList.Add( fxData.EnabledParticles[ i ] );

			if( play )
			{
				fxData.EnabledParticles[ i ].Play();
			}
		}

		if( callback != null )
		{
			callback( fxData.Instance );
		}
	}

	/// <summary>
	/// Trail counterpart of CreateNewParticle; the locator must be non-null because it is used
	/// unchecked. A release hook is attached to the pooled data so that the trail is stopped when
	/// the pool takes the instance back.
	/// </summary>
	private IEnumerator CreateNewTrailRendererInstance( string trailGameObjName, GameObject locator, string TrailGameObjName, List<EBGenericTrailRendererInstance> trailList, Vector3 localPosition, Vector3 localEulerAngles, Vector3 localScale, bool play, EB.Action callback = null )
	{
		FxPoolManager.FxData fxData = null;
		lock( FxPoolManager.Instance )
		{
			fxData = FxPoolManager.Instance.GetFxInstance( trailGameObjName );
		}

		if( fxData.Instance == null )
		{
			EB.Debug.LogError( "Requested asset is null: " + trailGameObjName );
			if( callback != null )
			{
				callback();
			}
			yield break;
		}

		fxData.Instance.transform.position = locator.transform.position;
		fxData.Instance.transform.rotation = locator.transform.rotation;
		EBGenericTrailRendererInstance newTrailRendererInstance = fxData.Instance.GetComponent<EBGenericTrailRendererInstance>();
		fxData._onRelease = EB.SafeAction.Wrap( this, delegate( FxPoolManager.FxData fxDataInstance )
		{
			EBGenericTrailRendererInstance trailInstance = fxDataInstance.Instance.GetComponent<EBGenericTrailRendererInstance>();
			if( trailInstance != null )
			{
				trailInstance.Stop();
			}
		}
		 );

		newTrailRendererInstance.transform.parent = locator.transform;

		newTrailRendererInstance.name = TrailGameObjName;
		newTrailRendererInstance.transform.localPosition = localPosition;
		newTrailRendererInstance.transform.localEulerAngles = localEulerAngles;
		newTrailRendererInstance.transform.localScale = localScale;
		trailList.Add( newTrailRendererInstance );

		if( play )
		{
			newTrailRendererInstance.Play();
		}

		if( callback != null )
		{
			callback();
		}
	}

	#endregion

	#region Particle Functions

	/// <summary>
	/// emissionRateList is read at the same indexes as particleList, so it must be at least as
	/// long. Systems that are null or already at the target rate are skipped. With
	/// enableBasedOnRate, a positive rate switches emission on and a zero rate switches it off, so
	/// the switch is only re-checked when the rate changes.
	/// </summary>
	private void UpdateParticleEmissionRate( List<ParticleSystem> particleList, List<float> emissionRateList, bool enableBasedOnRate = false )
	{
		for( int particleIndex = 0 ; particleIndex < particleList.Count ; particleIndex++ )
		{
			if( particleList[ particleIndex ] == null || particleList[ particleIndex ].emissionRate == emissionRateList[ particleIndex ] )
			{
				continue;
			}
			float emissionRate = emissionRateList[ particleIndex ];
			if( enableBasedOnRate )
			{
				if( emissionRate > 0.0f && !particleList[ particleIndex ].enableEmission )
				{
					particleList[ particleIndex ].enableEmission = true;
				}
				else if( emissionRate == 0.0f && particleList[ particleIndex ].enableEmission )
				{
					particleList[ particleIndex ].enableEmission = false;
				}
			}
			particleList[ particleIndex ].emissionRate = emissionRate;
		}
	}

	private void StopParticles( List<ParticleSystem> particleList )
	{
		for( int i = 0 ; i < particleList.Count ; i++ )
		{
			if( particleList[ i ] == null )
			{
				continue;
			}
			particleList[ i ].Stop();
		}
	}

	/// <summary>
	/// A null list or null entries are ignored; this only switches emission, not playback.
	/// </summary>
	private void ToggleEnableParticleEmission( List<ParticleSystem> particleList, bool enabled )
	{
		if( particleList == null )
		{
			return;
		}
		for( int i = 0 ; i < particleList.Count ; i++ )
		{
			if( particleList[ i ] == null )
			{
				continue;
			}
			particleList[ i ].enableEmission = enabled;
		}
	}

	private void ToggleEnableTrails( EBGenericTrailRendererInstance[] trails, bool enabled )
	{
		if( trails == null )
		{
			return;
		}
		for( int i = 0 ; i < trails.Length ; i++ )
		{
			if( trails[ i ] == null )
			{
				continue;
			}
			trails[ i ].enabled = enabled;
		}
	}

	/// <summary>
	/// Replaces the whole start colour, tint included, of every non-null system.
	/// </summary>
	private void ChangeParticleColor( List<ParticleSystem> particleList, Color color )
	{
		if( particleList == null )
		{
			return;
		}
		for( int i = 0 ; i < particleList.Count ; i++ )
		{
			if( particleList[ i ] == null )
			{
				continue;
			}
			particleList[ i ].startColor = color;
		}
	}

	/// <summary>
	/// GetComponentsInChildren also returns the parent's own Transform and every deeper level, so
	/// the parent test limits the move to direct children. The array is taken before any move, so
	/// re-parenting does not disturb the loop. newParent must be non-null whenever there is a child
	/// to move.
	/// </summary>
	private void ChangeParentOfImmediateChildren( GameObject CurrentParent, GameObject newParent )
	{
		if( CurrentParent != null )
		{
			Transform[] transforms = CurrentParent.GetComponentsInChildren<Transform>();
			foreach( Transform transform   in transforms )
			{
				if( transform.parent == CurrentParent.transform )
				{
					transform.parent = newParent.transform;
				}
			}
		}
	}

	#endregion

	#region Event Responses

	/// <summary>
	/// Plays every backfire puff on each upshift; opponent shifts are dropped while the opponent is
	/// outside the visible window.
	/// </summary>
	private void OnShiftUp( bool isOpponent )
	{
		if( isOpponent && !CanEmitOpponentParticles )
		{
			return;
		}
		for( int i = 0 ; i < _backfireParticleList.Count ; i++ )
		{
			if( _backfireParticleList[ i ] != null )
			{
				_backfireParticleList[ i ].Play();
			}
		}
	}

	#endregion

	/// <summary>
	/// Starts or stops only the systems whose playing state differs, so calling it every frame does
	/// no repeated work. Does nothing when particles are disabled in debug settings.
	/// </summary>
	private void TogglePlayParticles( List<List<ParticleSystem>> particleList, bool play )
	{
		if( (bool)DebugSettings.DisableParticles )
		{
			return;
		}
		if( particleList == null )
		{
			return;
		}
		for( int i = 0 ; i < particleList.Count ; i++ )
		{
			if( particleList[ i ] == null )
			{
				continue;
			}
			for( int j = 0 ; j < particleList[ i ].Count ; j++ )
			{
				if( particleList[ i ][ j ] != null )
				{
					if( play )
					{
						if( !particleList[ i ][ j ].isPlaying )
						{
							particleList[ i ][ j ].Play();
						}
					}
					else
					{
						if( particleList[ i ][ j ].isPlaying )
						{
							particleList[ i ][ j ].Stop();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Unlike its neighbours, this does not guard against a null outer list or null inner lists.
	/// </summary>
	public void ToggleEmissionParticles( List<List<ParticleSystem>> particleList, bool emit )
	{
		if( (bool)DebugSettings.DisableParticles )
		{
			return;
		}
		for( int i = 0 ; i < particleList.Count ; i++ )
		{
			for( int j = 0 ; j < particleList[ i ].Count ; j++ )
			{
				if( particleList[ i ][ j ] != null )
				{
					particleList[ i ][ j ].enableEmission = emit;
				}
			}
		}
	}

	/// <summary>
	/// One-shot impact effect. It is called on the opponent's controller too, and that controller's
	/// own guards apply there.
	/// </summary>
	private void PlayCollisionParticles( COLLISION_PARTICLE_TYPE collisionParticleType )
	{
		if( (bool)DebugSettings.DisableParticles || !_initialized )
		{
			return;
		}
		if( _collisionParticleList.Count == 0 )
		{
			return;
		}

		if( !CanEmitParticles )
		{
			return;
		}

		List<ParticleSystem> particleSystemList = _collisionParticleList[ (int)collisionParticleType ];
		for( int i = 0 ; i < particleSystemList.Count ; i++ )
		{
			if( particleSystemList[ i ] != null )
			{
				// Simulating a tiny step with restart set rewinds the system to its start before
				// Play, so a repeated impact fires from the beginning instead of continuing the
				// old burst.
				particleSystemList[ i ].Simulate( 0.001f, true );
				particleSystemList[ i ].Play();
			}
		}
	}

	/// <summary>
	/// Continuous-contact effect. With play set, the first system is moved to the contact point and
	/// aimed along forward, emission goes on, and only systems not already running are restarted,
	/// so ongoing contact keeps the current particles. Clearing play only switches emission off.
	/// The list for this type must hold at least one entry, because entry 0 is read directly.
	/// </summary>
	private void PlayCollisionParticles( COLLISION_PARTICLE_TYPE collisionParticleType, Vector3 collisionPoint, Vector3 forward, bool play )
	{
		if( (bool)DebugSettings.DisableParticles || !_initialized )
		{
			return;
		}
		if( _collisionParticleList.Count == 0 )
		{
			return;
		}

		if( !CanEmitParticles )
		{
			return;
		}

		List<ParticleSystem> particleSystemList = _collisionParticleList[ (int)collisionParticleType ];
		if( play )
		{
			if( particleSystemList[ 0 ] != null )
			{
				particleSystemList[ 0 ].transform.forward = forward;
				particleSystemList[ 0 ].transform.position = collisionPoint;
			}
			for( int i = 0 ; i < particleSystemList.Count ; i++ )
			{
				if( particleSystemList[ i ] == null )
				{
					continue;
				}
				particleSystemList[ i ].enableEmission = play;
				if( !particleSystemList[ i ].isPlaying )
				{
					particleSystemList[ i ].Simulate( 0.001f, true );
					particleSystemList[ i ].Play();
				}
			}
		}
		else
		{
			ToggleEnableParticleEmission( particleSystemList, false );
		}
	}

	#region Wheel Blur (Wheeel Safety)

	/// <summary>
	/// Ignored in drift races. Otherwise the setter applies the new state straight away through
	/// UpdateWheels, without waiting for the next frame.
	/// </summary>
	public WHEEL_BLUR_STATE WheelBlurState
	{
		get
		{
			return _wheelBlurState;
		}
		set
		{
			if( RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT )
			{
				_wheelBlurState = value;
				UpdateWheels();
			}
		}
	}

	#endregion

	#region Smoke

	/// <summary>
	/// Debug-disabled particles force this off. Turning it on re-arms the shared 0.5 s smoke timer;
	/// turning it off leaves the timer running.
	/// </summary>
	public bool ForceSmokeOn
	{
		set
		{
			if( (bool)DebugSettings.DisableParticles )
			{
				_forceSmokeOn = false;
				return;
			}
			if( value )
			{
				_smokeTimer = _maxSmokeTimer;
			}
			_forceSmokeOn = value;
		}
	}

	/// <summary>
	/// Same rules as ForceSmokeOn, for the burnout smoke.
	/// </summary>
	public bool ForceLaunchSmokeOn
	{
		set
		{
			if( (bool)DebugSettings.DisableParticles )
			{
				_forceLaunchSmokeOn = false;
				return;
			}
			if( value )
			{
				_smokeTimer = _maxSmokeTimer;
			}
			_forceLaunchSmokeOn = value;
		}
	}

	public bool ForceTireSkidAudioOn
	{
		set
		{
			_forceTireSkidAudioOn = value;
		}
	}

	#endregion

	#region Skid Marks

	/// <summary>
	/// Street-like races check, in order, for jumping (marks off), then braking, skidding, a fresh
	/// landing, a steering angle above threshold, and, once the race has started, sideways sliding.
	/// The player collision controller must have been set, which holds outside drift races. Drift
	/// races use skidding or a large drift angle outside straightaways. Drag races use skidding
	/// alone. Any other race type keeps the previous value.
	/// </summary>
	private void UpdateSkidMarks()
	{
		switch( RaceManager.Instance.RaceData.RaceType )
		{
			case RaceDB.RACE_TYPE.STREET:
			case RaceDB.RACE_TYPE.TAKEDOWN:
			case RaceDB.RACE_TYPE.GETAWAY:
			case RaceDB.RACE_TYPE.STATHAM:
			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
				_skidmarksOn = false;
				if( _playerCollisionController.Jumping )
				{
					return;
				}
				if( _carEngine.Braking )
				{
					// If we are braking, then enable skid marks
					_skidmarksOn = true;
				}
				else if( _carEngine.TiresSkidding )
				{
					// If we are skidding, then enable skid marks
					_skidmarksOn = true;
				}
				else if( _playerCollisionController.JustLanded )
				{
					// If we just landed, enable skid marks
					_skidmarksOn = true;
				}
				else if( Mathf.Abs( _carEngine.TurnAngle ) > GameplayTuning.Instance.TURN_ANGLE_SKID_THRESHOLD )
				{
					// Lane changing, enable skid marks
					_skidmarksOn = true;
				}
				else if( RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED )
				{
					// If we are sliding too much, then enable skid marks
					float velAngle = Vector3.Angle( this.transform.forward, this.GetComponent<Rigidbody>().velocity );
					// Angle in degrees, 0 to 180, between the facing and the velocity: straight
					// ahead gives about 0 and rolling backwards gives about 180.
					if( velAngle > GameplayTuning.Instance.SIDE_VELOCITY_ANGLE_TO_SKID )
					{
						_skidmarksOn = true;
					}
				}
				break;
			case RaceDB.RACE_TYPE.DRIFT:
				if( _carEngine.TiresSkidding || ( Mathf.Abs( _driftAiDriver.DriftAngle ) > GameplayTuning.Instance.DRIFT_ANGLE_FOR_SMOKE && _driftAiDriver._currentDriftAngleStatus != DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY ) )
				{
					_skidmarksOn = true;
				}
				else
				{
					_skidmarksOn = false;
				}
				break;
			case RaceDB.RACE_TYPE.DRAG:
				_skidmarksOn = _carEngine.TiresSkidding;
				break;
		}
	}

	/// <summary>
	/// False for an AI car outside the visible window. Otherwise marks are drawn when the car is
	/// grounded, or always in drift races, and only while UpdateSkidMarks has them on.
	/// </summary>
	public bool DrawSkidMarks
	{
		get
		{
			if( !CanDrawOpponentSkidMark )
			{
				return false;
			}
			return ( _carEngine.CarVisuals.Grounded || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT ) && _skidmarksOn;
		}
	}

	#endregion

	#region Wheels

	/// <summary>
	/// Collects renderers and animations from the body parts the car creator supplies. Plain rims
	/// whose material has _RimBlur start at 0 and blur rims with it start at 1 and enabled, while
	/// blur rims without it are hidden. Any rim with the property turns on smooth blending unless
	/// the device is slow. Each outer list holds a single entry, so the outer loops run once.
	/// </summary>
	private void InitializeWheels()
	{
		if( _carCreator == null )
		{
			return;
		}
		List<List<GameObject>> wheelFrontParts = new List<List<GameObject>>();
		wheelFrontParts.Add( _carCreator.GetBodyPartObjects( CarDB.PART_CATEGORY.RIM_FRONT, this.gameObject ) );
		for( int i = 0 ; i < wheelFrontParts.Count ; i++ )
		{
			for( int j = 0 ; j < wheelFrontParts[ i ].Count ; j++ )
			{
				MeshRenderer[] meshRenderers = wheelFrontParts[ i ][ j ].GetComponentsInChildren<MeshRenderer>();

				foreach( MeshRenderer meshRenderer   in meshRenderers )
				{
					if( meshRenderer != null )
					{
						_wheelRenderersFront.Add( meshRenderer );
						if( meshRenderer.material.HasProperty( "_RimBlur" ) )
						{
							meshRenderer.material.SetFloat( "_RimBlur", 0.0f );
							_shouldLerpWheelBlur = true;
						}
					}
				}
			}
		}
		List<List<GameObject>> wheelRearParts = new List<List<GameObject>>();
		wheelRearParts.Add( _carCreator.GetBodyPartObjects( CarDB.PART_CATEGORY.RIM_REAR, this.gameObject ) );
		for( int i = 0 ; i < wheelRearParts.Count ; i++ )
		{
			for( int j = 0 ; j < wheelRearParts[ i ].Count ; j++ )
			{
				MeshRenderer[] meshRenderers = wheelRearParts[ i ][ j ].GetComponentsInChildren<MeshRenderer>();

				foreach( MeshRenderer meshRenderer   in meshRenderers )
				{
					if( meshRenderer != null )
					{
						_wheelRenderersRear.Add( meshRenderer );
						if( meshRenderer.material.HasProperty( "_RimBlur" ) )
						{
							meshRenderer.material.SetFloat( "_RimBlur", 0.0f );
							_shouldLerpWheelBlur = true;
						}
					}
				}
			}
		}

		List<List<GameObject>> wheelFrontBlurParts = new List<List<GameObject>>();
		wheelFrontBlurParts.Add( _carCreator.GetBodyPartObjects( CarDB.PART_CATEGORY.RIM_BLUR_FRONT, this.gameObject ) );
		for( int i = 0 ; i < wheelFrontBlurParts.Count ; i++ )
		{
			for( int j = 0 ; j < wheelFrontBlurParts[ i ].Count ; j++ )
			{
				MeshRenderer[] meshRenderers = wheelFrontBlurParts[ i ][ j ].GetComponentsInChildren<MeshRenderer>();

				foreach( MeshRenderer meshRenderer   in meshRenderers )
				{
					if( meshRenderer != null )
					{
						_wheelBlurRenderersFront.Add( meshRenderer );
						if( meshRenderer.material.HasProperty( "_RimBlur" ) )
						{
							meshRenderer.material.SetFloat( "_RimBlur", 1.0f );
							meshRenderer.enabled = true;
							_shouldLerpWheelBlur = true;
						}
						else
						{
							meshRenderer.enabled = false;
						}
					}
				}
			}
		}
		List<List<GameObject>> wheelRearBlurParts = new List<List<GameObject>>();
		wheelRearBlurParts.Add( _carCreator.GetBodyPartObjects( CarDB.PART_CATEGORY.RIM_BLUR_REAR, this.gameObject ) );
		for( int i = 0 ; i < wheelRearBlurParts.Count ; i++ )
		{
			for( int j = 0 ; j < wheelRearBlurParts[ i ].Count ; j++ )
			{
				MeshRenderer[] meshRenderers = wheelRearBlurParts[ i ][ j ].GetComponentsInChildren<MeshRenderer>();

				foreach( MeshRenderer meshRenderer   in meshRenderers )
				{
					if( meshRenderer != null )
					{
						_wheelBlurRenderersRear.Add( meshRenderer );
						if( meshRenderer.material.HasProperty( "_RimBlur" ) )
						{
							meshRenderer.material.SetFloat( "_RimBlur", 1.0f );
							meshRenderer.enabled = true;
							_shouldLerpWheelBlur = true;
						}
						else
						{
							meshRenderer.enabled = false;
						}
					}
				}
			}
		}

		List<List<GameObject>> tireFrontParts = new List<List<GameObject>>();
		tireFrontParts.Add( _carCreator.GetBodyPartObjects( CarDB.PART_CATEGORY.TIRE_FRONT, this.gameObject ) );
		for( int i = 0 ; i < tireFrontParts.Count ; i++ )
		{
			for( int j = 0 ; j < tireFrontParts[ i ].Count ; j++ )
			{
				Animation[] animations = tireFrontParts[ i ][ j ].GetComponentsInChildren<Animation>();
				foreach( Animation animation   in animations )
				{
					if( animation != null )
					{
						_tireAnimationsFront.Add( animation );
					}
				}
			}
		}
		List<List<GameObject>> tireRearParts = new List<List<GameObject>>();
		tireRearParts.Add( _carCreator.GetBodyPartObjects( CarDB.PART_CATEGORY.TIRE_REAR, this.gameObject ) );
		for( int i = 0 ; i < tireRearParts.Count ; i++ )
		{
			for( int j = 0 ; j < tireRearParts[ i ].Count ; j++ )
			{
				Animation[] animations = tireRearParts[ i ][ j ].GetComponentsInChildren<Animation>();
				foreach( Animation animation   in animations )
				{
					if( animation != null )
					{
						_tireAnimationsRear.Add( animation );
					}
				}
			}
		}

		// Applied after all rims are scanned, so it overrides any _RimBlur found above.
		if( PerformanceManager.Instance.SlowDevice )
		{
			_shouldLerpWheelBlur = false;
		}
	}

	#endregion

	#region Functions

	/// <summary>
	/// Runs nothing until Initialize completes. Ghost cars skip smoke and skid marks. With the
	/// engine off, wheels still update from the animation speed, but launch smoke is skipped.
	/// </summary>
	private void Update()
	{
		if( !_initialized )
		{
			return;
		}

		UpdateAudio();

		UpdateNOS();

		if( _InGameSmokeParticles.Count != 0 && !_carEngine.IsGhostCar )
		{
			UpdateSmokeTimer();
			UpdateSmoke();
		}

		if( _updateSkidMarks && !_carEngine.IsGhostCar )
		{
			UpdateSkidMarks();
		}

		if( !_carEngine.EngineOn )
		{
			UpdateWheels();
			return;
		}
		if( _launchSmokeParticles.Count != 0 && !_carEngine.IsGhostCar )
		{
			UpdateLaunchSmoke();
		}

		UpdateWheels();
	}

	/// <summary>
	/// Distance accumulates only in physics steps while the engine is on, so stops and replays with
	/// the engine off add nothing.
	/// </summary>
	private void FixedUpdate()
	{
		if( _carEngine == null )
		{
			return;
		}
		if( !_carEngine.EngineOn || !_initialized )
		{
			return;
		}

		UpdateDistanceTravelled();
	}


	/// <summary>
	/// NONE starts NOS when the car begins using it, unless the race has finished. More than 1.0
	/// available NOS picks the super particles. SUPER_NOS drops to normal NOS as soon as the
	/// available amount falls below 1.0, even mid-use. Either active state shuts the particles off
	/// once NOS has been unused for more than one accumulated second. An amount of exactly 1.0
	/// starts normal NOS but keeps super NOS going.
	/// </summary>
	private void UpdateNOS()
	{
		switch( _currentNosState )
		{
			case NOS_STATE.NONE:
				if( RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED )
				{
					return;
				}
				if( _carEngine.CarNOS.UsingNOS )
				{
					_nitrousFadeTimer = 0.0f;
					if( _carEngine.CarNOS.AvailableNOS > 1.0f )
					{
						PlaySuperNOSParticles( true );
						_currentNosState = NOS_STATE.SUPER_NOS;
					}
					else
					{
						PlayNOSParticles( true );
						_currentNosState = NOS_STATE.NOS;
					}
					if( !_motionBlurEnabled )
					{
						ToggleSpeedLines( true );
					}
				}
				break;
			case NOS_STATE.SUPER_NOS:
				if( _carEngine.CarNOS.AvailableNOS < 1.0f )
				{
					SwapSuperNosToNosParticles();
					_currentNosState = NOS_STATE.NOS;
				}
				else if( !_carEngine.CarNOS.UsingNOS )
				{
					_nitrousFadeTimer += Time.deltaTime;
					if( _nitrousFadeTimer > 1.0f )
					{
						DisableNOS();
					}
				}
				break;
			case NOS_STATE.NOS:
				if( !_carEngine.CarNOS.UsingNOS )
				{
					_nitrousFadeTimer += Time.deltaTime;
					if( _nitrousFadeTimer > 1.0f )
					{
						DisableNOS();
					}
				}
				break;
		}
	}

	/// <summary>
	/// The guard makes this harmless before Initialize has created the NOS groups, as on its own
	/// early call there.
	/// </summary>
	public void DisableNOS( bool forceDisable = false )
	{
		if( _nos == null || _nos._particleList == null || _superNos == null || _superNos._particleList == null )
		{
			return;
		}
		PlayNOSParticles( false );
		PlaySuperNOSParticles( false );
		if( !_motionBlurEnabled )
		{
			ToggleSpeedLines( false );
		}
		_currentNosState = NOS_STATE.NONE;
	}

	/// <summary>
	/// Play or stop first, then the emission switch, so enabling shows particles at once and
	/// disabling stops them outright rather than letting them trail off.
	/// </summary>
	private void PlayNOSParticles( bool enable )
	{
		TogglePlayParticles( _nos._particleList, enable );

		ToggleEmissionParticles( _nos._particleList, enable );
	}

	private void PlaySuperNOSParticles( bool enable )
	{
		TogglePlayParticles( _superNos._particleList, enable );

		ToggleEmissionParticles( _superNos._particleList, enable );
	}

	/// <summary>
	/// Used when the available NOS drops below 1.0 while super NOS is showing.
	/// </summary>
	private void SwapSuperNosToNosParticles()
	{
		PlaySuperNOSParticles( false );
		PlayNOSParticles( true );
	}

	private void UpdateDistanceTravelled()
	{
		// Distance grows by the straight-line step per physics tick. The first tick only records
		// the starting position.
		_prevPosition = _curPosition;
		_curPosition = this.gameObject.transform.position;
		if( !_distanceTrackingStarted )
		{
			_distanceTrackingStarted = true;
			_prevPosition = _curPosition;
		}

		_distanceTravelled += Vector3.Distance( _prevPosition, _curPosition );
	}

	/// <summary>
	/// Does nothing in drag races or on an empty list. Emission and playback are switched together,
	/// and playback only where its state differs.
	/// </summary>
	private void ToggleSpeedLines( bool enable )
	{
		if( _speedLinesParticleList == null )
		{
			return;
		}

		if( RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG )
		{
			if( enable )
			{
				ToggleEnableParticleEmission( _speedLinesParticleList, true );
				for( int i = 0 ; i < _speedLinesParticleList.Count ; i++ )
				{
					if( _speedLinesParticleList[ i ] != null )
					{
						if( !_speedLinesParticleList[ i ].isPlaying )
						{
							_speedLinesParticleList[ i ].Play();
						}
					}
				}
			}
			else
			{
				ToggleEnableParticleEmission( _speedLinesParticleList, false );
				for( int i = 0 ; i < _speedLinesParticleList.Count ; i++ )
				{
					if( _speedLinesParticleList[ i ] != null )
					{
						if( _speedLinesParticleList[ i ].isPlaying )
						{
							_speedLinesParticleList[ i ].Stop();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Chooses a speed in m/s, maps it to a 0 to 1 blur, and applies it per axle. While revving,
	/// the speed stays 0 unless the local launch controller reports a launch, and only the driven
	/// axle blurs: front for FWD, rear otherwise. With the engine off, the animation speed in km/h
	/// is divided by 3.6, so 72 km/h becomes 20 m/s.
	/// </summary>
	private void UpdateWheels()
	{
		float speed = 0;
		bool useFrontWheel = true;
		bool useRearWheel = true;

		if( _carEngine.EngineOn )
		{
			if( _carEngine.Revving )
			{
				if( RaceManager.Instance.LocalLaunchController != null )
				{
					if( RaceManager.Instance.LocalLaunchController.Launched )
					{
						// Eases the launch blur toward 1 at Time.deltaTime times 1.5 per frame,
						// about 0.025 of the remaining gap per frame at 60 fps.
						_launchWheelBlurAmount = Mathf.Lerp( _launchWheelBlurAmount, 1.0f, Time.deltaTime * 1.5f );
						// The start speed plus the eased amount times the full-blur speed: with a
						// start of 5, a full speed of 25 and an amount of 0.5, the speed is 17.5,
						// which gives a blur of 12.5 over 20, or 0.625.
						speed = GameplayTuning.Instance.SPEED_TO_START_WHEEL_BLUR_IN_MS + _launchWheelBlurAmount * GameplayTuning.Instance.SPEED_FOR_FULL_WHEEL_BLUR_IN_MS;
					}
				}
				if( _carEngine.CarDifferential.Differential == CarDifferential.CAR_DIFFERENTIAL.FWD )
				{
					useRearWheel = false;
				}
				else
				{
					useFrontWheel = false;
				}
			}
			else
			{
				if( _wheelBlurState == WHEEL_BLUR_STATE.FORCE_ON )
				{
					speed = GameplayTuning.Instance.SPEED_FOR_FULL_WHEEL_BLUR_IN_MS;
				}
				else if( _wheelBlurState == WHEEL_BLUR_STATE.NONE )
				{
					speed = _carEngine.EngineSpeed;
				}
			}
		}
		else
		{
			speed = _isAI ? RaceManager.Instance.OpponentAnimNodeSpeedKMH / 3.6f : RaceManager.Instance.PlayerAnimNodeSpeedKMH / 3.6f;
		}

		// A linear ramp between the two tuning speeds: with a start of 5 and a full speed of 25, a
		// speed of 15 gives 0.5. Anything below the start gives 0 and anything above the full
		// speed gives 1.
		float wheelBlurLerp = Mathf.Clamp01( (float)( ( speed - GameplayTuning.Instance.SPEED_TO_START_WHEEL_BLUR_IN_MS ) / ( GameplayTuning.Instance.SPEED_FOR_FULL_WHEEL_BLUR_IN_MS - GameplayTuning.Instance.SPEED_TO_START_WHEEL_BLUR_IN_MS ) ) );
		// Without smooth blending the blur snaps: 0.51 becomes 1 and exactly 0.5 becomes 0.
		if( !_shouldLerpWheelBlur && wheelBlurLerp > 0.5f )
		{
			wheelBlurLerp = 1.0f;
		}
		else if( !_shouldLerpWheelBlur && wheelBlurLerp <= 0.5f )
		{
			wheelBlurLerp = 0.0f;
		}

		SetWheelBlur( true, useFrontWheel ? wheelBlurLerp : 0.0f );
		SetWheelBlur( false, useRearWheel ? wheelBlurLerp : 0.0f );
	}

	/// <summary>
	/// Returns early when the axle's amount is unchanged, so it can be called every frame. The
	/// amount is clamped to 0 to 1. When blurry rims are shown, full blur stops CarEngine's wheel
	/// rotation and plays the blur-rim and tire animations. Without blurry rims, full blur hides
	/// the plain rim renderers instead. Blur rims always receive the amount through _RimBlur.
	/// </summary>
	private void SetWheelBlur( bool front, float amount )
	{
		if( front )
		{
			if( amount == _FrontWheelBlurAmount )
			{
				return;
			}
			else
			{
				_FrontWheelBlurAmount = amount;
			}
		}
		else
		{
			if( amount == _RearWheelBlurAmount )
			{
				return;
			}
			else
			{
				_RearWheelBlurAmount = amount;
			}
		}

		bool fullWheelBlur = false;
		bool wheelsBlurred = false;
		List<Renderer> wheelRenderers = null;
		List<Renderer> wheelBlurRenderers = null;
		List<Animation> tireAnimation = null;

		if( amount >= 1f )
		{
			amount = 1.0f;
			fullWheelBlur = true;
			wheelsBlurred = true;
		}
		else if( amount > 0f )
		{
			fullWheelBlur = false;
			wheelsBlurred = true;
		}
		else if( amount <= 0f )
		{
			amount = 0.0f;
			fullWheelBlur = false;
			wheelsBlurred = false;
		}
		if( front )
		{
			_fullWheelBlurFront = fullWheelBlur;
			_wheelsBlurredFront = wheelsBlurred;
			// At full blur the blurred rim already shows the spin, so CarEngine is told not to
			// rotate this axle.
			if( _fullWheelBlurFront && PerformanceManager.Instance.IsShowingBlurryRims() ) // If front wheels are at full wheel blur and we are using wheel blur, stop the wheels rotating speed
			{
				_carEngine.RotateWheelsFront = false;
			}
			else
			{
				_carEngine.RotateWheelsFront = true;
			}
			wheelRenderers = _wheelRenderersFront;
			wheelBlurRenderers = _wheelBlurRenderersFront;
			tireAnimation = _tireAnimationsFront;
		}
		else
		{
			_fullWheelBlurRear = fullWheelBlur;
			_wheelsBlurredRear = wheelsBlurred;
			if( _fullWheelBlurRear && PerformanceManager.Instance.IsShowingBlurryRims() ) // If rear wheels are at full wheel blur and we are using wheel blur, stop the wheels rotating speed
			{
				_carEngine.RotateWheelsRear = false;
			}
			else
			{
				_carEngine.RotateWheelsRear = true;
			}
			wheelRenderers = _wheelRenderersRear;
			wheelBlurRenderers = _wheelBlurRenderersRear;
			tireAnimation = _tireAnimationsRear;
		}

		if( fullWheelBlur && PerformanceManager.Instance.IsShowingBlurryRims() )
		{
			for( int i = 0 ; i < wheelBlurRenderers.Count ; i++ )
			{
				if( wheelBlurRenderers[ i ] != null )
				{
					if( wheelBlurRenderers[ i ].GetComponent<Animation>() != null )
					{
						if( !wheelBlurRenderers[ i ].GetComponent<Animation>().isPlaying )
						{
							wheelBlurRenderers[ i ].GetComponent<Animation>().Play();
						}
					}
				}
			}
			for( int i = 0 ; i < tireAnimation.Count ; i++ )
			{
				if( !tireAnimation[ i ].isPlaying )
				{
					tireAnimation[ i ].Play();
				}
			}
		}
		else
		{
			for( int i = 0 ; i < wheelBlurRenderers.Count ; i++ )
			{
				if( wheelBlurRenderers[ i ] != null )
				{
					if( wheelBlurRenderers[ i ].GetComponent<Animation>() != null )
					{
						if( wheelBlurRenderers[ i ].GetComponent<Animation>().isPlaying )
						{
							wheelBlurRenderers[ i ].GetComponent<Animation>().Stop();
						}
					}
				}
			}
			for( int i = 0 ; i < tireAnimation.Count ; i++ )
			{
				if( tireAnimation[ i ].isPlaying )
				{
					tireAnimation[ i ].Stop();
				}
			}
		}

		// Without blurry rims only visibility changes, so plain rims show below full blur and hide
		// at full blur. With blurry rims, the plain rim material is blended through _RimBlur
		// instead.
		for( int i = 0 ; i < wheelRenderers.Count ; i++ )
		{
			if( wheelRenderers[ i ] != null )
			{
				if( !PerformanceManager.Instance.IsShowingBlurryRims() )
				{
					if( amount >= 1.0f )
					{
						if( wheelRenderers[ i ].enabled )
						{
							wheelRenderers[ i ].enabled = false;
						}
					}
					else
					{
						if( !wheelRenderers[ i ].enabled )
						{
							wheelRenderers[ i ].enabled = true;
						}
					}
				}
				else
				{
					wheelRenderers[ i ].material.SetFloat( "_RimBlur", amount );
				}
			}
		}
		for( int i = 0 ; i < wheelBlurRenderers.Count ; i++ )
		{
			if( wheelBlurRenderers[ i ] != null )
			{
				wheelBlurRenderers[ i ].material.SetFloat( "_RimBlur", amount );
			}
		}
	}

	/// <summary>
	/// Puts _RimBlur to 0 on both renderer lists and stops tire animations; tire entries are not
	/// null-checked, unlike the renderers.
	/// </summary>
	private void ResetWheels( List<Renderer> wheelRenderers, List<Renderer> wheelBlurRenderers, List<Animation> tireAnimation )
	{
		for( int i = 0 ; i < wheelRenderers.Count ; i++ )
		{
			if( wheelRenderers[ i ] != null )
			{
				wheelRenderers[ i ].material.SetFloat( "_RimBlur", 0.0f );
			}
		}
		for( int i = 0 ; i < wheelBlurRenderers.Count ; i++ )
		{
			if( wheelBlurRenderers[ i ] != null )
			{
				wheelBlurRenderers[ i ].material.SetFloat( "_RimBlur", 0.0f );
			}
		}
		for( int i = 0 ; i < tireAnimation.Count ; i++ )
		{
			if( tireAnimation[ i ].isPlaying )
			{
				tireAnimation[ i ].Stop();
			}
		}
	}

	/// <summary>
	/// Copies CarEngine's brake-light flag to both flares once the race has started; it does
	/// nothing unless both renderers were found.
	/// </summary>
	private void UpdateBrakeLights()
	{
		if( RaceManager.Instance.RaceNotStarted )
		{
			return;
		}
		// Toggle Brake Lights
		if( _leftBrakeLight != null && _rightBrakeLight != null )
		{
			_leftBrakeLight.enabled = _carEngine.BrakeLightsOn;
			_rightBrakeLight.enabled = _carEngine.BrakeLightsOn;
		}
	}

	/// <summary>
	/// Touches only the driven axle's inner list: index 1 (FRONT) for FWD and index 0 (REAR) for
	/// BWD and AWD. An empty outer list returns at once.
	/// </summary>
	private void ToggleDifferentialSmokeParticles( List<List<ParticleSystem>> particleList, bool enable )
	{
		if( particleList.Count == 0 )
		{
			return;
		}
		switch( _carEngine.CarDifferential.Differential )
		{
			case CarDifferential.CAR_DIFFERENTIAL.FWD:
				ToggleEnableParticleEmission( particleList[ 1 ], enable );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.BWD:
				ToggleEnableParticleEmission( particleList[ 0 ], enable );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.AWD:
				ToggleEnableParticleEmission( particleList[ 0 ], enable );
				break;
		}
	}

	private void UpdateSmokeParticlesAlpha( List<List<ParticleSystem>> particleList, float alpha )
	{
		if( particleList.Count == 0 )
		{
			return;
		}
		// Sets the driven axle's start colour to white with the given alpha, which replaces any
		// authored tint.
		Color color = new Color( 1.0f, 1.0f, 1.0f, alpha );
		switch( _carEngine.CarDifferential.Differential )
		{
			case CarDifferential.CAR_DIFFERENTIAL.FWD:
				ChangeParticleColor( particleList[ 1 ], color );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.BWD:
				ChangeParticleColor( particleList[ 0 ], color );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.AWD:
				ChangeParticleColor( particleList[ 0 ], color );
				break;
		}
	}

	/// <summary>
	/// Counts down by frame time and clamps at 0, so the fade arithmetic never sees a negative
	/// value.
	/// </summary>
	private void UpdateSmokeTimer()
	{
		if( _smokeTimer > 0.0f )
		{
			_smokeTimer += -Time.deltaTime;
			if( _smokeTimer <= 0.0f )
			{
				_smokeTimer = 0.0f;
			}
		}
	}

	/// <summary>
	/// Drift races only scale emission rates. Elsewhere smoke starts when forced, skidding or
	/// e-braking, and only if this car may emit, which sets full alpha, emission on and a 0.5 s
	/// timer. Once none of those causes remain, the alpha follows twice the remaining timer, and
	/// emission goes off when the timer reaches 0.
	/// </summary>
	private void UpdateSmoke()
	{
		if( RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT )
		{
			UpdateDriftSmokeEmissionRate();
			return;
		}
		if( !_smokeOn )
		{
			if( _forceSmokeOn || _carEngine.TiresSkidding || _carEngine.EBraking )
			{
				if( CanEmitParticles )
				{
					UpdateSmokeParticlesAlpha( _InGameSmokeParticles, 1.0f );

					ToggleDifferentialSmokeParticles( _InGameSmokeParticles, true );

					_smokeOn = true;
					_smokeTimer = _maxSmokeTimer;
				}
			}
		}
		else if( !_forceSmokeOn && !_carEngine.TiresSkidding && !_carEngine.EBraking )
		{
			// UpdateSmokeTimer has already run this frame, so a remaining 0.2 s gives an alpha of
			// 0.4.
			if( _smokeTimer > 0.0f )
			{
				UpdateSmokeParticlesAlpha( _InGameSmokeParticles, _smokeTimer * 2.0f );
			}
			else
			{
				ToggleDifferentialSmokeParticles( _InGameSmokeParticles, false );

				_smokeOn = false;
			}
		}
	}

	/// <summary>
	/// Needs a DriftAiDriver, which only drift races look up. The squeal factor ramps from 0 at the
	/// minimum drift angle to 1 at the maximum: with a minimum of 10 and a maximum of 40, a drift
	/// angle of -25 gives 15 over 30, which is 0.5. All authored rates are scaled by it.
	/// </summary>
	private void UpdateDriftSmokeEmissionRate()
	{
		if( _driftAiDriver == null || _carEngine == null )
		{
			return;
		}
		if( _carEngine.CarDifferential == null )
		{
			return;
		}
		float driftAngle = _driftAiDriver.DriftAngle;
		float amountOfSqueal = Mathf.Clamp01( ( Mathf.Abs( driftAngle ) - GameplayTuning.Instance.DRIFT_MIN_ANGLE_FOR_TIRE_SQUEAL ) / ( GameplayTuning.Instance.DRIFT_ANGLE_FOR_MAX_TIRE_SQUEAL - GameplayTuning.Instance.DRIFT_MIN_ANGLE_FOR_TIRE_SQUEAL ) );
		switch( _carEngine.CarDifferential.Differential )
		{
			case CarDifferential.CAR_DIFFERENTIAL.BWD:
			case CarDifferential.CAR_DIFFERENTIAL.AWD:
				// BWD and AWD scale every rear smoke system by the squeal factor and switch
				// emission with the rate, so a factor of 0 turns the smoke off.
				List<float> newEmissionRates = new List<float>();
				for( int i = 0 ; i < _InGameSmokeParticles[ (int)SMOKE_PARTICLE.REAR ].Count ; i++ )
				{
					if( _defaultInGameSmokeParticleEmissionRates[ (int)SMOKE_PARTICLE.REAR ].Count > i && _defaultInGameSmokeParticleEmissionRates[ (int)SMOKE_PARTICLE.REAR ].Count > i )
					{
						newEmissionRates.Add( _defaultInGameSmokeParticleEmissionRates[ (int)SMOKE_PARTICLE.REAR ][ i ] * amountOfSqueal );
					}
					else
					{
						newEmissionRates.Add( 0.0f );
					}
				}
				UpdateParticleEmissionRate( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.REAR ], newEmissionRates, true );
				break;
			case CarDifferential.CAR_DIFFERENTIAL.FWD:
				List<float> newEmissionRates2 = new List<float>();
				int count = _InGameSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ].Count;
				// The FR systems were created first, so the first half of the list belongs to FR
				// and emits for a positive drift angle, while the FL half emits for a negative
				// one. With four systems, halfCount is 2, and an angle of 12 lights indexes 0 and
				// 1. An angle of exactly 0 gives 0 everywhere.
				int halfCount = (int)( count * 0.5f );
				int totalDefaultEmissionRates = _defaultInGameSmokeParticleEmissionRates[ (int)SMOKE_PARTICLE.FRONT ].Count;
				for( int i = 0 ; i < count ; i++ )
				{
					if( _defaultInGameSmokeParticleEmissionRates[ (int)SMOKE_PARTICLE.FRONT ].Count > i && totalDefaultEmissionRates > i )
					{
						if( ( _driftAiDriver.DriftAngle > 0.0f && i < halfCount ) || ( _driftAiDriver.DriftAngle < 0.0f && i >= halfCount ) )
						{
							newEmissionRates2.Add( _defaultInGameSmokeParticleEmissionRates[ (int)SMOKE_PARTICLE.FRONT ][ i ] * amountOfSqueal );
							continue;
						}
						newEmissionRates2.Add( 0.0f );
						continue;
					}
					newEmissionRates2.Add( 0.0f );
				}
				UpdateParticleEmissionRate( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ], newEmissionRates2, true );
				List<float> emissionRates = new List<float>();
				// Opposite-wheel smoke uses the FR group (index 0) for a positive angle and the FL
				// group for a negative one. The rates are written directly, without switching
				// emission.
				for( int i = 0 ; i < 2 ; i++ )
				{
					for( int particleIndex = 0 ; particleIndex < _driftOppositeWheelSmoke[ i ].Count ; particleIndex++ )
					{
						// A null system returns from the whole method, so systems after it keep
						// their previous rates this frame.
						if( _driftOppositeWheelSmoke[ i ][ particleIndex ] == null )
						{
							return;
						}
						int globalCurrentParticleIndex = i * _driftOppositeWheelSmoke[ i ].Count + particleIndex;
						if( ( i == 0 && _driftAiDriver.DriftAngle > 0.0f ) || ( i == 1 && _driftAiDriver.DriftAngle < 0.0f ) )
						{
							_driftOppositeWheelSmoke[ i ][ particleIndex ].emissionRate = _driftOppositeWheelSmokeEmissionRates[ globalCurrentParticleIndex ] * amountOfSqueal;
						}
						else
						{
							_driftOppositeWheelSmoke[ i ][ particleIndex ].emissionRate = 0.0f;
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Burnout smoke starts when forced, or when the engine speed is 0 while the tires skid, and
	/// sets full alpha and the shared 0.5 s timer. It then fades through the timer just as in-game
	/// smoke does, and emission goes off once the timer runs out.
	/// </summary>
	private void UpdateLaunchSmoke()
	{
		if( !_launchSmokeOn )
		{
			if( _forceLaunchSmokeOn || ( _carEngine.EngineSpeed == 0.0f && _carEngine.TiresSkidding ) )
			{
				if( !_launchSmokeOn )
				{
					ToggleDifferentialSmokeParticles( _launchSmokeParticles, true );

					UpdateSmokeParticlesAlpha( _launchSmokeParticles, 1.0f );

					_launchSmokeOn = true;
					_smokeTimer = _maxSmokeTimer;
				}
			}
		}
		else if( !_forceLaunchSmokeOn || ( _carEngine.EngineSpeed == 0.0f && !_carEngine.TiresSkidding ) )
		{
			if( _launchSmokeOn )
			{
				if( _smokeTimer > 0.0f )
				{
					UpdateSmokeParticlesAlpha( _launchSmokeParticles, _smokeTimer * 2.0f );
				}
				else
				{
					ToggleDifferentialSmokeParticles( _launchSmokeParticles, false );

					_launchSmokeOn = false;
				}
			}
		}
	}

	/// <summary>
	/// Does nothing until the camera, tuning objects, car audio and race data all exist.
	/// </summary>
	private void UpdateAudio()
	{
		if( PerformanceManager.CurrentCamera == null || PerformanceManager.Instance == null || _carEngine == null || _carEngine.CarAudio == null || AudioTuning.Instance == null || RaceManager.Instance.RaceData == null )
		{
			return;
		}

		_directorCameraGameObj = PerformanceManager.CurrentCamera.gameObject;

		if( _directorCameraGameObj == null )
		{
			_carEngine.DistanceModulateEngineVolume = _audioMod;
			return;
		}

		// Proximity to the camera, clamped to the sound radii, gives 1 at the minimum radius and 0
		// at the maximum. With radii of 10 and 110, a distance of 35 gives 1 minus 25 over 100,
		// which is 0.75.
		float sharedAlpha = 1.0f - ( Mathf.Clamp( Vector3.Distance( transform.position, _directorCameraGameObj.transform.position ), Tuning.Instance.SoundMinRadius, Tuning.Instance.SoundMaxRadius ) - Tuning.Instance.SoundMinRadius ) / _soundRadiusRange;

		// After the finish, the engine volume only falls toward 0, and only while CarEngine is
		// still updating its sound. Before that, it is rebuilt every frame from proximity.
		if( RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED )
		{
			if( _carEngine.UpdatingEngineSound && _audioMod > 0.0f )
			{
				_audioMod -= Time.deltaTime;
				_audioMod = Mathf.Clamp01( _audioMod );
			}
		}
		else
		{
			if( _isAI && (bool)DebugSettings.AiEngineSound )
			{
				_audioMod = sharedAlpha * _engineSoundVolRange + Tuning.Instance.MinAiEngineSoundMod;
			}
			else
			{
				_audioMod = sharedAlpha * _engineSoundVolRange + Tuning.Instance.MinPlayerEngineSoundMod;
			}
		}
		_carEngine.DistanceModulateEngineVolume = _audioMod;


		// Skid volume follows proximity too. AI cars on slow devices skip SFX entirely, and in
		// drift races the skid loop is left to other code.
		if( !_isAI || !PerformanceManager.Instance.SlowDevice )
		{
			float sfxVolMod = sharedAlpha * _sfxVolRange + Tuning.Instance.MinCarSFXVolume;
			_carEngine.DistanceModulateSFXVolume = sfxVolMod;

			if( RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT )
			{
				if( _forceTireSkidAudioOn || _carEngine.TiresSkidding )
				{
					if( RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED )
					{
						_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSkid, false, sfxVolMod );
					}
					else
					{
						_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSkid, true, sfxVolMod );
					}
				}
				else
				{
					_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSkid, false, sfxVolMod );
				}
			}
		}

		// Road noise is for the player's car only, on capable devices, while the race is running.
		// The target ramps from the minimum road-noise speed up to the car's maximum: with a
		// minimum of 20 and a maximum of 200, a speed of 110 gives 0.5. The current volume eases
		// toward it at Time.deltaTime per frame, and the loop switches off whenever the current
		// value is 0 or below.
		if( !_isAI && !PerformanceManager.Instance.SlowDevice && !RaceManager.Instance.RaceNotStarted && RaceManager.Instance.RaceState != RaceManager.RACE_STATE.FINISHED )
		{
			_targetRoadNoiseVolume = ( _carEngine.EngineSpeed - AudioTuning.Instance.MINIMUM_SPEED_FOR_AMBIENT_ROAD_NOISE_MPH ) / ( _carEngine.CarTorque._maxSpeed - AudioTuning.Instance.MINIMUM_SPEED_FOR_AMBIENT_ROAD_NOISE_MPH );
			_currentRoadNoiseVolume = Mathf.Lerp( _currentRoadNoiseVolume, _targetRoadNoiseVolume, Time.deltaTime );
			if( _currentRoadNoiseVolume > 0.0f )
			{
				_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kAmbientRoadNoise, true, _currentRoadNoiseVolume * AudioTuning.Instance.AMBIENT_ROAD_NOISE_MODULATION );
			}
			else
			{
				_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kAmbientRoadNoise, false, 0.0f );
			}
		}

		// Sirens are only flagged for the player in getaway races. During a rolling start or a
		// running race they follow the chase-car distance, which counts only in getaway races or
		// in the second mode of street-to-getaway. In any other race state both loops are off.
		if( !_isAI && _playSirens )
		{
			switch( RaceManager.Instance.RaceState )
			{
				case RaceManager.RACE_STATE.ROLLING_STARTED:
				case RaceManager.RACE_STATE.STARTED:
					float distance = 0.0f;
					bool chaseCarDistance = false;
					switch( RaceManager.Instance.RaceData.RaceType )
					{
						case RaceDB.RACE_TYPE.GETAWAY:
							distance = _playerController.ChaseCarDistance;
							chaseCarDistance = true;
							break;
						case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
							if( RaceManager.Instance.ModeState == RaceManager.MODE_STATE.SECOND_MODE )
							{
								distance = _playerController.ChaseCarDistance;
								chaseCarDistance = true;
							}
							break;
					}

					if( chaseCarDistance )
					{
						float nearSirenVol = 0f;
						float farSirenVol = 0f;
						float maxChaseCarDistance = AudioTuning.Instance.DISTANCE_FOR_FULL_SIREN_FAR;
						float maxNearChaseCarDistance = AudioTuning.Instance.DISTANCE_FOR_FULL_SIREN_NEAR;
						// distanceFade is 0 at the near tuning distance and 1 at the far one. At a
						// fade of 0.25, farSirenVol is 0.5 and nearSirenVol is 0. At a fade of
						// 0.75, farSirenVol is 0 and nearSirenVol is 0.375, and nearSirenVol stays
						// between 0.25 and 0.5 for any fade above 0.5.
						float distanceFade = ( distance - maxNearChaseCarDistance ) / ( maxChaseCarDistance - maxNearChaseCarDistance );
						farSirenVol = Mathf.Clamp01( ( 0.5f - distanceFade ) * 2.0f );

						if( distanceFade > 0.5f )
						{
							nearSirenVol = Mathf.Clamp( 0.5f - ( distanceFade - 0.5f ) * 0.5f, 0.25f, 0.5f );
						}
						else
						{
							nearSirenVol = Mathf.Clamp( ( distanceFade - 0.25f ) * 2.0f, 0f, 0.5f );
						}
						_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSirenFar, nearSirenVol > float.Epsilon, nearSirenVol );

						_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSirenNear, farSirenVol > float.Epsilon, farSirenVol );
					}
					break;
				default:
					_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSirenFar, false, 0.0f );
					_carEngine.CarAudio.ToggleLoopingAudio( CarAudio.LoopingAudioType.kSirenNear, false, 0.0f );
					break;
			}
		}
	}

	/// <summary>
	/// Reacts only when the other car's root is tagged "AI". The zone is chosen from the opponent's
	/// position in the player's AiDriver space. The first test takes anything within 1.2 to the
	/// side and further forward than -3.6 on z, so the second test only catches that lane at -3.6
	/// or further back. Past 1.2 to the side, positive x gives the "Left" event with LEFT particles
	/// and negative x gives "Right". The opponent references from InitializeOpponent must be set.
	/// </summary>
	public void OnCollideWithOpponentCar( Vector3 collisionPoint, GameObject carObject, Vector3 relativeVelocity )
	{
		if( carObject.transform.root.CompareTag( "AI" ) )
		{
			Vector3 localPoint = _aiDriver.transform.InverseTransformPoint( carObject.transform.position );
			if( localPoint.z > -3.6f && Mathf.Abs( localPoint.x ) < 1.2f )
			{
				// We hit the opponent car from behind..
				float velocityZMagnitude = Mathf.Clamp01( Mathf.Abs( _aiDriver.GetComponent<Rigidbody>().velocity.z - _opponentAiDriver.GetComponent<Rigidbody>().velocity.z ) / 2.0f );
				// The strength is the difference in world z speed between the two cars, divided by
				// 2 here and by 3 in the other branches, then clamped to 1: a difference of 1.5
				// gives 0.75 here and 0.5 in front.
				SequenceEvent_GenericGameEvent.GenericGameEventTarget eventTarget = new SequenceEvent_GenericGameEvent.GenericGameEventTarget( "OnOpponentCollisionFromBehind", velocityZMagnitude );
				EB.Sequence.Runtime.Event.Activate( carObject, eventTarget, typeof( SequenceEvent_GenericGameEvent ) );
				// Started by name; the coroutine blocks further BEHIND particles for one second.
				if( _canFireBehindCollisionParticles )
				{
					StartCoroutine( "WaitBeforeFiringBehindParticlesAgain" );
					_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.BEHIND );
				}
			}
			else if( localPoint.z < 3.6f && Mathf.Abs( localPoint.x ) < 1.2f )
			{
				float velocityZMagnitude = Mathf.Clamp01( Mathf.Abs( _aiDriver.GetComponent<Rigidbody>().velocity.z - _opponentAiDriver.GetComponent<Rigidbody>().velocity.z ) / 3.0f );
				SequenceEvent_GenericGameEvent.GenericGameEventTarget eventTarget = new SequenceEvent_GenericGameEvent.GenericGameEventTarget( "OnOpponentCollisionFromFront", velocityZMagnitude );
				EB.Sequence.Runtime.Event.Activate( carObject, eventTarget, typeof( SequenceEvent_GenericGameEvent ) );
				_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.FRONT );
			}
			else if( localPoint.x > 0f )
			{
				// The x components of both velocities after the player's AiDriver transform is
				// applied to them; their difference over 3, clamped to 1, sets the strength.
				float playerVelocity = _aiDriver.transform.TransformDirection( _aiDriver.GetComponent<Rigidbody>().velocity ).x;
				float opponentVelocity = _aiDriver.transform.TransformDirection( _opponentAiDriver.GetComponent<Rigidbody>().velocity ).x;
				float velocityXMagnitude = Mathf.Clamp01( Mathf.Abs( playerVelocity - opponentVelocity ) / 3.0f );
				SequenceEvent_GenericGameEvent.GenericGameEventTarget eventTarget = new SequenceEvent_GenericGameEvent.GenericGameEventTarget( "OnOpponentCollisionFromLeft", velocityXMagnitude );
				EB.Sequence.Runtime.Event.Activate( carObject, eventTarget, typeof( SequenceEvent_GenericGameEvent ) );
				_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.LEFT );
			}
			else if( localPoint.x < 0f )
			{
				float playerVelocity = _aiDriver.transform.TransformDirection( _aiDriver.GetComponent<Rigidbody>().velocity ).x;
				float opponentVelocity = _aiDriver.transform.TransformDirection( _opponentAiDriver.GetComponent<Rigidbody>().velocity ).x;
				float velocityXMagnitude = Mathf.Clamp01( Mathf.Abs( playerVelocity - opponentVelocity ) / 3.0f );
				SequenceEvent_GenericGameEvent.GenericGameEventTarget eventTarget = new SequenceEvent_GenericGameEvent.GenericGameEventTarget( "OnOpponentCollisionFromRight", velocityXMagnitude );
				EB.Sequence.Runtime.Event.Activate( carObject, eventTarget, typeof( SequenceEvent_GenericGameEvent ) );
				_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.RIGHT );
			}
		}
	}

	/// <summary>
	/// Waits NOS_TIME_BETWEEN_EMISSION_OFF_AND_STOP_PLAYING seconds, which is 1, before allowing
	/// BEHIND particles again.
	/// </summary>
	private IEnumerator WaitBeforeFiringBehindParticlesAgain()
	{
		_canFireBehindCollisionParticles = false;
		yield return new WaitForSeconds( NOS_TIME_BETWEEN_EMISSION_OFF_AND_STOP_PLAYING );
		_canFireBehindCollisionParticles = true;
	}

	/// <summary>
	/// Each stay event turns side-looping emission on at the contact point and restarts a 0.25 s
	/// stop timer. Emission therefore ends 0.25 s after the last stay event. The coroutine is
	/// started by name so that StopCoroutine by the same name can cancel the pending stop.
	/// </summary>
	public void OnCollisionStayWithOpponentCar( Vector3 collisionPoint, Vector3 forward, GameObject carObject )
	{
		if( carObject.transform.root.CompareTag( "AI" ) )
		{
			_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.SIDE_LOOPING, collisionPoint, forward, true );
			StopCoroutine( "EmitOpponentSideLoopingParticles" );
			StartCoroutine( "EmitOpponentSideLoopingParticles" );
		}
	}

	private IEnumerator EmitOpponentSideLoopingParticles()
	{
		yield return new WaitForSeconds( 0.25f );
		_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.SIDE_LOOPING, Vector3.zero, Vector3.one, false );
	}

	/// <summary>
	/// The contact point is converted into the hit car's own space; a z above 0.5 puts it ahead of
	/// that car's origin, which raises the event for a Player-tagged or an AI-tagged root.
	/// </summary>
	public void OnCollideWithTrafficCar( Vector3 collisionPoint, GameObject carObject )
	{
		if( carObject.transform.root.CompareTag( "Player" ) )
		{
			if( carObject.transform.InverseTransformPoint( collisionPoint ).z > 0.5f )
			{
				if( OnPlayerHitTrafficFromBehind != null )
				{
					OnPlayerHitTrafficFromBehind();
				}
			}
		}
		else if( carObject.transform.root.CompareTag( "AI" ) )
		{
			if( carObject.transform.InverseTransformPoint( collisionPoint ).z > 0.5f )
			{
				if( OnOpponentHitTrafficFromBehind != null )
				{
					OnOpponentHitTrafficFromBehind();
				}
			}
		}
	}

	/// <summary>
	/// Same debounce as the opponent side-loop: ground emission stays on while stay events keep
	/// arriving and stops 0.25 s after the last one. The player and the opponent each use their own
	/// coroutine name, so one never cancels the other.
	/// </summary>
	public void OnCollisionStayWithEnvironment( Vector3 collisionPoint, Vector3 forward, GameObject carObject )
	{
		if( carObject.transform.root.CompareTag( "AI" ) )
		{
			_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, collisionPoint, forward, true );
			StopCoroutine( "EmitOpponentGroundParticles" );
			StartCoroutine( "EmitOpponentGroundParticles" );
		}
		else if( carObject.transform.root.CompareTag( "Player" ) )
		{
			_playerCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, collisionPoint, forward, true );
			StopCoroutine( "EmitPlayerGroundParticles" );
			StartCoroutine( "EmitPlayerGroundParticles" );
		}
	}

	private IEnumerator EmitPlayerGroundParticles()
	{
		yield return new WaitForSeconds( 0.25f );
		_playerCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, Vector3.zero, Vector3.one, false );
	}

	private IEnumerator EmitOpponentGroundParticles()
	{
		yield return new WaitForSeconds( 0.25f );
		_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, Vector3.zero, Vector3.one, false );
	}

	/// <summary>
	/// Impact ground effects use the "GroundLooping" coroutine names, which differ from the stay
	/// handler's. An impact's stop timer and a contact's stop timer therefore run independently and
	/// each can switch emission off.
	/// </summary>
	public void OnCollideWithEnvironment( Vector3 collisionPoint, Vector3 forward, GameObject carObject )
	{
		if( carObject.transform.root.CompareTag( "Player" ) )
		{
			_playerCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, collisionPoint, forward, true );
			StopCoroutine( "EmitPlayerGroundLoopingParticles" );
			StartCoroutine( "EmitPlayerGroundLoopingParticles" );
		}
		else if( carObject.transform.root.CompareTag( "AI" ) )
		{
			_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, collisionPoint, forward, true );
			StopCoroutine( "EmitOpponentGroundLoopingParticles" );
			StartCoroutine( "EmitOpponentGroundLoopingParticles" );
		}
	}

	private IEnumerator EmitPlayerGroundLoopingParticles()
	{
		yield return new WaitForSeconds( 0.25f );
		// Stops the GROUND emission started by the impact.
		_playerCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, Vector3.zero, Vector3.zero, false );
	}

	private IEnumerator EmitOpponentGroundLoopingParticles()
	{
		yield return new WaitForSeconds( 0.25f );
		_opponentCarController.PlayCollisionParticles( COLLISION_PARTICLE_TYPE.GROUND, Vector3.zero, Vector3.zero, false );
	}


	/// <summary>
	/// The vertical speed is turned from m/s into an absolute km/h value, so -8 m/s becomes 28.8.
	/// For the player, landings below the minimum do nothing at all. Otherwise the strength ramps
	/// from 0 at the minimum to 1 at the maximum landing speed. It feeds the "OnCarLanded" event
	/// and picks a soft, medium or hard sound with a 0.5 s cooldown. Other cars proceed only while
	/// visible.
	/// </summary>
	public void OnCarLanded( float downwardVelocity, GameObject carObject )
	{
		float downwardVelocityAbs = Mathf.Abs( downwardVelocity * 3.6f );

		if( carObject.transform.root.CompareTag( "Player" ) )
		{
			if( downwardVelocityAbs < GameplayTuning.Instance.JUMP_MINIMUM_LANDING_Y_SPEED_FOR_SHAKE_KMH )
			{
				return;
			}

			float alpha = Mathf.Clamp01( ( downwardVelocityAbs - GameplayTuning.Instance.JUMP_MINIMUM_LANDING_Y_SPEED_FOR_SHAKE_KMH ) / ( GameplayTuning.Instance.JUMP_SPEED_FOR_MAXIMUM_LANDING_SHAKE_KMH - GameplayTuning.Instance.JUMP_MINIMUM_LANDING_Y_SPEED_FOR_SHAKE_KMH ) );

			SequenceEvent_GenericGameEvent.GenericGameEventTarget eventTarget = new SequenceEvent_GenericGameEvent.GenericGameEventTarget( "OnCarLanded", alpha );

			EB.Sequence.Runtime.Event.Activate( carObject, eventTarget, typeof( SequenceEvent_GenericGameEvent ) );

			if( _landingAudioCanPlay )
			{
				if( _carEngine != null && _carEngine.CarAudio != null )
				{
					if( alpha < 0.33f )
					{
						_carEngine.CarAudio.Land( CarAudio.JumpLandAudioType.kSoftLanding );
					}
					else if( alpha < 0.67f )
					{
						_carEngine.CarAudio.Land( CarAudio.JumpLandAudioType.kMediumLanding );
					}
					else
					{
						_carEngine.CarAudio.Land( CarAudio.JumpLandAudioType.kHardLanding );
					}
				}
				StartCoroutine( WaitToEnableLandingAudio() );
			}
		}
		else
		{
			if( !CanEmitOpponentParticles )
			{
				return;
			}
		}

		// Particles play only when the landed object is this controller's own car, and only
		// strictly above the minimum, so a player landing exactly at the minimum gets its event
		// and sound but no dust.
		if( carObject == this.gameObject && downwardVelocityAbs > GameplayTuning.Instance.JUMP_MINIMUM_LANDING_Y_SPEED_FOR_SHAKE_KMH )
		{
			for( int i = 0 ; i < _landingParticleList.Count ; i++ )
			{
				if( _landingParticleList[ i ] != null )
				{
					_landingParticleList[ i ].Play();
				}
			}
		}
	}

	private IEnumerator WaitToEnableLandingAudio()
	{
		_landingAudioCanPlay = false;
		yield return new WaitForSeconds( 0.5f );
		_landingAudioCanPlay = true;
	}

	/// <summary>
	/// Stops NOS and switches emission off on every other effect list. The smoke lists are indexed
	/// by FRONT and REAR directly, which holds because they always get two inner lists once filled.
	/// </summary>
	public void KillAllParticles()
	{
		PlayNOSParticles( false );
		PlaySuperNOSParticles( false );

		if( _speedLinesParticleList != null )
		{
			ToggleEnableParticleEmission( _speedLinesParticleList, false );
		}

		if( _InGameSmokeParticles != null && _InGameSmokeParticles.Count > 0 )
		{
			if( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ] != null )
			{
				ToggleEnableParticleEmission( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ], false );
			}
			if( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.REAR ] != null )
			{
				ToggleEnableParticleEmission( _InGameSmokeParticles[ (int)SMOKE_PARTICLE.REAR ], false );
			}
		}

		if( _launchSmokeParticles != null && _launchSmokeParticles.Count > 0 )
		{
			if( _launchSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ] != null )
			{
				ToggleEnableParticleEmission( _launchSmokeParticles[ (int)SMOKE_PARTICLE.FRONT ], false );
			}
			if( _launchSmokeParticles[ (int)SMOKE_PARTICLE.REAR ] != null )
			{
				ToggleEnableParticleEmission( _launchSmokeParticles[ (int)SMOKE_PARTICLE.REAR ], false );
			}
		}

		if( _collisionParticleList != null && _collisionParticleList.Count > 0 )
		{
			for( int i = 0 ; i < _collisionParticleList.Count ; i++ )
			{
				if( _collisionParticleList[ i ] != null )
				{
					ToggleEnableParticleEmission( _collisionParticleList[ i ], false );
				}
			}
		}

		if( _backfireParticleList != null && _backfireParticleList.Count > 0 )
		{
			ToggleEnableParticleEmission( _backfireParticleList, false );
		}

		if( _landingParticleList != null && _landingParticleList.Count > 0 )
		{
			ToggleEnableParticleEmission( _landingParticleList, false );
		}
	}

	/// <summary>
	/// Per-type NOS bundle: _particleList is indexed first by NOS_PARTICLE_TYPE and then holds one
	/// entry per loaded system, across every exhaust locator.
	/// </summary>
	private class NOS
	{
		public float _noEmissionBeforeStoppedTimePassed;
		public int _playBeforeEmissionFramesPassed;
		private NOS_TYPE _nosType;
		public List<List<ParticleSystem>> _particleList = new List<List<ParticleSystem>>();
		public NOS_PARTICLE_STATE _state = NOS_PARTICLE_STATE.STOPPED_NOT_EMITTING;

		public NOS( NOS_TYPE type )
		{
			_nosType = type;
		}

		public NOS_TYPE NosType
		{
			get
			{
				return _nosType;
			}
		}
	}

	#endregion
	#endregion
	#endregion
}
