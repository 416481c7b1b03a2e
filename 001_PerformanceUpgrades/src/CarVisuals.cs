using UnityEngine;
using System.Collections.Generic;

public class CarVisuals : MonoBehaviour {

	private class WheelVisualData {

		public float colliderOffset = 0f; 				// x offset from collider (model sometimes wheels don't have the same x pivot as the rotation axis)
		public Vector3 wheelVelocity = Vector3.zero;	// Velocity of the wheels

		public float angularVelocity = 0f; 				// Angular velocity of the wheels

		public float lastSuspensionForce = 0f;			// Last force calculated for the suspension
		public float suspensionStress = 0f; 			// Force sustained per frame
		public Transform wheelPivot;					// gameObject with the wheel script that has the real position of the wheel
		public Transform wheelMesh; 					// wheel mesh and tire to rotate around
		public float wheelPositionMultiplier;			// calculated value used for wheel position hoz- final value is an offset from the collider distance
		public CarWheelCollider carWheelCollider; 		// Reference to the car wheel (which has a reference to the wheel collider)
		public Vector3 groundSpeed = Vector3.zero; 		// Converted velocity from world space to wheel space
		public Vector3 originalLocalPosition = Vector3.zero; // Setup from initial wheel position
	}

	private const float WHEEL_GROUND_PENETRATION_DISTANCE = 0.005f;
	
	private bool _disableWheelVisuals = false; 				// Use true for debugging wheel physics
	private bool _initialized = false;
	private CarEngine _carEngine;                           // CarEngine the model is attached to
	private PlayerController _playerController;        		// Player controller for the car
	private int _groundLayerMask;                           // Mask associated with Ground
    private bool _active;									// When this is turned on the car visuals are updated
	
	private WheelVisualData[] _wheelData = new WheelVisualData[4]; // All the wheel data

	private bool _rotateWheelsFront = true;    // When false, front wheels do not spin
	private bool _rotateWheelsRear = true;     // When false, rear wheels do not spin

    private bool _useFakeSpeed;                             // when this is true fake speed is used
    private float _fakeSpeed;                               // Value for faking speed

    private bool _simulateSpeedWithNoRigidbody;             // Used when there is no rigidbody simulation happening (for replays)
    private float _pitchAngle; 								// value used for willow (cross country body pitch),
	Vector3 raycastStartPosition = Vector3.zero;			// Raycast position saving this way for debugging.
	private float _bodyToWheelHeightDiff = 0f;				// height offset between wheel and body
	private Vector3 _previousNormal = Vector3.up;           // stores previous wheel average normal

    public bool Grounded { 
        get {
            return _grounded;
        } set {
            _grounded = value;
        }
    }

