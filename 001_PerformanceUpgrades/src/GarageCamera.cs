/*
 * Drives an orbiting camera rig for the garage, with the main camera parented under this transform
 * by SetUpCamera. SetCameraPosition calls queue a coroutine that waits until SetUpCamera has
 * cleared _isInitializing, picks a target rig and camera pose for the requested mode, and hands it
 * to MoveCamRigToPosition. That coroutine eases the rig and camera there over a quarter second
 * while _transitioning keeps Update out. Between moves, Update applies camera shake and, when
 * input is enabled, turns one-finger drags into clamped rotation and two-finger pinches into
 * field-of-view zoom. It also slides the rig along the car's forward axis by an offset that
 * depends on the viewing angle.
 */
using UnityEngine;
using System.Collections;
using System;
using EB;
using SerializableAttribute = System.SerializableAttribute;
using Time = UnityEngine.Time;

public class GarageCamera : MonoBehaviour
{        
    /// <summary>
    /// Per-category framing for the visual upgrade view. Rig position and rotation are relative to
    /// the player locator, and the camera values are local to the rig.
    /// </summary>
    [Serializable]
    public class VisualUpgradeLocation
    {
        public CarDB.VISUAL_UPGRADE_CATEGORY _category;
        public Vector3 _camRigPosition = Vector3.zero;
        public Vector3 _camRigRotation = Vector3.zero;
        public Vector3 _cameraLocalPosition = Vector3.zero;
        public Vector3 _cameraLocalRotation = Vector3.zero;
        public LOOK_AT_PART _lookAtPart = LOOK_AT_PART.NONE;
        public Vector3 _lookAtWorldOffset = Vector3.zero;					///<world space offset used only if look at part is set to something
        public float _fov;
    };

    public enum GARAGE_CAMERA_POSITION
    {
        GARAGE_MAIN,
        PERFORMANCE_UPGRADES,
        VISUAL_UPGRADE
    };

    public enum LOOK_AT_PART
    {
        NONE,
        FRONT_RIGHT_WHEEL,
        REAR_RIGHT_WHEEL,
        HOOD,
        SPOILER
    };

    private void Awake()
    {
        // The static accessor points at whichever instance ran Awake last.
        Instance = this;
    }

    public static GarageCamera Instance
    {
        get;
        private set;
    }	

    /// <summary>
    /// Screen-space y in pixels from the bottom. One-finger drags only rotate when the touch is
    /// above this value.
    /// </summary>
    public float _touchYCutoff;
    public VisualUpgradeLocation[] _visualUpgradeLocations;

    /// <summary>
    /// Pitch limits in degrees that Update applies to the rig's x rotation. One is for tilting up
    /// and the other for tilting down.
    /// </summary>
    public float _maxXRotationAngleUp = 8.5f;
    public float _maxXRotationAngleDown = 6.5f;

    public float _defaultGarageFOV = 65.0f;
    /// <summary>
    /// World-space pose given to the camera by SetUpCamera right after it is parented to the rig.
    /// </summary>
    public Vector3 _defaultMainCameraPosition = new Vector3(-3.174255f, 0.8f, -2.962623f);
    public Vector3 _defaultMainCameraRotation = new Vector3(9, 52.29256f, 0);
    /// <summary>
    /// Per-frame rotation in degrees added to the rig. Each frame it decays toward zero, which
    /// gives drags some momentum.
    /// </summary>
    private Vector3 _rotateByAmount = Vector3.zero;

    private Camera _mainCamera;
    public Camera MainCamera
    {
        get { return _mainCamera; }
        private set { _mainCamera = value; }
    }
    
    private float lastX = 0;
    private float lastY = 0;

