/*
 * Tracks the player and AI cars for the drag race camera and drives a director camera found by the
 * name "DC". SetupPlayer must run first, because it finds that camera and the player transform.
 * The director callbacks, OnDirectorControl, OnDirectorRelease and the look-at methods,
 * dereference those references without a null check. Director handling is skipped when
 * ignoreDirectors is set, except for the FOV and far plane assignment at the end of
 * OnDirectorControl. A static Instance is assigned in Awake.
 */
using UnityEngine;
using System.Collections;

public class DragCameraController : MonoBehaviour
{
	#region STATE
	public bool ignoreDirectors = false;
	
	// PUBLIC
	public GameObject _playerCar;
	public GameObject _aiCar;
	public CarEngine _playerCarEngine;
	public GameObject _cameraLocs;
	
	private float _playerDist;
	private float _aiDist;
	
	private bool _playerSet = false;
	private bool _aiSet = false;
	
	// PRIVATE
	private Vector3 _playerStartPos = Vector3.zero;
	private Vector3 _aiStartPos = Vector3.zero;
	
	private float _startingFOV = 45.0f;
	private float _startingFAR = 500.0f;
	
	private GameObject _directorGO;
	private Camera _directorCam;
	
	// Variables for camera movement and rotation
	public float _lookAtDamping = 10.0f;
	public float _positionDamping = 0.25f;
	
	private bool _lookAtCar = false;
	
	// Positions/Rotations
	private Vector3 _newPosition = Vector3.zero;
	private Vector3 _previousPosition = Vector3.zero;
	private Vector3 _targetFocus = Vector3.zero;
	public Vector3 LastPosition = Vector3.zero;
	public Quaternion LastRotation = Quaternion.identity;
	
	private float _amt = 0.0f;
	private float percent = 0.0f;
	
	private Transform _carFocus;
	private bool _shifting = false;
	
	private static DragCameraController _instance;
	public bool controlledByDirector;
	private int layerMaskToggled = 0;
	
	public State CurrentState = State.Start;
	
	#endregion

	#region PROPERTIES
	public static DragCameraController Instance
	{
		get
		{
			return _instance;
		}
	}
	#endregion

	#region METHODS
	
	void Awake()
	{
		_instance = this;
		// A bit mask for the "blur" layer. For example, layer 8 gives 1 << 8 = 256.
		layerMaskToggled = 1 << LayerMask.NameToLayer("blur");
	}
	
	void SetupPlayer(GameObject newPlayerCar)
	{
		EB.Debug.Log("SETTING UP THE PLAYER");
		_playerCar = newPlayerCar;
		_playerCarEngine = _playerCar.GetComponentInChildren<CarEngine>();
		_carFocus = _playerCar.transform;
		// Looked up by name, so a scene without an object called "DC" leaves _directorGO null and
		// the GetComponent call throws.
		_directorGO = GameObject.Find("DC");
		_directorCam = _directorGO.GetComponent<Camera>();
		_playerStartPos = _playerCar.transform.position;
		
		_playerSet = true;
	}
	
	void SetupAI(GameObject newAICar)
	{
		// A placeholder car named "NullAICar" is destroyed and no AI is recorded, so _aiSet stays
		// false.
		if (newAICar.name == "NullAICar")
		{
			Destroy(newAICar);
			return;
		}
		
		_aiCar = newAICar;
		_aiStartPos = _aiCar.transform.position;
		
		_aiSet = true;
	}
	
	private Vector3 camPositionLerped;
	private Vector3 newCamPosition;
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void FixedUpdate()
	{
		if(_directorCam != null && _directorGO != null)
		{
		}
	}
	
	// callback for director controlled
	public void OnDirectorControl()
	{
		if(ignoreDirectors == false && _directorGO != null)
		{
			// Parents the director camera under the player's CarEngine, so the camera moves with
			// the car.
			_directorGO.transform.parent = GameObject.Find("LOCATOR_PLAYER").transform.GetComponentInChildren<CarEngine>().transform;
			_lookAtCar = false;
			controlledByDirector = true;
			_directorGO.gameObject.SetActive(true);
			_directorCam.fieldOfView = _startingFOV;
			_directorCam.farClipPlane = _startingFAR;
			controlledByDirector = true;
		}
		// These lines run even when the branch above is skipped, so the final values are always a
		// far plane of 300 and a FOV of 45. They replace the starting values set inside the
		// branch.
		_directorCam.farClipPlane = 300f;
		_directorCam.fieldOfView = 45f;
	}
	
	// callback for releasing director control
	public void OnDirectorRelease()
	{
		
		if(ignoreDirectors == false)
		{
			if(_directorCam != null)
			{
				_directorGO.gameObject.SetActive(false);
			}
			
			controlledByDirector = false;
		}
	}
	
	public void DirectorLookAtCar()
	{
		if(ignoreDirectors == false)
		{
			_lookAtCar = true;
			// _carFocus is assigned in SetupPlayer. That must run before this is called, or it
			// throws.
			_directorGO.transform.LookAt(_carFocus.position);
		}
	}
	
	public void DirectorNoLookAt()
	{
		_lookAtCar = false;
	}
	
	public void UpdateDirectorLookAt()
	{
		// Re-aims on every call while _lookAtCar is set, so callers need to invoke it repeatedly
		// to keep tracking the car.
		if(_lookAtCar && ignoreDirectors == false)
		{
			_directorGO.transform.LookAt(_carFocus.position);
		}
	}
	
	public void ShiftEffect()
	{
	}
	
	IEnumerator WaitForShiftEnd()
	{
		yield return new WaitForSeconds(0.1f);
	}

	#endregion

	/// <summary>
	/// CurrentState starts at Start.
	/// </summary>
	public enum State
	{
		Start,
		Drag,
		Drift,
		PostDrift,
		Finish
	}
}
