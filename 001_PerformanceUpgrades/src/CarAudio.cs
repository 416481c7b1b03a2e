/*
 * Drives a car's sound effects. One-shot sounds (shifts, turbo blow-off, tire chirp, spin-out,
 * landings, nitrous bursts) go through the single AudioEmitter already on the object. Each
 * LoopingAudioType gets its own added AudioEmitter, wrapped in a LoopingEmitter and built once in
 * Awake. Gameplay code calls the event methods and ToggleLoopingAudio, which gates every loop on
 * _soundsEnabled, an empty slot and the rev-limiter permission. Volumes are scaled by the distance
 * modifiers of a CarEngine taken from RaceManager for the local player or the opponent, chosen by
 * AI, and EnableSounds mutes the loops while remembering which were playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CarAudio : MonoBehaviour
{
	[HideInInspector]
	public enum LoopingAudioType
	{
		kRevLimiter = 0,
		kSkid,
        kBraking,
        kSuperCharger,
        kNitrous,
        kSuperNitrous,
        kDriftBarely,
        kDriftBad,
        kDriftGood,
        kDriftPerfect,
		kAmbientRoadNoise,
        kSirenNear,
        kSirenFar,
	}
	
	public AudioEvent[] _shiftLevels;
	public AudioEvent _nitrous;
	public AudioEvent _nitrousLoop;
	public AudioEvent _superNitrous;
	public AudioEvent _superNitrousLoop;
	public AudioEvent _ambientRoadNoise;
	public AudioEvent[] _driftLevels;
	public AudioEvent _driftSpinOut;
	public AudioEvent[] _turboBlowoffLevels;
	public AudioEvent _revLimiter;
	public AudioEvent _skidTakeOffStart;
	public AudioEvent _skidding;
	public AudioEvent _braking;
	public AudioEvent[] _jumpLands;
	public AudioEvent _superchargerWhine;
	public AudioEvent[] _tokyoSirensNearFar;
	public AudioEvent[] _miamiSirensNearFar;
	public AudioEvent[] _rioSirensNearFar;
	public AudioEvent[] _laSirensNearFar;
	public AudioEvent _wheelChirp;
	
	public float _superChargerPitchSpreadST = 1.0f;
	
	private LoopingEmitter[] _loopingEmitters;
	private AudioEmitter _audioEmitter;
	
	private int _gearboxLevel;
	private int _nitrouslevel;
	private int _turboLevel;
	private readonly int[] _turboMapping = new int[] { 0, 0, 1, 1, 2, 3 };
	private bool _soundsEnabled;
	
	private CarDB.ASPIRATION_TYPE _aspirationType;
	
	private bool _allowRevLimiter = true;
	
	//Super charger whine specific var's
	private float _superchargerWhineBasePitch;
	
	//flywheel upgrade keeps track of the shifts times;
	private bool _flyWheelUpgraded;
	
	//varibles for drift skid audio fading
	private int _lastDriftType = -1;
	/// <summary>
	/// -1 means no drift loop; SetDriftSkidType fades _lastDriftType out while fading
	/// _currentDriftType in.
	/// </summary>
	private int _currentDriftType = -1;
	private float _driftSkidFadeTimer;
	private bool _driftAudiofading;
	
	//A list for emitters that were disabled while driving muted, and needs re-enabled.
	private List<LoopingEmitter> mMutedEmitters = new List<LoopingEmitter>();
	
	/// <summary>
	/// Wraps one AudioEmitter with a playing flag so that Play only acts on a change of state: a
	/// repeated Play(true) does not restart the sound, and SetPitch and SetVolume are ignored while
	/// it is stopped.
	/// </summary>
	private class LoopingEmitter
	{
		private AudioEmitter _emitter;
		private bool _playing;
		public float _fadeOutTime = 0.5f;
		public LoopingEmitter(AudioEmitter e) { _emitter = e; }
		
		public AudioEmitter Emitter
		{
			get { return _emitter; }
		}

		public bool Playing
		{
			get { return _playing; }
		}
		
		public void Play(bool enable)
		{
			Play(enable, _fadeOutTime);
		}
		
		public void Play(bool enable, float fadeOutTime)
		{
			if(enable && !_playing)
			{
				_emitter.Play();
			}
			else if(!enable && _playing)
			{
				_emitter.FadeOut(fadeOutTime);
			}
			// The flag follows the request even when no emitter call was made, so it mirrors what
			// was last asked for.
			_playing = enable;
		}
		
		public void SetPitch(float pitch)
		{
			if(_playing)
			{
				_emitter.SetPitchST(pitch);
			}
		}
		
		public void SetVolume(float volume)
		{
            if (_playing)
			{
                // The caller's volume is multiplied by the global SFX level, e.g. 0.5 with an SFX
                // level of 0.8 gives 0.4.
                _emitter.SetVolumeScalar(AudioControl.SFXLevel * volume);
			}
		}
	}
	
	private CarEngine _carEngine;
	private bool _ai;
	/// <summary>
	/// Resolved lazily on first read from RaceManager, picking the opponent or the local player
	/// engine by AI, while the AI setter resolves it at once; while the cached value is null, each
	/// read looks it up again.
	/// </summary>
	private CarEngine Engine
	{
		get
		{
			if (_carEngine == null)
			{
				if (AI)
				{
					_carEngine = RaceManager.Instance.OpponentCarEngine;
				}
				else
				{
					_carEngine = RaceManager.Instance.LocalPlayerCarEngine;
				}
			}
			
			return _carEngine;
		}
		set { _carEngine = value; }
	}
	[HideInInspector]
	public enum JumpLandAudioType
	{
		kSoftLanding = 0,
		kMediumLanding,
		kHardLanding,
	}
	
	void OnDestroy()
	{
        // Awake subscribes only when RaceData was set; removing a handler that was never added to
        // an event does nothing.
        RaceManager.Instance.OnFinishedRace -= OnFinishedRace;
		// cleanup AudioEvents
		for(int r = 0; r < _shiftLevels.Length; r++)
		{
			_shiftLevels[r] = null;
		}
		
		for(int r = 0; r < _driftLevels.Length; r++)
		{
			_driftLevels[r] = null;
		}
		
		for (int r = 0; r < _turboBlowoffLevels.Length; r++)
		{
			_turboBlowoffLevels[r] = null;
		}
		
		for (int r = 0; r < _jumpLands.Length; r++)
		{
			_jumpLands[r] = null;
		}
		
		for (int r = 0; r < _tokyoSirensNearFar.Length; r++)
		{
			_tokyoSirensNearFar[r] = null;
		}
		
		for (int r = 0; r < _miamiSirensNearFar.Length; r++)
		{
			_miamiSirensNearFar[r] = null;
		}
		
		for (int r = 0; r < _rioSirensNearFar.Length; r++)
		{
			_rioSirensNearFar[r] = null;
		}
		
		for (int r = 0; r < _laSirensNearFar.Length; r++)
		{
			_laSirensNearFar[r] = null;
		}
		
		_nitrous = null;
		_nitrousLoop = null;
		_superNitrous = null;
		_superNitrousLoop = null;
		_ambientRoadNoise = null;
		_driftSpinOut = null;
		_revLimiter = null;
		_skidTakeOffStart = null;
		_skidding = null;
		_braking = null;
		_superchargerWhine = null;
		_wheelChirp = null;
		
		_audioEmitter = null;
		
		_loopingEmitters = null;
	}
	
	private void Awake()
	{
		_audioEmitter = GetComponent<AudioEmitter>();

		// One slot per LoopingAudioType, 13 here. A slot stays null when its event isn't assigned
		// or Tuning disables the feature, and each user of a slot checks for null.
		_loopingEmitters = new LoopingEmitter[System.Enum.GetValues(typeof(LoopingAudioType)).Length];
		
		if (_revLimiter != null && !Tuning.Instance.DisableRevLimiter)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _revLimiter;
			_loopingEmitters[(int)LoopingAudioType.kRevLimiter] = new LoopingEmitter(emitter);
			// A zero fade-out makes the rev limiter stop at once when turned off, including
			// through AllowRevLimiter = false.
			_loopingEmitters[(int)LoopingAudioType.kRevLimiter]._fadeOutTime = 0.0f;
		}
		
		if (_skidding != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _skidding;
			_loopingEmitters[(int)LoopingAudioType.kSkid] = new LoopingEmitter(emitter);
			_loopingEmitters[(int)LoopingAudioType.kSkid]._fadeOutTime = 0.0f;
		}
        if(_braking != null)
        {
            AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
            emitter.m_AudioEvent = _braking;
            _loopingEmitters[(int)LoopingAudioType.kBraking] = new LoopingEmitter(emitter);
        }
		if (_superchargerWhine != null && !Tuning.Instance.DisableSuperCharged)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _superchargerWhine;
			_loopingEmitters[(int)LoopingAudioType.kSuperCharger] = new LoopingEmitter(emitter);
			_loopingEmitters[(int)LoopingAudioType.kSuperCharger]._fadeOutTime = 0.0f;
			//grab the audio events base pitch value so we can manipulate from here
			_superchargerWhineBasePitch = _superchargerWhine.m_PitchST;
		}
		
		
		if (_nitrousLoop != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _nitrousLoop;
			_loopingEmitters[(int)LoopingAudioType.kNitrous] = new LoopingEmitter(emitter);
		}
		
		if (_superNitrousLoop != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _superNitrousLoop;
			_loopingEmitters[(int)LoopingAudioType.kSuperNitrous] = new LoopingEmitter(emitter);
		}
		
		if(_ambientRoadNoise != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _ambientRoadNoise;
			_loopingEmitters[(int)LoopingAudioType.kAmbientRoadNoise] = new LoopingEmitter(emitter);
		}
		
		// Needs _driftLevels to hold at least four entries; entries 0 and 1 fill kDriftBad and
		// kDriftBarely in that order, which is not the enum order.
		if(_driftLevels[0] != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _driftLevels[0];
			_loopingEmitters[(int)LoopingAudioType.kDriftBad] = new LoopingEmitter(emitter);
		}
		
		if(_driftLevels[1] != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _driftLevels[1];
			_loopingEmitters[(int)LoopingAudioType.kDriftBarely] = new LoopingEmitter(emitter);
		}
		
		if(_driftLevels[2] != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _driftLevels[2];
			_loopingEmitters[(int)LoopingAudioType.kDriftGood] = new LoopingEmitter(emitter);
		}
		
		if(_driftLevels[3] != null)
		{
			AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
			emitter.m_AudioEvent = _driftLevels[3];
			_loopingEmitters[(int)LoopingAudioType.kDriftPerfect] = new LoopingEmitter(emitter);
		}
		
		//Add the siren sounds for the city
        if(RaceManager.Instance.RaceData != null)
        {
    		// Sirens are set up only for a matching city, and only when that city's array holds
    		// exactly two non-null events, index 0 near and index 1 far; otherwise both siren
    		// slots stay null.
    		if(RaceManager.Instance.RaceData.RaceCity == "tokyo")
    		{
    			if(_tokyoSirensNearFar.Length == 2)
    				if(_tokyoSirensNearFar[0] != null && _tokyoSirensNearFar[1] != null)
    			{
    				AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
    				emitter.m_AudioEvent = _tokyoSirensNearFar[0];
    				_loopingEmitters[(int)LoopingAudioType.kSirenNear] = new LoopingEmitter(emitter);
    				
    				AudioEmitter emitter2 = gameObject.AddComponent<AudioEmitter>();
    				emitter2.m_AudioEvent = _tokyoSirensNearFar[1];
    				_loopingEmitters[(int)LoopingAudioType.kSirenFar] = new LoopingEmitter(emitter2);
    			}
    		}
    		else if(RaceManager.Instance.RaceData.RaceCity == "miami")
    		{
    			if(_miamiSirensNearFar.Length == 2)
    				if(_miamiSirensNearFar[0] != null && _miamiSirensNearFar[1] != null)
    			{
    				AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
    				emitter.m_AudioEvent = _miamiSirensNearFar[0];
    				_loopingEmitters[(int)LoopingAudioType.kSirenNear] = new LoopingEmitter(emitter);
    				
    				AudioEmitter emitter2 = gameObject.AddComponent<AudioEmitter>();
    				emitter2.m_AudioEvent = _miamiSirensNearFar[1];
    				_loopingEmitters[(int)LoopingAudioType.kSirenFar] = new LoopingEmitter(emitter2);
    			}
    		}
    		else if(RaceManager.Instance.RaceData.RaceCity == "rio")
    		{
    			if(_rioSirensNearFar.Length == 2)
    				if(_rioSirensNearFar[0] != null && _rioSirensNearFar[1] != null)
    			{
    				AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
    				emitter.m_AudioEvent = _rioSirensNearFar[0];
    				_loopingEmitters[(int)LoopingAudioType.kSirenNear] = new LoopingEmitter(emitter);
    				
    				AudioEmitter emitter2 = gameObject.AddComponent<AudioEmitter>();
    				emitter2.m_AudioEvent = _rioSirensNearFar[1];
    				_loopingEmitters[(int)LoopingAudioType.kSirenFar] = new LoopingEmitter(emitter2);
    			}
    		}
    		else if(RaceManager.Instance.RaceData.RaceCity == "la")
    		{
    			if(_laSirensNearFar.Length == 2)
    				if(_laSirensNearFar[0] != null && _laSirensNearFar[1] != null)
    			{
    				AudioEmitter emitter = gameObject.AddComponent<AudioEmitter>();
    				emitter.m_AudioEvent = _laSirensNearFar[0];
    				_loopingEmitters[(int)LoopingAudioType.kSirenNear] = new LoopingEmitter(emitter);
    				
    				AudioEmitter emitter2 = gameObject.AddComponent<AudioEmitter>();
    				emitter2.m_AudioEvent = _laSirensNearFar[1];
    				_loopingEmitters[(int)LoopingAudioType.kSirenFar] = new LoopingEmitter(emitter2);
    			}
    		}

            RaceManager.Instance.OnFinishedRace += OnFinishedRace;
        }
          
        _soundsEnabled = true;
	}
    
    private void OnFinishedRace(RaceManager.PLAYER_TYPE playerType)
    {
        // Returns when the emitters are already gone.
        if (_loopingEmitters == null)
        {
            return;
        }

        // Only the player finishing stops the loops. Stop is called on the AudioEmitter directly,
        // so each LoopingEmitter keeps its Playing flag.
        if (playerType == RaceManager.PLAYER_TYPE.PLAYER)
        {
            for (int i = 0; i < _loopingEmitters.Length; ++i)
            {
                if (_loopingEmitters[i] != null && _loopingEmitters[i].Emitter != null)
                {
                    _loopingEmitters[i].Emitter.Stop();
                }
            }
        }
    }
	
	public bool FlyWheelUpgraded { set { _flyWheelUpgraded = value; } }
	
	public bool AI
	{
		private get { return _ai; }
		set
		{
			_ai = value;
			if (_ai)
			{
				Engine = RaceManager.Instance.OpponentCarEngine;
			}
			else
			{
				Engine = RaceManager.Instance.LocalPlayerCarEngine;
			}
		}
	}
	
	// Events
	public void Shift()
	{
		// Shifts sound only for the local car, never for AI. Index 1 of _shiftLevels is used with
		// the flywheel upgrade, index 0 otherwise.
		if (_soundsEnabled && !AI)
		{
			if (_flyWheelUpgraded)
			{
				_audioEmitter.Play(_shiftLevels[1]);
			}
			else
			{
				_audioEmitter.Play(_shiftLevels[0]);
			}
			
			if(_aspirationType == CarDB.ASPIRATION_TYPE.TURBO_CHARGED 
				|| DebugSettings.AlwaysTurbocharged)
			{
				// The blow-off level is picked by _turboLevel.
				_audioEmitter.Play(_turboBlowoffLevels[_turboLevel]);
			}
			
			// Started by name; the chirp follows the shift after the tuned delay rather than at
			// once.
			StartCoroutine("PlayTireChirp");
		}
	}
	
	private IEnumerator PlayTireChirp() //play tire chirp after delay after shifting
	{
		yield return new WaitForSeconds(AudioTuning.Instance.DELAY_FOR_TIRE_CHIRP_AFTER_SHIFT);
		// If no engine has been resolved by the end of the delay, the chirp is skipped.
		if(Engine == null)
		{
			yield break;
		}
		_audioEmitter.SetVolumeScalar(Engine.DistanceModulateSFXVolume);
		_audioEmitter.Play(_wheelChirp);
	}
	
	/// <summary>
	/// Crossfades between drift loops and is meant to be called every frame. A change of type, or
	/// noDriftAudio, starts a fade. While fading, the type argument is ignored and each call
	/// advances the timer. After the fade, calls with the same type stop the old loop and hold the
	/// new one at the engine's distance volume.
	/// </summary>
	public void SetDriftSkidType(LoopingAudioType type, float volumeMultiplier, bool noDriftAudio = false)
	{
		if(!_driftAudiofading)
		{
			if(type != (LoopingAudioType)_currentDriftType || noDriftAudio)
			{
				_lastDriftType = _currentDriftType;
				// -1 for noDriftAudio, so only the old loop fades, out to silence.
				_currentDriftType = noDriftAudio?-1:(int)type;
				_driftAudiofading = true;
				_driftSkidFadeTimer = 0f;
			}
			else
			{
				// After the fade, the old type is stopped and the new one is held at the distance
				// volume.
				if(_lastDriftType != -1)
				{
					ToggleLoopingAudio((LoopingAudioType)_lastDriftType, false);
				}
				if(_currentDriftType != -1)
				{
					ToggleLoopingAudio((LoopingAudioType)_currentDriftType, true, Engine != null ? Engine.DistanceModulateEngineVolume : 1.0f);
				}
			}
		}
		else
		{
			_driftSkidFadeTimer += Time.deltaTime;
			if(_driftSkidFadeTimer > AudioTuning.Instance.DRIFT_SKID_FADE_TIME)
			{
				_driftAudiofading = false;
			}
			
			// lerp runs from 0 to 1 across DRIFT_SKID_FADE_TIME: with a 0.5 s fade and 0.2 s
			// elapsed, lerp is 0.4, so the old loop plays at 0.6 and the new at 0.4 of the
			// distance volume.
			float lerp = _driftSkidFadeTimer/AudioTuning.Instance.DRIFT_SKID_FADE_TIME;
			
			// Without an engine the timer still advances but no volume is updated.
			if(Engine != null)
			{
				if(_lastDriftType != -1)
				{
					ToggleLoopingAudio((LoopingAudioType)_lastDriftType, true, (1.0f-lerp)*Engine.DistanceModulateEngineVolume);
				}
				if(_currentDriftType != -1)
				{
					ToggleLoopingAudio((LoopingAudioType)_currentDriftType, true, 	lerp*Engine.DistanceModulateEngineVolume);
				}
			}
		}
	}
	
	public void Launch()
	{
		// The take-off one-shot plays even with sounds disabled; the coroutine checks
		// _soundsEnabled only after its delay.
		_audioEmitter.Play(_skidTakeOffStart);
		StartCoroutine(WaitToForceSkiddingOn());
	}
	
	private IEnumerator WaitToForceSkiddingOn()
	{
		yield return new WaitForSeconds(AudioTuning.Instance.LAUNCH_DELAY_BEFORE_LOOPING_AUDIO_BEGINS); // wait so it doesn't blend with the takeoffstart
		if(_soundsEnabled)
		{
			//Aftter delay, play skidding loop
			ToggleLoopingAudio(LoopingAudioType.kSkid, true, Engine.DistanceModulateEngineVolume);
			//wait till launch controller in arbiter is done, then we stop the driftskid at the same time as driftsmoke.
			if(_ai)
			{
				// Polls each frame until the matching launch controller stops skidding, then turns
				// the loop off.
				while(RaceManager.Instance.OpponentLaunchController.Skidding)
				{
					yield return null;
				}
			}
			else
			{
				while(RaceManager.Instance.LocalLaunchController.Skidding)
				{
					yield return null;
				}
			}
			ToggleLoopingAudio(LoopingAudioType.kSkid, false, Engine.DistanceModulateEngineVolume);
	
		}
	}
	
	public void SpinOut()
	{
		if(_soundsEnabled)
		{
			_audioEmitter.SetVolumeScalar(Engine.DistanceModulateSFXVolume);
			_audioEmitter.Play(_driftSpinOut);
		}
	}
	
	public void Land(JumpLandAudioType landingType)
	{
		if(_soundsEnabled)
		{
			_audioEmitter.SetVolumeScalar(Engine.DistanceModulateSFXVolume);
			// landingType indexes _jumpLands directly, so the array needs one entry per
			// JumpLandAudioType, three here.
			_audioEmitter.Play(_jumpLands[(int)landingType]);
		}
	}
	
	public void Nitrous(int level, float volume, bool isSuperNitrous = false)
	{
		if(_soundsEnabled)
		{
			_audioEmitter.SetVolumeScalar(volume*Engine.DistanceModulateSFXVolume);
			if(isSuperNitrous)
			{
				_audioEmitter.Play(_superNitrous);
			}
			else
			{
				_audioEmitter.Play(_nitrous);
			}
			// After the burst one-shot, the coroutine keeps the loop running for as long as NOS
			// stays in use.
			StartCoroutine(UpdateNitrousAudio(isSuperNitrous));
		}
	}
	
	private IEnumerator UpdateNitrousAudio(bool isSuperNitrous)
	{
		yield return new WaitForSeconds(AudioTuning.Instance.NITROUS_DELAY_BEFORE_LOOPING_AUDIO_BEGINS);

		// Runs once per frame until CarNOS.UsingNOS turns false; then the matching loop is turned
		// off below.
		while(Engine.CarNOS.UsingNOS)
		{
			float progress = Engine.CarNOS.NosPercentageUsed;
			float volume = 1.0f;
			//fade out when nearing end of nitrous time
			if(progress > AudioTuning.Instance.NITROUS_PERCENT_COMPLETE_TO_BEGIN_FADE)
			{
				// A linear fade from 1 at the threshold to 0 when the NOS is used up: with a
				// threshold of 0.8, progress 0.9 gives 1 - 0.1/0.2 = 0.5.
				volume = Mathf.Clamp01(1-((progress-AudioTuning.Instance.NITROUS_PERCENT_COMPLETE_TO_BEGIN_FADE)/(1-AudioTuning.Instance.NITROUS_PERCENT_COMPLETE_TO_BEGIN_FADE)));
			}
			
				if(isSuperNitrous)
				{
					if(_loopingEmitters[(int)LoopingAudioType.kSuperNitrous] != null)
					{
						// The pitch rises in semitones with use, 12 × NITROUS_MAX_LOOP_OCTAVE ×
						// progress; 1 octave at progress 0.5 gives 6. SetPitch is ignored until
						// the loop plays, so on the first pass the pitch only takes effect from
						// the next frame.
						_loopingEmitters[(int)LoopingAudioType.kSuperNitrous].SetPitch((12.0f*AudioTuning.Instance.NITROUS_MAX_LOOP_OCTAVE)*progress); 
					}
					ToggleLoopingAudio(LoopingAudioType.kSuperNitrous, true, volume*Engine.DistanceModulateSFXVolume);
				}
				else
				{
					if(_loopingEmitters[(int)LoopingAudioType.kNitrous] != null)
					{
						_loopingEmitters[(int)LoopingAudioType.kNitrous].SetPitch((12.0f*AudioTuning.Instance.NITROUS_MAX_LOOP_OCTAVE)*progress); 
					}
					ToggleLoopingAudio(LoopingAudioType.kNitrous, true, volume*Engine.DistanceModulateSFXVolume);
				}
			yield return null;
		}
	
		if(isSuperNitrous)
		{
			ToggleLoopingAudio(LoopingAudioType.kSuperNitrous, false, Engine.DistanceModulateSFXVolume);
		}
		else
		{
			ToggleLoopingAudio(LoopingAudioType.kNitrous, false, Engine.DistanceModulateSFXVolume);
		}
	}

	public void ToggleLoopingAudio(LoopingAudioType eLAT, bool enable)
	{
		// A volume of 1, before the SFX level is applied.
		ToggleLoopingAudio(eLAT,enable,1f);
	}
	
	public void ToggleLoopingAudio(LoopingAudioType eLAT, bool enable, float volume)
	{
		if(_soundsEnabled)
		{
			LoopingEmitter emitter = _loopingEmitters[(int)eLAT];
			
			if(emitter == null)
			{
				return;
			}
			
			// Only turning the rev limiter on is blocked when it is disallowed; turning it off
			// still goes through.
			if(enable && eLAT == LoopingAudioType.kRevLimiter && !AllowRevLimiter)
			{
				return;
			}
			
			// Play must come before SetVolume, which does nothing on a stopped emitter; turning a
			// loop off leaves its volume as it was.
			emitter.Play(enable);
			emitter.SetVolume(volume);
		}
	}

	public void EnableSounds(bool enable)
	{
		// Set first so that the ToggleLoopingAudio call below is not rejected.
		_soundsEnabled = enable;
		if(enable) // Enable all looping sounds if sounds on
		{
			
			// Resumes loops recorded on mute, then empties mMutedEmitters.
			foreach(LoopingEmitter emitter in mMutedEmitters)
			{
				emitter.Play(true);
			}
			mMutedEmitters.Clear();
			
			//Add back supercharger whine if start from game instead of clutchhold tap-dancing.
			if(!Tuning.Instance.DisableSuperCharged)
			{
				if(_aspirationType == CarDB.ASPIRATION_TYPE.SUPER_CHARGED 
					|| DebugSettings.AlwaysSupercharged)
				{
					// The whine comes back only for supercharged cars (or the debug override) and
					// only when Tuning allows it.
					ToggleLoopingAudio(LoopingAudioType.kSuperCharger, enable);
				}
			}
		}
		else // Disable all looping sounds if sounds off
		{
			if (_loopingEmitters == null)
			{
				return;
			}
			
			foreach (LoopingEmitter emitter in _loopingEmitters)
			{
				if (emitter == null)
				{
					continue;
				}
				// Only loops playing at mute time are recorded, so muting twice adds nothing the
				// second time.
				if (emitter.Playing)
				{
					mMutedEmitters.Add(emitter);
				}
				emitter.Play(false);
			}
			
		}
	}

	public void SetAspiration(CarDB.ASPIRATION_TYPE eAspiration)
	{
		_aspirationType = eAspiration;
	}
	
	public bool AllowRevLimiter 
	{ 
		// Tuning's disable flag overrides the stored value.
		get { return _allowRevLimiter && !Tuning.Instance.DisableRevLimiter; }
		set
		{
			if (Tuning.Instance.DisableRevLimiter)
			{
				return;
			}
			
			// Disallowing stops a running limiter at once, since its fade-out time is 0.
			if (!value && _loopingEmitters[(int)LoopingAudioType.kRevLimiter] != null)
			{
				_loopingEmitters[(int)LoopingAudioType.kRevLimiter].Play(false);
			}
			
			_allowRevLimiter = value;
		}
			 
	}
	
	public float NormalizedRPM
	{
		set
		{
			if(!Tuning.Instance.DisableSuperCharged && _loopingEmitters[(int)LoopingAudioType.kSuperCharger] != null)
			{
				// The value is added in semitones to the event's base pitch, so a base of 2 and a
				// value of 0.5 give 2.5; it is ignored while the whine isn't playing.
				_loopingEmitters[(int)LoopingAudioType.kSuperCharger].SetPitch(_superchargerWhineBasePitch + value);
			}
		}
	}
}