    /// <summary>
    /// Degrees of field of view removed at full zoom. With _zoomAmount clamped to -1..0, the
    /// defaults give a range of 40 to 65 degrees.
    /// </summary>
    public float _maxFOVChange = 25.0f;
    private float _zoomDelta = 0;
    private float _lastY_Zoom = 0;
    public float _zoomSpeed = 1.0f;
    private float _zoomAmount = 0;
    public Vector3 _lookAtOffset = new Vector3(0, 0.6f, 0);
    /// <summary>
    /// Current shift of the rig along the car's forward axis. It is eased toward the
    /// GetLookAtOffset target and cleared by EnableInput(true).
    /// </summary>
    private Vector3 _lookAtOffsetAddition = Vector3.zero;
    public float LookAtOffsetMaxAmount = 0.5f;

	public bool _freeRoamCamera = false;
    private bool _animatingForVisualUpgradeSelection = false;
    private float _origRotation = 0;
    private float _targetRotation = 0;
    private float _animationProgress = 0;

    private Vector3 _originalCameraPosition = Vector3.zero;

    /// <summary>
    /// Culling mask saved by DisableRender, with zero meaning nothing has been saved yet.
    /// </summary>
    private int _cullFlags;

	private bool carAngleSetUp = false;	

    // Use this for initialization
    void Start()
    {
        // The camera comes from RaceManager's DC, or failing that from a scene object named "DC".
        // If neither is found, _mainCamera stays null and Update does nothing.
        if (RaceManager.Instance.DC == null)
        {
            GameObject DC = GameObject.Find("DC");
            if (DC != null)
            {
                _mainCamera = DC.GetComponent<Camera>();
            }
        }
        else
        {
            _mainCamera = RaceManager.Instance.DC.GetComponent<Camera>();
        }

        GameObject playerLocator = GameObject.Find("LOCATOR_PLAYER");
        if (playerLocator != null)
        {
            _playerLocator = playerLocator.transform;
        }

        // This is only a fallback value, because SetUpCamera overwrites it with the camera's
        // actual field of view.
        _initialFOV = _defaultGarageFOV;
    }

    /// <summary>
    /// Stays true until SetUpCamera runs. SetCameraPositionInternal spins on it, so camera moves
    /// requested earlier are deferred rather than lost.
    /// </summary>
    private bool _isInitializing = true;
    private float _lookAtOffsetZ;
    private float _smoothRotation;
    private Quaternion _initialRotation;
    private float _initialFOV;
    private bool _firstStackCheck = true;
    private bool _transitioning = false;
    private bool _inputEnabled = false;
    public bool InputEnabled
    {
        get { return _inputEnabled; }
        set { _inputEnabled = value; }
    }
    private Transform _playerLocator;
    private WindowManager.WindowInfo _previousScreen;

    private void UpdateCameraShake()
    {
        if (EBCameraShakeManager.Instance != null && _mainCamera != null)
        {
            // Composes the shake matrix with the camera's own world-to-local matrix, so the shake
            // offsets the view without moving the transform.
            _mainCamera.worldToCameraMatrix = EBCameraShakeManager.Instance.CameraShakeMatrix * _mainCamera.transform.worldToLocalMatrix;
        }
    }

    public GARAGE_CAMERA_POSITION _currentCameraPosition = GARAGE_CAMERA_POSITION.GARAGE_MAIN;

