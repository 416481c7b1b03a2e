/*
 * Blends several camera shakes into one camera offset each frame. Shake objects are registered
 * with the manager, which keeps them in a list. Every Update it asks each one to refresh its
 * offsets, sums them and builds a transform matrix. Each subclass wraps one or two shake info
 * objects. The multiplier of each info object comes from the local player's car: engine RPM
 * against the perfect-shift RPM, nitrous left (read through a curve), or tyre skidding eased in
 * and out. Instance is only set in Awake, so callers reaching the manager through it need Awake to
 * have run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EBCameraShakeManager : MonoBehaviour
{
	/// <summary>
	/// Shakes currently registered. Entries can be null, so every loop checks each one before using
	/// it.
	/// </summary>
	[HideInInspector]
	public List<EBCameraShake> _cameraShakeList = new List<EBCameraShake>();
	
	/// <summary>
	/// The fields from here to CameraShakeMatrix are rewritten from scratch each Update; they are
	/// zero if no shake adds anything.
	/// </summary>
	public Vector3 CameraShakePositionOffset;
	public Vector3 CameraShakeRotationOffset;
	public Matrix4x4 CameraShakeMatrix;
	

	/// <summary>
	/// Holds whichever manager ran Awake last. It is null until one has.
	/// </summary>
	public static EBCameraShakeManager Instance { get; set; }
	
	
	void Awake ()
	{
		Instance = this;
	}


	/// <summary>
	/// Unregisters a shake. Passing a shake that is not in the list does nothing.
	/// </summary>
	public void CameraShakeComplete(EBCameraShake completedShake)
	{
		if(_cameraShakeList.Contains(completedShake))
		{
			_cameraShakeList.Remove(completedShake);
		}
	}
	
	/// <summary>
	/// A shake is added and its active list reset only the first time; later calls on the same
	/// shake go straight to Play. The subclasses shown here ignore multiplier.
	/// </summary>
	public void PlayCameraShake(EBCameraShake newShake, float multiplier = 1.0f)
	{
		

		if(!_cameraShakeList.Contains(newShake))
		{
			_cameraShakeList.Add(newShake);
			newShake.ResetActiveShakeList();
		}

		
		newShake.Play(multiplier);
	}
	
	public void StopAllCameraShakes()
	{
		for(int i=0;i<_cameraShakeList.Count;i++)
		{
			if(_cameraShakeList[i] != null)
			{
				_cameraShakeList[i].Stop();
			}
		}
	}
	
	public void PauseAllCameraShakes()
	{
		for(int i=0;i<_cameraShakeList.Count;i++)
		{
			if(_cameraShakeList[i] != null)
			{
				_cameraShakeList[i].Pause();
			}
		}
	}
	
	public void ResumeAllCameraShakes()
	{
		for(int i=0;i<_cameraShakeList.Count;i++)
		{
			if(_cameraShakeList[i] != null)
			{
				_cameraShakeList[i].Resume();
			}
		}
	}
	
	/// <summary>
	/// Stops every shake and nulls its slot before emptying the list.
	/// </summary>
	public void ClearAllCameraShakes()
	{
		for(int i = 0; i < _cameraShakeList.Count; i++)
		{
			if(_cameraShakeList[i] != null)
			{
				_cameraShakeList[i].Stop();
				_cameraShakeList[i] = null;
			}
		}
		
		_cameraShakeList.Clear();
	}


	
	/// <summary>
	/// Position offsets are subtracted and rotation offsets added. For example, shakes at (0.1,0,0)
	/// and (0,0.2,0) give a position of (-0.1,-0.2,0).
	/// </summary>
	void Update ()
	{
		Vector3 newPositionOffset = Vector3.zero;
		Vector3 newRotationOffset = Vector3.zero;

		for(int i=0;i<_cameraShakeList.Count;i++)
		{
			// Skips the index if the list has shrunk below it.
			if(i > _cameraShakeList.Count-1)
			{
				continue;
			}

			if(_cameraShakeList[i] != null)
			{
				_cameraShakeList[i].UpdateActiveShakes();

				// Checked again after UpdateActiveShakes, because the list may have shrunk during
				// that call.
				if(i > _cameraShakeList.Count-1)
				{
					continue;
				}

				newPositionOffset -=  _cameraShakeList[i].CurrentPositionOffset;
				newRotationOffset +=  _cameraShakeList[i].CurrentRotationOffset;
			}
		}
	
		CameraShakePositionOffset = newPositionOffset;
		CameraShakeRotationOffset = newRotationOffset;
	
		// The -1 Z scale mirrors the Z axis of the matrix; there is no other scaling.
		CameraShakeMatrix = Matrix4x4.TRS(CameraShakePositionOffset, Quaternion.Euler(CameraShakeRotationOffset), new Vector3(1.0f, 1.0f, -1.0f));
	}
	
	void OnDrawGizmosSelected ()
	{
		Gizmos.matrix = CameraShakeMatrix;
	}
}

/// <summary>
/// Drives one drag-speed info object. Its offsets are added only on frames when UpdateShake returns
/// true.
/// </summary>
[System.Serializable]
public class EBCameraShakeDragSpeedVibration : EBCameraShake
{
	[SerializeField]
	EBCameraShakeInfoDragSpeedVibration _dragSpeedShake;
	
	
	public EBCameraShakeInfoDragSpeedVibration DragSpeedShake
	{
		set
		{
			_dragSpeedShake = value;
		}
		get
		{
			return _dragSpeedShake;
		}
	}


	

	public override void Play(float multiplier = 1.0f)
	{
		_dragSpeedShake.Play();
	}
	
	
	public override bool UpdateActiveShakes()
	{
		_currentPositionOffset = Vector3.zero;
		_currentRotationOffset = Vector3.zero;
		

		if(_dragSpeedShake.UpdateShake())
		{
			_currentPositionOffset += _dragSpeedShake._currentPosition;
			_currentRotationOffset += _dragSpeedShake._currentRotation;
		}

		
		return true;
	}
	
	/// <summary>
	/// Builds a fresh info object with the listed settings and the given multiplier. Fields not
	/// listed here keep their defaults.
	/// </summary>
	private EBCameraShakeInfoDragSpeedVibration CopyShakeInfo(EBCameraShakeInfoDragSpeedVibration shake, float multiplier)
	{
		return new EBCameraShakeInfoDragSpeedVibration()
		{
			 _positionX = shake._positionX,
			 _positionY = shake._positionY,
			 _positionZ = shake._positionZ,

			 _rotationX = shake._rotationX,
			 _rotationY = shake._rotationY,
			 _rotationZ = shake._rotationZ,

			 _ignoreMultiplierPositionX = shake._ignoreMultiplierPositionX,
			 _ignoreMultiplierPositionY = shake._ignoreMultiplierPositionY,
			 _ignoreMultiplierPositionZ = shake._ignoreMultiplierPositionZ,

			 _ignoreMultiplierRotationX = shake._ignoreMultiplierRotationX,
			 _ignoreMultiplierRotationY = shake._ignoreMultiplierRotationY,
			 _ignoreMultiplierRotationZ = shake._ignoreMultiplierRotationZ,

			 _shakeDuration = shake._shakeDuration,

			 _isLooping = shake._isLooping,
			 
			 _multiplier = multiplier
		};
	}
}

[System.Serializable]
public class EBCameraShakeInfoDragSpeedVibration : EBCameraShakeInfo
{
	private CarEngine	_carEngine;
	private float		_minRPM;
	
	/// <summary>
	/// The call that finds the engine sets no multiplier; later calls compute it. A _minRPM of 0
	/// counts as not yet read.
	/// </summary>
	public override void UpdateMultiplier()
	{
		if(_carEngine == null)
		{
			if(RaceManager.Instance.LocalPlayerCarEngine != null)
			{
				_carEngine = RaceManager.Instance.LocalPlayerCarEngine;
			}
		}
		else
		{
			//get the min rpm the first time in
			if(_minRPM == 0.0f)
			{
				_minRPM = _carEngine.CarTorque.MinRevRPM;
			}
			
			//calculate the multiplier
			float newMultiplier = 0.0f;
			// While the flywheel is in effect, the shake is 0 and the baseline follows the current
			// RPM. The ramp afterwards therefore starts from the RPM the flywheel left.
			if(_carEngine.FlywheelInEffect)
			{
				_minRPM = _carEngine.RPM;
				newMultiplier = 0.0f;
			}
			else
			{
				float currentRPM = _carEngine.RPM;
				float perfRPM = _carEngine.CarTorque.PerfectShiftRPM(_carEngine.Gear);
				// With a minimum of 1000, a perfect shift at 6000 and a current 3500 RPM, the
				// result is 2500/5000 = 0.5. The value is clamped to 0..1.
				newMultiplier = Mathf.Clamp01((currentRPM - (float)_minRPM) / (perfRPM - (float)_minRPM));
			}
			
			_multiplier = newMultiplier;
		}
	}
}

[System.Serializable]
public class EBCameraShakeInfoNitrous : EBCameraShakeInfo
{
	private CarNOS	_carNOS;

	public AnimationCurve	_nitrousCameraShakeCurve = null;

	/// <summary>
	/// The first call only caches the NOS component. After that the multiplier is 0 unless nitrous
	/// is in use.
	/// </summary>
	public override void UpdateMultiplier()
	{
		if(_carNOS == null)
		{
			if(RaceManager.Instance.LocalPlayerCarEngine != null)
			{
				_carNOS = RaceManager.Instance.LocalPlayerCarEngine.CarNOS;
			}
		}
		else if(_carNOS.UsingNOS)
		{
			// A 0.25 share used gives an alpha of 0.75, which the curve then maps to the
			// multiplier.
			float nitroAlpha = 1.0f-_carNOS.NosPercentageUsed;
			_multiplier = _nitrousCameraShakeCurve.Evaluate(nitroAlpha);
		}
		else
		{
			_multiplier = 0.0f;
		}
	}
}

[System.Serializable]
public class EBCameraShakeInfoWheelspin : EBCameraShakeInfo
{
	private CarEngine		_carEngine;
	private PlayerController	_playerController;

	/// <summary>
	/// These rates scale Time.deltaTime in the Lerp calls below, so higher values reach the target
	/// faster.
	/// </summary>
	public float				_speedToStartShake = 5.0f;
	public float				_speedToFadeShake =  1.0f;
	
	/// <summary>
	/// Once the race has finished, the shake is zeroed and marked complete. The call that first
	/// caches the controller skips that check and goes on to the engine logic.
	/// </summary>
	public override void UpdateMultiplier()
	{
		if(_playerController == null)
		{
			_playerController = RaceManager.Instance.LocalPlayerController;
		}
		else if(_playerController.RaceState == RaceManager.RACE_STATE.FINISHED)
		{
			_multiplier = 0.0f;
			_complete = true;
			return;
		}
		
		if(_carEngine == null)
		{
			if(RaceManager.Instance.LocalPlayerCarEngine != null)
			{
				_carEngine = RaceManager.Instance.LocalPlayerCarEngine;
			}
			// Full strength until the engine has been found.
			_multiplier = 1.0f;
		}
		else if( _carEngine.TiresSkidding == true || RaceManager.Instance.RaceNotStarted)
		{
			// The multiplier eases toward 1 while tyres skid or before the start. From 0 at 60 fps
			// with a rate of 5, one frame moves it by about 0.083.
			_multiplier = Mathf.Lerp(_multiplier, 1.0f, Time.deltaTime*_speedToStartShake);
		}
		else
		{
			_multiplier = Mathf.Lerp(_multiplier, 0.0f, Time.deltaTime*_speedToFadeShake);
		}

	}
}

[System.Serializable]
public class EBCameraShakeNitrous : EBCameraShake
{
	[SerializeField]
	EBCameraShakeInfoNitrous	_nitrousShake;
	
	
	public EBCameraShakeInfoNitrous NitrousShake
	{
		set
		{
			_nitrousShake = value;
		}
		get
		{
			return _nitrousShake;
		}
	}


	

	public override void Play(float multiplier = 1.0f)
	{
		_nitrousShake.Play();
	}
	
	
	public override bool UpdateActiveShakes()
	{
		_currentPositionOffset = Vector3.zero;
		_currentRotationOffset = Vector3.zero;
		

		if(_nitrousShake.UpdateShake())
		{
			_currentPositionOffset += _nitrousShake._currentPosition;
			_currentRotationOffset += _nitrousShake._currentRotation;
		}

		
		return true;
	}
	
	
	private EBCameraShakeInfoNitrous CopyShakeInfo(EBCameraShakeInfoNitrous shake, float multiplier)
	{
		return new EBCameraShakeInfoNitrous()
		{
			 _positionX = shake._positionX,
			 _positionY = shake._positionY,
			 _positionZ = shake._positionZ,

			 _rotationX = shake._rotationX,
			 _rotationY = shake._rotationY,
			 _rotationZ = shake._rotationZ,

			 _ignoreMultiplierPositionX = shake._ignoreMultiplierPositionX,
			 _ignoreMultiplierPositionY = shake._ignoreMultiplierPositionY,
			 _ignoreMultiplierPositionZ = shake._ignoreMultiplierPositionZ,

			 _ignoreMultiplierRotationX = shake._ignoreMultiplierRotationX,
			 _ignoreMultiplierRotationY = shake._ignoreMultiplierRotationY,
			 _ignoreMultiplierRotationZ = shake._ignoreMultiplierRotationZ,

			 _shakeDuration = shake._shakeDuration,

			 _isLooping = shake._isLooping,
			 
			 _multiplier = multiplier,

			 _nitrousCameraShakeCurve = shake._nitrousCameraShakeCurve
		};
	}
}

/// <summary>
/// Switches between two wheelspin info objects by race time.
/// </summary>
[System.Serializable]
public class EBCameraShakeWheelspin : EBCameraShake
{
	[SerializeField]
	EBCameraShakeInfoWheelspin	_wheelspinShake;

	[SerializeField]
	EBCameraShakeInfoWheelspin	_postLaunchWheelspinShake;
	
	/// <summary>
	/// The info object chosen by the latest UpdateActiveShakes call.
	/// </summary>
	EBCameraShakeInfoWheelspin	_currentWheelSpinShake;

	public EBCameraShakeInfoWheelspin WheelspinShake
	{
		set
		{
			_wheelspinShake = value;
		}
		get
		{
			return _wheelspinShake;
		}
	}
	
	public EBCameraShakeInfoWheelspin PostLaunchWheelspinShake
	{
		set
		{
			_postLaunchWheelspinShake = value;
		}
		get
		{
			return _postLaunchWheelspinShake;
		}
	}

	/// <summary>
	/// Both are played, so the switch at ten seconds needs no new Play call.
	/// </summary>
	public override void Play(float multiplier = 1.0f)
	{
		_wheelspinShake.Play();
		_postLaunchWheelspinShake.Play();
	}
	
	public override void Stop()
	{
		_wheelspinShake.Stop();
		_postLaunchWheelspinShake.Stop();
	}
	
	public override bool UpdateActiveShakes()
	{	
		// With no local controller, the offsets from the last update are kept as they are.
		if(RaceManager.Instance.LocalPlayerController == null)
		{
			return true;
		}

		//reset the current position/rotation
		_currentPositionOffset = Vector3.zero;
		_currentRotationOffset = Vector3.zero;

		// _wheelspinShake is used for the first ten seconds of TotalRaceTime, and the post-launch
		// one after that.
		if(RaceManager.Instance.LocalPlayerController.TotalRaceTime <  10.0f)
		{
			_currentWheelSpinShake = _wheelspinShake;
		}
		else
		{
			_currentWheelSpinShake = _postLaunchWheelspinShake;
		}

		// Unlike the other subclasses, its offsets are added whatever UpdateShake returns.
		_currentWheelSpinShake.UpdateShake();

		_currentPositionOffset += _currentWheelSpinShake._currentPosition;
		_currentRotationOffset += _currentWheelSpinShake._currentRotation;


		return true;
	}
}