	private bool _grounded = true; 							// returns true, if at least 1 wheel is grounded
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
        }
    }

	public bool RotateWheelsFront	{ get {return _rotateWheelsFront;}	set {_rotateWheelsFront = value;} }
	public bool RotateWheelsRear	{ get {return _rotateWheelsRear;}	set {_rotateWheelsRear = value;} }
	public bool UseFakeSpeed { get { return _useFakeSpeed; } set { _useFakeSpeed = value; } }
    public bool SimulateRigidBody { get {  return _simulateSpeedWithNoRigidbody;} set { _simulateSpeedWithNoRigidbody = value; } }
    public float FakeSpeed { set { _fakeSpeed = value; } }
    public void Initialize(List<CarEngine.WheelData> wheelData, CarEngine carEngine) {

		_active = false;
        raycastStartPosition = Vector3.zero;

        _fakeSpeed = 0f;
        _pitchAngle = 0.0f;
		_previousNormal = Vector3.up;
		_bodyToWheelHeightDiff = 0;
		_grounded = true;
        _bodyPositionReset = false;

        _carEngine = carEngine;
		_playerController = gameObject.GetComponent<PlayerController>();
		_groundLayerMask = 1 << LayerMask.NameToLayer("ground");

        // Loops through all the wheeldata setting up references and offset for each wheel.
        for (int i = 0, max = System.Enum.GetValues(typeof(CarEngine.PART_SPOT)).Length; i < max; i++)
        {
			_wheelData[i] = new WheelVisualData(); // initialize wheel data
			_wheelData[i].wheelPivot = wheelData[i].wheelGameObj.transform;
			_wheelData[i].wheelMesh = wheelData[i].wheelaGameObj.transform;
            // The pivot's sideways offset from the collider, in car-local x, is re-added when
            // placing the wheel so a mesh pivot off the axle stays aligned.
            _wheelData[i].colliderOffset = transform.InverseTransformDirection(_wheelData[i].wheelPivot.transform.position - wheelData[i].carWheelCollider.transform.position).x;
            _wheelData[i].carWheelCollider = wheelData[i].carWheelCollider;
			// Effective radius is the collider radius × vertical scale − 0.005, so the tire sits
			// slightly into the ground. For example, radius 0.35 at scale 1 gives 0.345.
			_wheelData[i].wheelPositionMultiplier = (wheelData[i].carWheelCollider.UnityWheelCollider.radius * wheelData[i].carWheelCollider.transform.lossyScale.y) - WHEEL_GROUND_PENETRATION_DISTANCE;
			// The rest pose is captured here and later serves as the reference for non-physics
			// placement and for resetting z.
			_wheelData[i].originalLocalPosition = wheelData[i].wheelGameObj.transform.localPosition;
        }
        SetupLightProbeAnchor();
        _initialized = true;
    }
	
	public void SetupLightProbeAnchor() {

		// A new anchor object is created on every call, and every renderer below this object is
		// pointed at it.
		GameObject object_LightProbeAnchor = new GameObject("LightProbeAnchor");
		GameObject model = EB.Util.GetObjectExactMatch(gameObject, "Model");
		if (model == null) {
			object_LightProbeAnchor.transform.parent = transform;
			Debug.LogWarning("Model not found on gameObject, LightProbeAnchor will be attached to transform", transform);
		} else {
			object_LightProbeAnchor.transform.parent = model.transform; 
		}

		// Move a bit up so the light us captured properly
		object_LightProbeAnchor.transform.localPosition = new Vector3(0f, 1f, 0f);

		// Get all Renderers and set their LightProbeAnchor
		Renderer[] meshRenderers = gameObject.GetComponentsInChildren<Renderer>();
		for(int i = 0, max = meshRenderers.Length; i < max; i++) {
			meshRenderers[i].lightProbeAnchor = object_LightProbeAnchor.transform;
		}

		// Get all MeshRenderers and set their LightProbeAnchor
		MeshRenderer[] skinnedMeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		for(int i = 0, max = skinnedMeshRenderers.Length; i < max; i++) {
			skinnedMeshRenderers[i].lightProbeAnchor = object_LightProbeAnchor.transform;
		}
	}

	/// <summary>
	/// We are running on LateUpdate to make sure that any animations are complete
	/// </summary>
	private void LateUpdate() {

		if(!_initialized) {
			return;
		}

		if(!_active) {
			return;
		}

		// Spinning is driven only by live physics. Replays and ghost cars skip it, while wheel
		// placement below still runs for every car.
		if(_carEngine.EngineOn && !SimulateRigidBody && !_carEngine.IsGhostCar)
		{
            // Loops through all the cars wheels updating each individual wheel.
            for (int i = 0, max = 4; i < max; i++)
            {
                UpdateWheel(_wheelData[i]);
            }
		}
			
		// Only the front wheels take steering; the rear wheels pass a zero angle.
		UpdateWheelPosition(_carEngine.SteerLeft, _wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT], CarEngine.PART_SPOT.FRONT_LEFT);
		UpdateWheelPosition(_carEngine.SteerRight, _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT], CarEngine.PART_SPOT.FRONT_RIGHT);
		UpdateWheelPosition(0f, _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT], CarEngine.PART_SPOT.REAR_LEFT); 
		UpdateWheelPosition(0f, _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT], CarEngine.PART_SPOT.REAR_RIGHT);

        if (_simulateSpeedWithNoRigidbody)
        {
            if (RaceManager.Instance.CameraManager != null)
            {
				if(RaceManager.Instance.PlayingFlyThroughAnimation) {
					UpdateBodyPositionAndOrientation();
				} else {
					ApplyBodyPosition();
				}
			}
        } else {

			// Added a bit of filtering to this so environments like Cairo do not do this processing.
			// NOTE: We probably should elaborate on this a bit more since it seems to need to not be applied for most environments.
			// But since it is very expensive for mobile CPU we should think about how to more precisely control this.
			if(PerformanceManager.Instance.Environment != PerformanceInfo.eENVIRONMENT.CAIRO) {
            	UpdateBodyHeight(); // update body height when rigidbody is not simulating. This simulates vehicle suspension.
			}
        }
	}
	
	public void SetMaterialsForRankedRace() {
		Shader simShader = Shader.Find("Hidden/Vehicle/Sim");
		if(simShader == null) {
			// platform does not support sim shader
			return;
		}

		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		for(int i = 0, max = meshRenderers.Length; i < max; i++) {

			if(meshRenderers[i] == null || meshRenderers[i].sharedMaterials == null) {
				continue;
			}

			List<Material> materials = new List<Material>();
			for(int j = 0, count = meshRenderers[i].sharedMaterials.Length; j < count; j++) {
				if(meshRenderers[i].sharedMaterials[j] == null) {
					continue;
				}

				Material tempMaterial = new Material(meshRenderers[i].sharedMaterials[j]);
				// The vehicle shader prefix is stripped so the cases below can match on the short
				// shader name.
				string shaderName = tempMaterial.shader == null ? string.Empty : tempMaterial.shader.name.Replace("FENNEBEX/Vehicle/", string.Empty);  // {Interior, HeadLight, ...}
				switch(shaderName) {
					case "LightAnimorphic":
					case "LightGround":
					case "LightRotate":
					case "LightUnderglow":
					case "LightXY":
					case "HeadLight":
					case "ContactShadow":
						// not used for gameplay. don't need to set shader
						break;
					case "DiffuseUnlit":
					case "Rim":
					case "RimBlur":
						// These shaders keep their own shader and only switch into sim mode
						// through a keyword.
						RenderGlobals.SetShaderKeywordOnMaterial(RenderGlobals.SHADER_KEYWORD.EBGCAR_SIM_MODE, true, tempMaterial);
						break;
					default:
						// Every other shader is replaced by the sim shader on the per-renderer
						// copy.
						tempMaterial.shader = simShader;
						break;
				}
				materials.Add(tempMaterial);
			}
			meshRenderers[i].materials = materials.ToArray(); // This "materials" is a copy of the renderer's array, so we don't need to worry about messing up shared assets
			// These copies were created with new Material, so they are kept here to be destroyed
			// in OnDestroy.
			_materialLists.Add(materials);
		}
		// The flag is set only after the materials have been replaced. If the sim shader is
		// missing, nothing is replaced and OnDestroy destroys nothing.
		_isGhostCar = true;
	}
	
	private List<List<Material>> _materialLists = new List<List<Material>>();
	
	private void OnDestroy() {
		if(_isGhostCar) {
			foreach(var materials in _materialLists) {
				for(int i = 0; i < materials.Count; ++i) {
					if(materials[i] == null) {
						continue;
					}
					// The cloned materials are not destroyed along with the renderers, so they are
					// released here.
					Object.Destroy(materials[i]);
					materials[i] = null;
				}
			}
			_materialLists.Clear();
		}
	}

	private bool _isGhostCar;

	static bool IsHardSurface(Collider col) {
		// A collider is treated as hard when it has no physics material or belongs to a rigidbody.
		return !col.sharedMaterial || col.attachedRigidbody;
	}
	
	static bool IsStaticSurface(Collider col) {
		return !col.attachedRigidbody;
	}

    private bool _bodyPositionReset;

    /// <summary>
    /// Updates all wheel meshes based on their positions and colliders.
    /// </summary>
    /// <param name="wheelData">Wheel data for a single wheel of the car.</param>
    void UpdateWheel(WheelVisualData wheelData)
	{
        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED && _useFakeSpeed)
		{
			// Fake speed only drives spin during a started race. It converts linear speed to an
			// angle: speed / radius gives rad/s, times deltaTime gives radians, and 57.29578
			// (degrees per radian) gives degrees. For example, 20 / 0.35 ≈ 57.1 rad/s, which is
			// about 54.6° per frame at 60 fps.
			wheelData.wheelMesh.Rotate(
				((_fakeSpeed / wheelData.carWheelCollider.UnityWheelCollider.radius) * Time.deltaTime) * 57.29578f, 
				0, 
				0
			);
		}
		else
		{
            // Update wheel meshes
            if (!_disableWheelVisuals && wheelData.carWheelCollider.Grounded)
            {
                // Suspension Stress
                // --------------------------------------------------------
                wheelData.suspensionStress 
					= wheelData.carWheelCollider.Hit.force - wheelData.lastSuspensionForce;
					
                // Stress is this frame's force minus the previous one, so it is only meaningful
                // when this runs once per frame per wheel.
                wheelData.lastSuspensionForce = wheelData.carWheelCollider.Hit.force;

                // Find Wheel Velocity
                // --------------------------------------------------------

                // Find our velocity at the point
					wheelData.wheelVelocity = gameObject.GetComponent<Rigidbody>().GetPointVelocity(wheelData.carWheelCollider.Hit.point);
					
                // If the wheel is touching another body, subtract its velocity too
					if(wheelData.carWheelCollider.Hit.collider)
                {
						if(wheelData.carWheelCollider.Hit.collider.attachedRigidbody)
                    {
							// Velocity is measured relative to a moving body under the wheel, so a
							// wheel resting on a moving platform does not spin.
							wheelData.wheelVelocity -= wheelData.carWheelCollider.Hit.collider.attachedRigidbody.GetPointVelocity(wheelData.carWheelCollider.Hit.point);
                    }
                }

                // Convert to wheel space
					wheelData.groundSpeed = wheelData.wheelPivot.transform.InverseTransformDirection(wheelData.wheelVelocity);
                    // Vertical velocity is dropped so that bumps do not change wheel spin.
                    wheelData.groundSpeed.y = 0f; // we don't care vertical velocity

					float ratio, relativeSpeed;

					float peakSlip = wheelData.carWheelCollider.ForwardPeakSlip;
					float maxSlip = wheelData.carWheelCollider.ForwardMaxSlip;
					float input = wheelData.carWheelCollider.MotorInput;
					float brake = wheelData.carWheelCollider.BrakeInput;
					// Net drive demand is throttle magnitude minus brake. Zero or above means the
					// wheel is driven; below zero means braking dominates.
					float forwardSlip = Mathf.Abs(input) - brake;
					
					if (forwardSlip >= 0f)
					{
						// Throttle beyond peakSlip is added to ground speed so the wheel visibly
						// spins faster than the car moves. For example, with demand 1.0 and
						// peakSlip 0.6, 0.4 is added.
						float throttleSlip = forwardSlip - peakSlip;
						
						if (throttleSlip > 0f)
						{
							relativeSpeed = Mathf.Abs(wheelData.groundSpeed.z) + throttleSlip;
							
							// The spin direction follows the sign of the motor input, because the
							// added slip was computed from its absolute value.
							if (input < 0f)
								relativeSpeed = -relativeSpeed;
						}
						else 
							relativeSpeed = wheelData.groundSpeed.z;
					}
					else
					{
						// Under braking the ratio is 1 when -forwardSlip is at or below peakSlip
						// and falls to 0 at maxSlip, clamped by InverseLerp. For example, with
						// peak 0.2, max 0.8 and -forwardSlip 0.5, the ratio is 0.5, so a wheel
						// near max slip looks locked.
						ratio = Mathf.InverseLerp(maxSlip, peakSlip, -forwardSlip);
						relativeSpeed = wheelData.groundSpeed.z * ratio;
					}
                    
				// Motor wheels spin from the slip-adjusted speed over the scaled radius. Other
				// wheels follow the engine speed over the radius reported by CarWheels.
				if (wheelData.carWheelCollider.IsMotorWheel)
					wheelData.angularVelocity = relativeSpeed / (wheelData.carWheelCollider.UnityWheelCollider.radius * wheelData.carWheelCollider.transform.lossyScale.y);
				else {
					wheelData.angularVelocity = _carEngine.EngineSpeed / _carEngine.CarWheels.GetWheelRadius(wheelData.carWheelCollider.PartSpot);
				}
					
            }
            else
            {
                // Airborne or hidden wheels take their spin from the collider: rpm × 360/60 = rpm
                // × 6 gives degrees per second, and Deg2Rad turns that into rad/s. For example,
                // 100 rpm gives 600°/s, or about 10.47 rad/s.
                wheelData.angularVelocity = wheelData.carWheelCollider.UnityWheelCollider.rpm * 6f * Mathf.Deg2Rad;

                // Losing ground contact counts as the whole last force being released, so stress
                // is negative and the next grounded frame starts from zero.
                wheelData.suspensionStress = 0f - wheelData.lastSuspensionForce;
                wheelData.lastSuspensionForce = 0f;
            }

				if((_rotateWheelsFront && (wheelData.carWheelCollider.PartSpot == CarEngine.PART_SPOT.FRONT_LEFT || wheelData.carWheelCollider.PartSpot == CarEngine.PART_SPOT.FRONT_RIGHT))
				   || (_rotateWheelsRear && (wheelData.carWheelCollider.PartSpot == CarEngine.PART_SPOT.REAR_LEFT || wheelData.carWheelCollider.PartSpot == CarEngine.PART_SPOT.REAR_RIGHT)))
				{
					// Only wheels whose axle flag is on are rotated. The angle is rad/s × 57.29578
					// × deltaTime, in degrees about the local x axis.
					wheelData.wheelMesh.Rotate(wheelData.angularVelocity * 57.29578f * Time.deltaTime, 0f, 0f);                
				}
        }
    }
    
	/// <summary>
	/// Updates the position of the wheel, calculates the wheel position via raycast from the car body down to the ground.
	/// </summary>
	/// <param name="steerAngle">Steer angle prior to being applied to the wheels pivot.</param>
	/// <param name="wheelData">Wheel data.</param>
	void UpdateWheelPosition(float steerAngle, WheelVisualData wheelData, CarEngine.PART_SPOT partSpot) {
		// Need to find the hit point and then set it plus the radius.
		Vector3 calculatedWheelPosition = new Vector3();

		// This shared flag is reset on every call, so after the four calls in LateUpdate it holds
		// the result of whichever wheel ran last.
		_grounded = false;

		RaycastHit raycastHit;
		Vector3 originalPosition = wheelData.wheelPivot.transform.parent.TransformPoint(wheelData.originalLocalPosition);
			
		// A kinematic body means physics is not moving the car, so wheels are placed from the
		// stored rest pose rather than from the collider.
		bool isRigidBody = !_carEngine.GetComponent<Rigidbody>().isKinematic;

		// Without physics the ray starts 1 unit above the rest position, and with a 3 unit range
		// it reaches ground up to 2 units below that rest position.
		raycastStartPosition = isRigidBody
			? wheelData.carWheelCollider.transform.position
			: originalPosition + Vector3.up;

		// Check if the wheel is grounded
		// Update hit point for wheel origin
		if (Physics.Raycast (raycastStartPosition, 
			-wheelData.carWheelCollider.transform.up, 
			out raycastHit, 
			3.0f, 
			_groundLayerMask)) {

			wheelData.carWheelCollider.HitPoint = raycastHit.point;
			if(isRigidBody) {
				calculatedWheelPosition = raycastHit.point + (wheelData.carWheelCollider.transform.up * wheelData.wheelPositionMultiplier) + (transform.right * wheelData.colliderOffset);
				// The wheel counts as grounded only if the ground-derived position is within one
				// effective radius of the collider, so a ray hit far below does not snap the wheel
				// down.
				if(Vector3.Magnitude(wheelData.carWheelCollider.transform.position - calculatedWheelPosition) <= wheelData.wheelPositionMultiplier) {
					_grounded = true;
				}
			} else {
				calculatedWheelPosition = raycastHit.point + (transform.up * wheelData.wheelPositionMultiplier);
				// The tolerance equals the effective radius, so the wheel has to sit roughly on
				// its rest position to count as grounded.
				if(Vector3.Magnitude(originalPosition - calculatedWheelPosition) <= wheelData.wheelPositionMultiplier) { // we don't use transform.up, because this could be erroneous when when transform.up != vector3.up
					_grounded = true; // steep roads has it's transform.up a little off
				}
			}

			// HitNormal is necessary for simulationg the bodyHeight when no rigidbody.
			if(_simulateSpeedWithNoRigidbody) { // we don't need to calculate this information for every frame while racing
				wheelData.carWheelCollider.HitNormal = raycastHit.normal;
			}
		}

		if (isRigidBody) {
			// Update wheel pivot position
			if(_grounded) {
				wheelData.wheelPivot.position = calculatedWheelPosition;
			} else {
				// In the air the pivot eases toward full suspension droop plus the penetration
				// margin. A lerp factor of deltaTime moves it about 1.7% of the gap per frame at
				// 60 fps.
				wheelData.wheelPivot.position 
					= Vector3.Lerp(wheelData.wheelPivot.position
				                   , wheelData.carWheelCollider.transform.position
				                   - (wheelData.carWheelCollider.transform.up * (wheelData.carWheelCollider.UnityWheelCollider.suspensionDistance * wheelData.carWheelCollider.transform.lossyScale.y + WHEEL_GROUND_PENETRATION_DISTANCE)) + (transform.right * wheelData.colliderOffset)
					, Time.deltaTime);
			}
			if(partSpot == CarEngine.PART_SPOT.FRONT_LEFT || partSpot == CarEngine.PART_SPOT.REAR_LEFT) { // we wnat to instantly update the wheel visuals on LEFT_FRONT and LEFT_REAR pivot
				// Left pivots get 180° added to their yaw, so the left-side meshes face outward
				// when the collider yaw is copied.
				steerAngle += 180f;
			}
			// Roll uses the garage tuning angles only for the front wheels, and only while the
			// game state is IN_GARAGE.
			if(RaceManager.Instance.GameState == RaceManager.GAME_STATE.IN_GARAGE) {
				switch(partSpot) {
				case CarEngine.PART_SPOT.FRONT_LEFT:
					wheelData.wheelPivot.localEulerAngles = new Vector3(wheelData.wheelPivot.localEulerAngles.x, wheelData.carWheelCollider.transform.localEulerAngles.y + steerAngle, Tuning.Instance.GarageFLWheelRollAngle);
					break;
				case CarEngine.PART_SPOT.FRONT_RIGHT:
					wheelData.wheelPivot.localEulerAngles = new Vector3(wheelData.wheelPivot.localEulerAngles.x, wheelData.carWheelCollider.transform.localEulerAngles.y + steerAngle, Tuning.Instance.GarageFRWheelRollAngle);
					break;
				default:
					wheelData.wheelPivot.localEulerAngles = new Vector3(wheelData.wheelPivot.localEulerAngles.x, wheelData.carWheelCollider.transform.localEulerAngles.y + steerAngle, wheelData.carWheelCollider.transform.localEulerAngles.z);
					break;
				}
			} else {
				wheelData.wheelPivot.localEulerAngles = new Vector3(wheelData.wheelPivot.localEulerAngles.x, wheelData.carWheelCollider.transform.localEulerAngles.y + steerAngle, wheelData.carWheelCollider.transform.localEulerAngles.z);
			}
		} else if (_simulateSpeedWithNoRigidbody && raycastHit.collider != null && RaceManager.Instance.RaceState != RaceManager.RACE_STATE.FINISHED) {
			// Non rigidbody physics, tires are simulated placed at the exact position of the hit point
			Vector3 finalCalculatedWheelPosition = new Vector3(wheelData.wheelPivot.transform.position.x, calculatedWheelPosition.y - WHEEL_GROUND_PENETRATION_DISTANCE, wheelData.wheelPivot.transform.position.z);
			wheelData.wheelPivot.position = finalCalculatedWheelPosition;
		} else if(_grounded) {
			// NOTE: we might need to also use calculatedWheelPosition.x and z
			wheelData.wheelPivot.position = Vector3.Lerp(
				wheelData.wheelPivot.position, 
				new Vector3(wheelData.wheelPivot.position.x, calculatedWheelPosition.y, wheelData.wheelPivot.position.z), 
				Time.deltaTime * 2f);		
		} else {
			wheelData.wheelPivot.position = Vector3.Lerp(
				wheelData.wheelPivot.position, 
				originalPosition + new Vector3(0f, -wheelData.carWheelCollider.UnityWheelCollider.suspensionDistance, 0f),
				Time.deltaTime * 2f);
		}
	}

    #region Update body Height
    private void UpdateBodyHeight() {

		if(!_carEngine.Initialized) {
			return;
		}
		
		if(_playerController == null) {
			return;
		}
		
		if(RaceManager.Instance.CameraManager == null) {
			return;
		}

		if(RaceManager.Instance.PlayingFlyThroughAnimation) {
			if(RaceManager.Instance.RaceState == RaceManager.RACE_STATE.NOT_STARTED) {
				SetBodyPosition();
			} else {
				if(( RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP
				|| RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE) && _playerController.IsAI) {
					ApplyBodyPosition(); // the opponent's body height ends up being reset to default after flythrough animation in pvp/crewbattle mode. This line fix the issue.
				} else {
					// Suspension is reset only once per flythrough, and ApplyBodyPosition clears
					// the flag again afterwards.
					if(!_bodyPositionReset) {
						_carEngine.ResetSuspension();
						_bodyPositionReset = true;
					}
				}
			}
		} else {
			ApplyBodyPosition();
		}
	}

    private void SetBodyPosition()
    {
		float carBodyHeight = _carEngine.CarBody.transform.position.y;
		float averageWheelHeight 
			= (_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot.transform.position.y 
			+ _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot.transform.position.y
			+ _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot.transform.position.y
			+ _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot.transform.position.y) * 0.25f;

		// The body-to-wheel gap is captured here and reused as the ride height when the body is
		// placed later.
		_bodyToWheelHeightDiff = carBodyHeight - averageWheelHeight; // NOTE: sometimes car body doesn't set it's local position properly. We just need to adjust it later.
		_pitchAngle = _carEngine.CarBody.transform.localEulerAngles.x; // this is used when lerping to normalized body height
	}

	private void ApplyBodyPosition() { // it's safe to call this every frame

		// Body placement is skipped while in the air, so the body keeps its last height.
		if(!_grounded) { return; } //only apply body height when we're grounded
		
		if(_carEngine == null || _carEngine.CarBody == null || _wheelData == null || _wheelData.Length < 4) {
			return;
		}

		_bodyPositionReset = false;

		float averageWheelHeight 
			= (_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot.transform.position.y 
			+ _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot.transform.position.y
			+ _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot.transform.position.y
			+ _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot.transform.position.y) * 0.25f;

		// Height is the average of the four wheel pivots, plus the upgrade offset, plus the
		// captured gap. For example, 0.3 + 0.05 + (−0.1) gives 0.25.
		float visualBodyHeight = averageWheelHeight 
			+ _carEngine.CarSuspension.UpgradedVisualSuspensionDistHeightOffset 
			+ _bodyToWheelHeightDiff;

		float visualBodyLocalHeight = _carEngine.CarBody.transform.parent.InverseTransformPoint(new Vector3(_carEngine.CarBody.transform.position.x, visualBodyHeight, _carEngine.CarBody.transform.position.z)).y; // NOTE: this is frame-unsafe operation, we may need to update this infrequently
		// Height is written only when the stored gap is negative. Otherwise only the pitch below
		// is applied.
		if( _bodyToWheelHeightDiff  < 0) {
			_carEngine.CarBody.transform.localPosition = new Vector3(_carEngine.CarBody.transform.localPosition.x, visualBodyLocalHeight, _carEngine.CarBody.transform.localPosition.z);
		}
		_carEngine.CarBody.transform.localEulerAngles = new Vector3(_pitchAngle, _carEngine.CarBody.transform.localEulerAngles.y, _carEngine.CarBody.transform.localEulerAngles.z);	
	}

	// used when simulationg car visuals without a rigidbody. NOTE: This update body height, exaggerate body angle, and clamp it all together.
	private void UpdateBodyPositionAndOrientation() {
		
		if(_playerController == null || _playerController.RaceState == RaceManager.RACE_STATE.FINISHED) {
			return;
		}

		// Before the start, during the flythrough, the current gap and pitch are only recorded and
		// no pose is applied.
		if(RaceManager.Instance.RaceNotStarted && RaceManager.Instance.PlayingFlyThroughAnimation) {
			_bodyToWheelHeightDiff = _carEngine.CarBody.transform.position.y
				- (_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot.transform.position.y 
				   + _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot.transform.position.y
				   + _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot.transform.position.y
				   + _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot.transform.position.y) * 0.25f;
			_pitchAngle = _carEngine.CarBody.transform.localEulerAngles.x;
			return;
		}

		// override wheelPivot localPosition.z to zero (wheelpositions are obtained through raycast while there is no rigidbody.)
		(_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot).transform.localPosition = new Vector3((_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot).transform.localPosition.x,	(_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot).transform.localPosition.y, _wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].originalLocalPosition.z);
		(_wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot).transform.localPosition = new Vector3((_wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot).transform.localPosition.x, (_wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot).transform.localPosition.y, _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].originalLocalPosition.z);
		(_wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot).transform.localPosition = new Vector3((_wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot).transform.localPosition.x, (_wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot).transform.localPosition.y, _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].originalLocalPosition.z);
		(_wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot).transform.localPosition = new Vector3((_wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot).transform.localPosition.x, (_wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot).transform.localPosition.y, _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].originalLocalPosition.z);

        // BODY HEIGHT simulation without extra rigidbody
        // --------------------------------------------------------

		Vector3 averageWheelNormal = 0.25f * (_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].carWheelCollider.HitNormal
		                                   + _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].carWheelCollider.HitNormal
		                                   + _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].carWheelCollider.HitNormal
		                                   + _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].carWheelCollider.HitNormal);
		// The ground normal is smoothed over frames. At 60 fps the factor 8 × deltaTime ≈ 0.13
		// closes about 13% of the change each frame.
		averageWheelNormal = Vector3.Lerp(_previousNormal, averageWheelNormal, Time.deltaTime * 8f);// For smooth wheel normal transitioning(slow adjustment), this value greatly reduces the car's dizziness.
		Quaternion rot = Quaternion.FromToRotation(Vector3.up, averageWheelNormal);
		
		Quaternion previousRotation = _carEngine.CarBody.transform.rotation;
		_carEngine.CarBody.transform.rotation = rot * Quaternion.Euler(_pitchAngle, _carEngine.CarBody.transform.eulerAngles.y, _carEngine.RollExaggerationAmount);
		Quaternion rotation = _carEngine.CarBody.transform.rotation;
		// The new tilt is blended in at 10 × deltaTime per frame, roughly 17% at 60 fps, rather
		// than being snapped.
		_carEngine.CarBody.transform.rotation = Quaternion.Slerp(previousRotation, rotation, Time.deltaTime * 10.0f); // WillowCar pitch resetting issue caused the body height to go low - revert this change to see the issue.

		// Calculate height
		float averageWheelHeight 
			= (_wheelData[(int)CarEngine.PART_SPOT.FRONT_LEFT].wheelPivot.transform.position.y 
			+ _wheelData[(int)CarEngine.PART_SPOT.FRONT_RIGHT].wheelPivot.transform.position.y
			+ _wheelData[(int)CarEngine.PART_SPOT.REAR_LEFT].wheelPivot.transform.position.y
			+ _wheelData[(int)CarEngine.PART_SPOT.REAR_RIGHT].wheelPivot.transform.position.y) * 0.25f;
			
		float visualBodyHeight = averageWheelHeight + _bodyToWheelHeightDiff;
		float visualBodyLocalHeight = _carEngine.CarBody.transform.parent.InverseTransformPoint(new Vector3(_carEngine.CarBody.transform.position.x, visualBodyHeight, _carEngine.CarBody.transform.position.z)).y;
		// Height changes of 0.5 or more in local space are ignored, so a large jump does not
		// teleport the body.
		if(Mathf.Abs(visualBodyLocalHeight - _carEngine.CarBody.transform.localPosition.y) < 0.5f) { // specificallyfor flythrough animation
			_carEngine.CarBody.transform.localPosition =  new Vector3(_carEngine.CarBody.transform.localPosition.x, visualBodyLocalHeight, _carEngine.CarBody.transform.localPosition.z);
		}
		// The smoothed normal, not the raw average, is stored so the next frame continues the same
		// blend.
		_previousNormal = averageWheelNormal;
	}
	#endregion
}