    void Update()
	{
		if (_mainCamera == null)
		{
			return;
		}
		
		if (_freeRoamCamera)
		{
            // Hands the view matrix back to Unity so that no shake stays baked in while the camera
            // roams freely.
            _mainCamera.ResetWorldToCameraMatrix();
			return;
		}

        UpdateCameraShake();

		if (_playerLocator == null)
		{
			return;
		}

        // A transition coroutine owns the rig and camera until it clears this flag, so input and
        // easing here would fight it.
        if (_transitioning)
        {
            return;
        }

        if (InputEnabled)
        {
            if (Input.touchCount == 1 && Input.GetTouch(0).position.y > _touchYCutoff)
            {
                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Moved)
                {
                    if (touch.deltaPosition.x != 0 || touch.deltaPosition.y != 0)
                    {
                        if (touch.deltaTime > 0)
                        {
                            // Scales the drag to the frame length, then maps a full screen height
                            // to 360 degrees of pitch (quartered) and a full width to 360 of yaw.
                            // For example, a 100 px upward drag on a 1000 px screen with equal
                            // frame times gives -9 degrees of x rotation.
                            _rotateByAmount = new Vector3((-touch.deltaPosition.y * (Time.deltaTime / touch.deltaTime) * 360 / Screen.height) * 0.25f, (touch.deltaPosition.x * (Time.deltaTime / touch.deltaTime) * 360 / (Screen.width)), 0);
                        }
                    }
                }
            }
            else if (Input.touchCount == 2)
            {
                if (Input.GetTouch(1).phase == TouchPhase.Began)
                {
                    // A new second finger only records the starting finger distance, so no zoom
                    // jump happens on the first frame.
                    _lastY_Zoom = ((Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude);
                }
                else
                {
                    // Positive when the fingers close and negative when they spread, as a fraction
                    // of screen height. Spreading by 100 px on a 1000 px screen gives -0.1, which
                    // lowers _zoomAmount and narrows the field of view.
                    _zoomDelta = -(((Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude) - _lastY_Zoom) / Screen.height;
                    _lastY_Zoom = ((Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude);
                }
            }
            else
            {
                // Lerp clamps its t to 1, so with t of 3 this sets the delta straight to zero once
                // fewer than one or more than two fingers are down.
                _zoomDelta = Mathf.Lerp(_zoomDelta, 0, 3);
            }

            _rotateByAmount = Vector3.Lerp(_rotateByAmount, Vector3.zero, Time.deltaTime * 5.0f);

            transform.Rotate(_rotateByAmount);
            float xAngle = transform.eulerAngles.x;

            // Euler x comes back in 0..360. Angles between the up limit and 180 snap to the up
            // limit, and angles between 180 and 360 minus the down limit snap to that value. With
            // the defaults, pitch stays within -6.5 to 8.5 degrees.
            if (xAngle > _maxXRotationAngleUp && xAngle < 180)
            {
                xAngle = _maxXRotationAngleUp;
            }
            else if (xAngle < 360 - _maxXRotationAngleDown && xAngle > 180)
            {
                xAngle = 360 - _maxXRotationAngleDown;
            }

            transform.eulerAngles = new Vector3(xAngle, transform.eulerAngles.y, 0);
            // The camera's yaw relative to the car selects how far forward or back the rig is
            // shifted.
            float angleToUse = _mainCamera.transform.eulerAngles.y - _playerLocator.transform.eulerAngles.y;
            float LookAtOffset = GetLookAtOffset(angleToUse);

            // The easing factor climbs at 3 per second from zero, so about a third of a second
            // after a reset the following below snaps fully to its targets.
            _smoothRotation += Time.deltaTime * 3.0f;
            float easingValue = Mathf.Clamp01(_smoothRotation);
            easingValue = EZAnimation.sinusOut(easingValue, 0, 1, 1);
            
            _lookAtOffsetAddition = Vector3.Lerp(_lookAtOffsetAddition, _playerLocator.forward * LookAtOffset, easingValue);
            transform.position = _playerLocator.position + _lookAtOffsetAddition;

            // Eases any local x offset and pitch left over from a transition back to zero, so the
            // camera ends centred on the rig.
            float cameraX = Mathf.Lerp(_mainCamera.transform.localPosition.x, 0, easingValue);
            _mainCamera.transform.localPosition = new Vector3(cameraX, _mainCamera.transform.localPosition.y, _mainCamera.transform.localPosition.z);

            float cameraRotX = Mathf.Lerp(_mainCamera.transform.localEulerAngles.x, 0, easingValue); 
			_mainCamera.transform.localEulerAngles = new Vector3(cameraRotX, _mainCamera.transform.localEulerAngles.y, _mainCamera.transform.localEulerAngles.z);

            // The zoom accumulates and is clamped to -1..0. The field of view then equals the
            // default minus up to _maxFOVChange degrees.
            _zoomAmount += (_zoomDelta * _zoomSpeed);
            _zoomAmount = Mathf.Clamp(_zoomAmount, -1f, 0);
            _mainCamera.fieldOfView = _defaultGarageFOV + (_zoomAmount * _maxFOVChange);
        }
        else
        {
            carAngleSetUp = false;            
        }
    }

    /// <summary>
    /// Starts the move as a coroutine and returns at once. The category only matters for
    /// VISUAL_UPGRADE, and the callback fires when the move finishes.
    /// </summary>
    public void SetCameraPosition(GARAGE_CAMERA_POSITION cameraPosition, CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory = CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT, EB.Action completeCallback = null)
    {
        StartCoroutine(SetCameraPositionInternal(cameraPosition, visualUpgradeCategory, completeCallback));
    }
  
    private IEnumerator SetCameraPositionInternal(GARAGE_CAMERA_POSITION cameraPosition, CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory = CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT, EB.Action completeCallback = null)
    {
        EB.Debug.Log("Setting camera position to: " + cameraPosition + " = " + _isInitializing);
        // Input is switched off here and nothing in the move turns it back on. Callers must
        // re-enable it through EnableInput or ToggleEnableInput.
        InputEnabled = false;
        bool enableInput = false;
        _transitioning = true;

        while (_isInitializing)
        {
            yield return new WaitForEndOfFrame();
        }

        _currentCameraPosition = cameraPosition;

        float targetFOV = _initialFOV;
        Vector3 targetCamRigPosition = _playerLocator.transform.position;
        Quaternion targetCamRigRotation = _playerLocator.transform.rotation;
        Vector3 targetCameraLocalPosition = _mainCamera.transform.localPosition;
        Quaternion targetCameraLocalRotation = _mainCamera.transform.localRotation;        

        switch (_currentCameraPosition)
        {
            case GARAGE_CAMERA_POSITION.GARAGE_MAIN:
                // Returns the rig to the rotation captured in SetUpCamera and the camera to a
                // fixed local pose. Resetting _smoothRotation restarts the follow easing in
                // Update.
                targetCamRigRotation = _initialRotation;

                float angleToUse = targetCamRigRotation.eulerAngles.y - _playerLocator.transform.eulerAngles.y;
                float LookAtOffset = GetLookAtOffset(angleToUse);

                targetCamRigPosition = _playerLocator.transform.position;

                targetCameraLocalPosition = new Vector3(0.4023932f, 0.8f, -4.323321f);
                targetCameraLocalRotation = Quaternion.Euler(new Vector3(9f, 0, 0));
                _smoothRotation = 0;

                break;

            case GARAGE_CAMERA_POSITION.PERFORMANCE_UPGRADES:
                targetCamRigPosition = new Vector3(-0.12f, -0.55f, -0.5f);
                targetCamRigRotation = Quaternion.Euler(new Vector3(9.26f, 52.3f, 0));
                break;
                            
            case GARAGE_CAMERA_POSITION.VISUAL_UPGRADE:
                // Entry 0 is the fallback when no category matches, so _visualUpgradeLocations
                // must hold at least one entry or this throws.
                targetFOV = _visualUpgradeLocations[0]._fov;
                targetCamRigRotation = Quaternion.Euler(_visualUpgradeLocations[0]._camRigRotation + _playerLocator.transform.eulerAngles);
                targetCamRigPosition = _playerLocator.transform.TransformPoint(_visualUpgradeLocations[0]._camRigPosition);
                targetCameraLocalPosition = _visualUpgradeLocations[0]._cameraLocalPosition;
                targetCameraLocalRotation = Quaternion.Euler(_visualUpgradeLocations[0]._cameraLocalRotation);


                for (int i = 0; i < _visualUpgradeLocations.Length; ++i)
                {
                    if (visualUpgradeCategory == _visualUpgradeLocations[i]._category)
                    {
                        targetFOV = _visualUpgradeLocations[i]._fov;
                        targetCamRigPosition = _playerLocator.transform.TransformPoint(_visualUpgradeLocations[i]._camRigPosition);
                        targetCamRigRotation = Quaternion.Euler(_visualUpgradeLocations[i]._camRigRotation + _playerLocator.transform.eulerAngles);
                        targetCameraLocalPosition = _visualUpgradeLocations[i]._cameraLocalPosition;
                        targetCameraLocalRotation = Quaternion.Euler(_visualUpgradeLocations[i]._cameraLocalRotation);

                        //If this was requested lookat a part, adjust the camera local rotation to look at it
                        if(_visualUpgradeLocations[i]._lookAtPart != LOOK_AT_PART.NONE && RaceManager.Instance.PlayerCarGameObject != null)
                        {
                            Vector3 lookAtPosition = GetLookAtPartPosition(RaceManager.Instance.PlayerCarGameObject, _visualUpgradeLocations[i]._lookAtPart);
                            // Vector3.zero is the not-found result from GetLookAtPartPosition, so
                            // in that case the configured local rotation is kept.
                            if(lookAtPosition != Vector3.zero)
                            {
                                lookAtPosition += _visualUpgradeLocations[i]._lookAtWorldOffset;
                                //Store the original state so we don't accidentally change callers.
                                Vector3 originalRigEulerAngles = transform.eulerAngles;
                                Vector3 originalRigPosition = transform.position;
                                Vector3 originalEulerAngles = _mainCamera.transform.eulerAngles;
                                Vector3 originalPosition = _mainCamera.transform.position; 

                                // Temporarily places the rig and camera at the target pose and
                                // lets LookAt compute the aim, then reads the result back as a
                                // local rotation.
                                transform.position = targetCamRigPosition;
                                transform.rotation = targetCamRigRotation;
                                _mainCamera.transform.localPosition = targetCameraLocalPosition;
                                _mainCamera.transform.LookAt(lookAtPosition);
                                targetCameraLocalRotation = _mainCamera.transform.localRotation;

                                // Restores the rig first and then the camera's world pose, so the
                                // camera is back exactly where it was before the move begins.
                                transform.position = originalRigPosition;
                                transform.eulerAngles = originalRigEulerAngles;
                                _mainCamera.transform.eulerAngles = originalEulerAngles;
                                _mainCamera.transform.position = originalPosition;
                            }
                        }

                        break;
                    }
                }
                break;
        }

        StartCoroutine(MoveCamRigToPosition(targetCamRigPosition, targetCamRigRotation, targetCameraLocalPosition, targetCameraLocalRotation, targetFOV, completeCallback, enableInput));

    }

    /// <summary>
    /// Eases with sinusOut over 0.25 s of frame time, from the pose at call time to the given
    /// targets. It also eases _zoomAmount back to zero.
    /// </summary>
    private IEnumerator MoveCamRigToPosition(Vector3 targetCamRigPosition, Quaternion targetCamRigRotation, Vector3 targetCameraLocalPosition, Quaternion targetCameraLocalRotation, float targetFOV, EB.Action completeCallback, bool enableInput)
    {
        float timer = 0.0f;        
        Vector3 startingPosition = transform.position;
        Quaternion startingRotation = transform.rotation;
        Vector3 startingCameraLocalPosition = _mainCamera.transform.localPosition;
        Quaternion startingCameraLocalRotation = _mainCamera.transform.localRotation;
        float startingFOV = _mainCamera.fieldOfView;
        float startingZoomAmount = _zoomAmount;
        float transitionTime = 0.25f;

        EB.Debug.Log("startingPosition: " + startingPosition + " --- targetCamRigPosition: " + targetCamRigPosition);
        EB.Debug.Log("startingRotation: " + startingRotation.eulerAngles + " --- targetCamRigRotation: " + targetCamRigRotation.eulerAngles);
        EB.Debug.Log("startingCameraLocalPosition: " + startingCameraLocalPosition + " --- targetCameraLocalPosition: " + targetCameraLocalPosition);
        EB.Debug.Log("startingCameraLocalRotation: " + startingCameraLocalRotation.eulerAngles + " --- targetCameraLocalRotation: " + targetCameraLocalRotation.eulerAngles);

        while (timer < transitionTime)
        {
            float easingValue = EZAnimation.sinusOut(timer / transitionTime, 0, 1, 1);

            transform.position = Vector3.Lerp(startingPosition, targetCamRigPosition, easingValue);
            transform.rotation = Quaternion.Slerp(startingRotation, targetCamRigRotation, easingValue);
            _mainCamera.transform.localPosition = Vector3.Lerp(startingCameraLocalPosition, targetCameraLocalPosition, easingValue);
            _mainCamera.transform.localRotation = Quaternion.Slerp(startingCameraLocalRotation, targetCameraLocalRotation, easingValue);
            _mainCamera.fieldOfView = Mathf.Lerp(startingFOV, targetFOV, easingValue);
            _zoomAmount = Mathf.Lerp(startingZoomAmount, 0.0f, easingValue);
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // The final frame's easing is below 1, so the targets are written exactly after the loop.
        // Only then is _transitioning cleared and the callback invoked.
        transform.position = targetCamRigPosition;
        transform.rotation = targetCamRigRotation;
        _mainCamera.transform.localPosition = targetCameraLocalPosition;
        _mainCamera.transform.localRotation = targetCameraLocalRotation;
        _mainCamera.fieldOfView = targetFOV;
        _transitioning = false;
        
        if (completeCallback != null)
        {
            completeCallback();
        }
    }

    public void SetUpCamera(bool enableInput)
    {
        // Vector3.zero means "not captured yet", so only the first call records the camera's
        // original world position.
        if (_originalCameraPosition == Vector3.zero)
        {
            _originalCameraPosition = _mainCamera.transform.position;
        }

        // Centres the rig on the car locator and gives it the camera's current yaw, so parenting
        // does not swing the view.
        transform.position = _playerLocator.transform.position;
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, _mainCamera.transform.eulerAngles.y, transform.eulerAngles.z);

        // The camera is parented first and then given its default world pose. Its local offset is
        // therefore derived from where the rig now stands.
        _mainCamera.transform.parent = transform;
        _mainCamera.transform.position = _defaultMainCameraPosition;
        _mainCamera.transform.eulerAngles = _defaultMainCameraRotation;

        // These captured values are what GARAGE_MAIN transitions return to.
        _initialRotation = transform.rotation;
        _initialFOV = _mainCamera.fieldOfView;

        _zoomAmount = 0.5f;
        _smoothRotation = 0;
        // Clearing this releases any SetCameraPositionInternal coroutines that are waiting. Input
        // is still left off.
        _isInitializing = false;

        EnableInput(false);
    }

    /// <summary>
    /// Turning input on also clears the drag momentum and the look-at shift, so stale motion from
    /// earlier is not replayed. The parameterless EnableInput overload does not clear them.
    /// </summary>
    public void EnableInput(bool enabled)
    {
        if (enabled)
        {
            InputEnabled = true;
            _rotateByAmount = Vector3.zero;
            _lookAtOffsetAddition = Vector3.zero;
        }
        else
        {
            InputEnabled = false;
        }
    }

    /// <summary>
    /// Returns a triangle wave of period 90 degrees. It is zero at multiples of 90 and peaks at
    /// ±LookAtOffsetMaxAmount at 45+90k. Its sign is negative for 0..90 and 270..360 and positive
    /// for 90..270. For example, -30 becomes 330, giving (1-15/45)*-0.5 ≈ -0.33 with the default
    /// maximum.
    /// </summary>
    private float GetLookAtOffset(float angle)
    {
        angle = (angle + 360) % 360;

        if (angle < 90)
        {
            return (1f - Mathf.Abs(angle - 45f) / 45f) * -LookAtOffsetMaxAmount;
        }
        else if (angle < 180)
        {
            return (1f - Mathf.Abs(angle - 135f) / 45f) * LookAtOffsetMaxAmount;
        }
        else if (angle < 270)
        {
            return (1f - Mathf.Abs(angle - 225f) / 45f) * LookAtOffsetMaxAmount;
        }
        else if (angle < 360)
        {
            return (1f - Mathf.Abs(angle - 315f) / 45f) * -LookAtOffsetMaxAmount;
        }

        return 0;
    }

    public void ToggleEnableInput(bool enableTouch)
    {
        InputEnabled = enableTouch;
    }

    public void DisableInput()
    {
        ToggleEnableInput(false);
    }

    public void DisableRender()
    {        
        // The mask is only cached while _cullFlags is zero, so repeated calls keep the first saved
        // mask. A mask that was already zero is never cached.
        if (GetComponent<Camera>())
        {
            if (_cullFlags == 0)
            {
                _cullFlags = GetComponent<Camera>().cullingMask;
            }
            GetComponent<Camera>().cullingMask = 0;
        }
    }

    public void EnableInput()
    {
        ToggleEnableInput(true);
    }

    public void EnableRender()
    {
        // Only acts when the mask is zero. It restores the cached mask, or -1 (every layer) when
        // nothing was cached.
        if (GetComponent<Camera>() && GetComponent<Camera>().cullingMask == 0)
        {
            if (_cullFlags == 0)
            {
                GetComponent<Camera>().cullingMask = -1;
            }
            else
            {
                GetComponent<Camera>().cullingMask = _cullFlags;
            }
        }
    }

    /// <summary>
    /// Returns a world position for the requested part, or Vector3.zero when the car is null, the
    /// part is NONE, or nothing matches.
    /// </summary>
    public Vector3 GetLookAtPartPosition(GameObject car, LOOK_AT_PART part)
    {
        if(car == null || part == LOOK_AT_PART.NONE)
            return Vector3.zero;

        switch(part)
        {
        case LOOK_AT_PART.HOOD:
            // The hood is the first direct child of a BODYKIT CarPartCategory whose name contains
            // "hood" in any case. Its renderer's world bounds centre is used as the target.
            foreach (CarPartCategory cpc in car.GetComponentsInChildren<CarPartCategory>())
            {
                if (cpc.Category == CarDB.PART_CATEGORY.BODYKIT)
                {
                    foreach (Transform childTransform in cpc.transform)
                        if (childTransform.name.ToLower().Contains("hood"))
                        {
                            Bounds bounds = childTransform.GetComponent<Renderer>().bounds;
                            return bounds.center;
                        }
                }
            }
            break;
        case LOOK_AT_PART.SPOILER:
            // The other parts take the position of the object EB.Util.GetObjectExactMatch returns
            // for the given name under the car.
            GameObject spoiler = EB.Util.GetObjectExactMatch(car, "Spoiler");
            if(spoiler != null)
                return spoiler.transform.position;
            break;
        case LOOK_AT_PART.FRONT_RIGHT_WHEEL:
            GameObject wheelFR = EB.Util.GetObjectExactMatch(car, "Wheel_FR");
            if(wheelFR != null)
                return wheelFR.transform.position;
            break;
        case LOOK_AT_PART.REAR_RIGHT_WHEEL:
            GameObject wheelRR = EB.Util.GetObjectExactMatch(car, "Wheel_RR");
            if(wheelRR != null)
                return wheelRR.transform.position;
            break;
        }

        return Vector3.zero;
    }
}
