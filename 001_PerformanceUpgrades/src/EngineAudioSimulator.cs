/*
 * Plays a scripted engine sound: for _duration seconds after Play it takes over the car's
 * RevEngineModel, feeding it RPM from a curve and volume from a curve or from the camera's
 * distance, then hands control back to CarEngine. Start finds the player or opponent car by name
 * and caches its engine, its sound model and its AnimNode transform. Update drives the model each
 * frame while playing.
 */
using UnityEngine;

public class EngineAudioSimulator : MonoBehaviour
{
	public enum PLAYER_TYPE
	{
		PLAYER,
		OPPONENT
	}
	
	public bool _autoPlay = false;
	public float _duration = 3.0f;
	public int _gear = 1;
	public bool _throttleOn = true;
	public AnimationCurve _rpmCurve;
	public bool _overideEngineVolume = false;
	public AnimationCurve _volumeCurve;
	public PLAYER_TYPE _playerType = PLAYER_TYPE.PLAYER;

	private CarEngine _carEngine;
	private RevEngineModel _revEngineSound;
	private bool _initialized = false;
	private Transform _target;
	private Vector3 _lastPosition;
	private Vector3 _lastPositionDelta;
	private float _soundRadiusRange;
	private float _engineSoundVolRange;
	private float _startTime;
	private float _audioMod = 1;
	private GameObject _camera = null;
	private int _load = 0;
	private bool _isPlaying = false;
	
	public int Load
	{
		get { return _load; }
	}
	
	public bool IsPlaying
	{
		get { return _isPlaying; }
	}
	
	public void SetCamera(Camera camera)
	{
		_camera = camera.gameObject;
	}
	
	private void Start()
	{
		GameObject carObj = null;
		
		if(_playerType == PLAYER_TYPE.PLAYER)
		{
			// The car is found by fixed names; if none is found, _initialized stays false and
			// Update does nothing, while Play needs the car, since it uses _carEngine and
			// _revEngineSound directly.
			carObj = GameObject.Find("car_0");
		}	
		else if(_playerType == PLAYER_TYPE.OPPONENT)
		{
			carObj = GameObject.Find("car_1");
		}
		
		if(carObj != null)
		{
			_carEngine = carObj.GetComponent<CarEngine>();
			_revEngineSound = carObj.GetComponent<RevEngineModel>();
			_target = EB.Util.GetObjectExactMatch(carObj, "AnimNode").transform;
			_lastPosition = _target.transform.position;
			_lastPositionDelta = Vector3.zero;
			_soundRadiusRange = Tuning.Instance.SoundMaxRadius - Tuning.Instance.SoundMinRadius;
			_engineSoundVolRange = _playerType == PLAYER_TYPE.OPPONENT ? 
				Tuning.Instance.MaxAiEngineSoundMod-Tuning.Instance.MinAiEngineSoundMod : 
					Tuning.Instance.MaxPlayerEngineSoundMod-Tuning.Instance.MinPlayerEngineSoundMod;
			_initialized = true;
		}
		
		if(_autoPlay)
		{
			Play();
		}
	}
	
	public void Play()
	{
		// Stops CarEngine from updating the sound so the values set here are not overwritten;
		// Update sets it back when the duration ends.
		_carEngine.UpdatingEngineSound = false;
		_revEngineSound.ToggleMute(false);
		_startTime = Time.time;
		_isPlaying = true;
	}
	
	private void Update()
	{
		if(_isPlaying && _initialized)
		{
			Vector3 deltaPos = _target.transform.position - _lastPosition;
			Vector3 velocity = deltaPos / Time.deltaTime;
			// Load is 1 when the car moved farther this frame than in the last one, that is, while
			// speeding up, else 0.
			_load = deltaPos.magnitude > _lastPositionDelta.magnitude ? 1 : 0;
			// The curve is read at elapsed/duration, 0 at Play and 1 at the end.
			float rpmnormalized = _rpmCurve.Evaluate((Time.time - _startTime) / _duration);
			_revEngineSound.RPM = rpmnormalized;
			_revEngineSound.Gear = _gear;
			_revEngineSound.Velocity = velocity.magnitude;
			_revEngineSound.Throttle = _throttleOn ? 1.0f : 0.0f;
			_revEngineSound.Load = (float)_load;
			UpdateVolume();
			_lastPositionDelta = deltaPos;
			_lastPosition = _target.transform.position;
			
			if(Time.time - _startTime > _duration)
			{
				_isPlaying = false;
				_carEngine.UpdatingEngineSound = true;
			}
		}
	}
	
	private void UpdateVolume()
	{
		if(_overideEngineVolume)
		{
			float volume = _volumeCurve.Evaluate((Time.time - _startTime) / _duration);
			_revEngineSound.Volume = volume;
		}
		else if (PerformanceManager.CurrentCamera != null && _carEngine != null)
		{
			// calculate distance from car to camera, vol range between tuning values
			float distFromCameraLin = Vector3.Distance(_target.transform.position, PerformanceManager.CurrentCamera.gameObject.transform.position);
			// 1 at or inside SoundMinRadius, falling to 0 at SoundMaxRadius: with radii 10 and 50
			// and the camera 30 away, 1 − 20/40 = 0.5.
			float volBasedOnDist = 1 - (Mathf.Clamp(distFromCameraLin, Tuning.Instance.SoundMinRadius, Tuning.Instance.SoundMaxRadius) - Tuning.Instance.SoundMinRadius) / _soundRadiusRange;
			
			if(_playerType == PLAYER_TYPE.OPPONENT)
			{
				// Maps that into the min..max modifier range: with 0.2..1.0, 0.5 gives 0.6.
				_audioMod = (volBasedOnDist) * _engineSoundVolRange + Tuning.Instance.MinAiEngineSoundMod;
			}
			else
			{
				_audioMod = (volBasedOnDist) * _engineSoundVolRange + Tuning.Instance.MinPlayerEngineSoundMod;
			}
			
			float v = _revEngineSound.MaxVolumeMultiplier * _carEngine.GeneralModulateEngineVolume * _audioMod;
			_revEngineSound.Volume = v;
		}
	}
}
