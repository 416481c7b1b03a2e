/*
 * Casts one sweeping forward ray from a locator point for each front AI sensor and reports what it
 * hit. Initialize must be called first: it sets the layer mask and gives front sensors their
 * single ray, while center sensors get none and so never report a hit. On each staggered update,
 * while the sensor is enabled and has a locator, the ray angle steps back and forth across its
 * range and the ray is fired. Each shot stores the hit, a collision flag and an object type looked
 * up from the hit's tag. The query properties read these stored results, so they reflect the last
 * shot rather than casting anew.
 */
using UnityEngine;
using System.Collections.Generic;

public class AiSensor : StaggeredBehaviourUpdate
{	
    /// <summary>
    /// Case-sensitive tag lookup; three tags map to VEHICLE, and any tag not listed becomes MISC in
    /// FireOneShot.
    /// </summary>
    public static Dictionary<string, COLLIDING_OBJECT_TYPE> TagToCollidingObjectType = new Dictionary<string, COLLIDING_OBJECT_TYPE>()
    {
        {"Traffic", COLLIDING_OBJECT_TYPE.TRAFFIC},
        {"Building", COLLIDING_OBJECT_TYPE.BUILDING},
        {"vehicle", COLLIDING_OBJECT_TYPE.VEHICLE},
        {"AI", COLLIDING_OBJECT_TYPE.VEHICLE},
        {"Player", COLLIDING_OBJECT_TYPE.VEHICLE},
        {"Obstacle", COLLIDING_OBJECT_TYPE.OBSTACLE}
    };

	#region PUBLIC_MEMBERS
	public GameObject _locator;		
    public enum AI_SENSOR_TYPE
    {
        FRONT_LEFT,
        FRONT_RIGHT,
        CENTER_LEFT,
        CENTER_RIGHT
    }

    public enum COLLIDING_OBJECT_TYPE
    {
        NONE,
        MISC,
        TRAFFIC,
        BUILDING,
        VEHICLE,
        OBSTACLE
    }
	#endregion	// PUBLIC_MEMBERS
    #region INTERNAL_MEMBERS
    #region CONSTANTS
    /// <summary>
    /// The sweep starts at -1 degree; the live angle runs from here up to this value plus
    /// _raycastAngleVariation.
    /// </summary>
    private float RAYCAST_ORIG_ANGLE = -1.0f;
    /// <summary>
    /// Fraction of the sweep covered per staggered update; at 0.3 the sweep reaches its far end in
    /// four steps.
    /// </summary>
    private float RAYCAST_ANGLE_PERC_CHANGE_AMOUNT = 0.300f;
    #endregion  // CONSTANTS

	#region MEMBERS
    private AiSensor.AI_SENSOR_TYPE _sensorType;
    private int _raycastLayerMask;	
    /// <summary>
    /// False by default, so the sensor does nothing until Enabled is set.
    /// </summary>
    private bool _enabled;

    public class RaycastInfo
    {
        public RaycastHit _racycastHit;
        public bool _colliding;
        public COLLIDING_OBJECT_TYPE _collidingObjectType;
    }

    public float _raycastDistance = 10.0f;
    /// <summary>
    /// Multiplier on _raycastDistance set by AiRubberBand; 1 means full range.
    /// </summary>
    public float _rubberBandRaycastDistanceModifier = 1.0f;

    /// <summary>
    /// Width of the sweep in degrees.
    /// </summary>
    public float _raycastAngleVariation = 8.0f;
    private float _currentRaycastAngle;
    /// <summary>
    /// Position in the sweep from 0 to 1, bouncing between the two ends.
    /// </summary>
    private float _raycastChangePerc;
    private List<RaycastInfo> _raycasts = new List<RaycastInfo>();
    private bool _increasingAngle = true;
	#endregion
    #endregion  // INTERNAL_MEMBERS
	
    #region PROPERTY_ACCESSORS
    public AiSensor.AI_SENSOR_TYPE SensorType
    {
        get { return _sensorType; }
    }

    public bool Enabled
    {
        set { _enabled = value; }
        get { return _enabled; }
    }

    public bool Colliding
    {
        get
        {
            for (int i = 0; i < _raycasts.Count; i++)
            {
                if (_raycasts[i]._colliding)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// With no types passed this is the same as Colliding; otherwise it is true when any hitting
    /// ray's type is in the list.
    /// </summary>
    public bool IsCollidingWith(params COLLIDING_OBJECT_TYPE[] collidingObjTypes)
    {
        int numCollidingObjectTypes = collidingObjTypes.Length;
        if (numCollidingObjectTypes == 0)
        {
            return Colliding;
        }

        for (int i = 0; i < numCollidingObjectTypes; i++)
        {
            for (int j = 0; j < _raycasts.Count; j++)
            {
                if (_raycasts[j]._colliding &&
                    _raycasts[j]._collidingObjectType == collidingObjTypes[i])
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool EdgeColliding
    {
        get
        {
            if (_raycasts.Count == 1)
            {
                // With one ray, the sensor counts as edge colliding when the sweep is in its outer
                // fifth. With the default variation of 8, that means an angle of 5.4 degrees or
                // more. The ray must also be hitting something.
                return (_raycasts[0]._colliding && _currentRaycastAngle >= (_raycastAngleVariation * 0.8f) + RAYCAST_ORIG_ANGLE);
            }
            else
            {
                // Reached when the ray count is not one, which includes center sensors with no
                // rays; those fall through to false. Front sensors here need rays 0 and 1 clear
                // and ray 2 hitting.
                switch (_sensorType)
                {
                    case AI_SENSOR_TYPE.FRONT_LEFT:
                    case AI_SENSOR_TYPE.FRONT_RIGHT:
                        return (!_raycasts[0]._colliding && !_raycasts[1]._colliding && _raycasts[2]._colliding);
                }
            }
            return false;
        }
    }

    public float DistanceToCollider
    {
        get
        {
            // Smallest hit distance among hitting rays; 0 means nothing was hit.
            float distance = 0.0f;
            for (int i = 0; i < _raycasts.Count; i++)
            {
                if (_raycasts[i]._colliding)
                {
                    if (distance == 0.0f || _raycasts[i]._racycastHit.distance < distance)
                    {
                        distance = _raycasts[i]._racycastHit.distance;
                    }
                }
            }
            return distance;
        }
    }

    public GameObject ClosestCollidingObject
    {
        get
        {
            bool foundCollider = false;
            RaycastHit hit = new RaycastHit();

            for (int i = 0; i < _raycasts.Count; i++)
            {
                // The first hitting ray is taken, then any later ray that is closer replaces it.
                if (!foundCollider && _raycasts[i]._colliding ||
                    _raycasts[i]._colliding && _raycasts[i]._racycastHit.distance < hit.distance)
                {
                    hit = _raycasts[i]._racycastHit;
                    foundCollider = true;
                }
            }

            // With no hit the default RaycastHit keeps a null transform, so null is returned.
            if (hit.transform != null)
            {
                return ((foundCollider) ? hit.transform.gameObject : null);
            }
            return null; 
        }
    }

    public GameObject GetClosestCollidingObject(COLLIDING_OBJECT_TYPE collidingObjType)
    {
        bool foundCollider = false;
        RaycastHit hit = new RaycastHit();

        for (int i = 0; i < _raycasts.Count; i++)
        {
            // Same search as ClosestCollidingObject, limited to rays whose stored type matches; a
            // ray that missed has type NONE.
            if (_raycasts[i]._collidingObjectType == collidingObjType)
            {
                if (!foundCollider && _raycasts[i]._colliding ||
                    _raycasts[i]._colliding && _raycasts[i]._racycastHit.distance < hit.distance)
                {
                    hit = _raycasts[i]._racycastHit;
                    foundCollider = true;
                }
            }
        }

        if (hit.transform != null)
        {
            return ((foundCollider) ? hit.transform.gameObject : null);
        }
        return null;
    }

    public List<GameObject> CollidingObjects
    {
        get
        {
            // A new list on each read, holding the hit collider's object for each hitting ray.
            List<GameObject> objectList = new List<GameObject>();
            for (int i = 0; i < _raycasts.Count; i++)
            {
                if (_raycasts[i]._colliding)
                {
                    objectList.Add(_raycasts[i]._racycastHit.collider.gameObject);
                }
            }
            return objectList;
        }
    }	
	#endregion	// PROPERTY_ACCESSORS
    
	#region INTERFACE_METHODS

	public void Initialize(GameObject locator, AI_SENSOR_TYPE sensorType)
	{
        // Only the traffic, environment and vehicle layers are hit.
        _raycastLayerMask = UnityLayerHelper.GetLayerMask(new string[] { "traffic", "environment", "vehicle" });
        _locator = locator;
        _sensorType = sensorType;
        // Only front sensors get a ray; center sensors keep an empty list, so every query reports
        // no hit for them.
        switch (_sensorType)
        {
            case AI_SENSOR_TYPE.FRONT_LEFT:
            case AI_SENSOR_TYPE.FRONT_RIGHT:
                _raycasts.Add(new RaycastInfo());
                break;
        }
	}
	#endregion	// INTERFACE_METHODS
		
	#region MONOBEHAVIOUR_METHODS
	
    /// <summary>
    /// Update scheduling is handed to the base class; StaggeredLateUpdate is empty.
    /// </summary>
    public AiSensor() : base(eFrameUpdate.Skip1Frame, eFrameLateUpdate.Never, eStartFrameOffset.Offset1Frame) { }
	#endregion	// MONOBEHAVIOUR_METHODS

    #region STAGGERED_METHODS
    protected override void StaggeredUpdate(float deltaTime)
    {       
        if (!_enabled || _locator == null)
        {
            return;
        }

        UpdateRaycastAngle();
        
        FireRaycasts();
    }

    protected override void StaggeredLateUpdate(float deltaTime) { }
    #endregion
	#region INTERNAL_METHODS
    private void UpdateRaycastAngle()
    {
        // The angle uses the fraction from before this step. Starting at 0 and rising, the default
        // values give angles -1, 1.4, 3.8, 6.2, 7, 4.6, 2.2, -0.2, -1, as the fraction clamps at 1
        // and at 0 and reverses.
        _currentRaycastAngle = RAYCAST_ORIG_ANGLE + (_raycastChangePerc * _raycastAngleVariation);
        if (_increasingAngle)
        {
            _raycastChangePerc += RAYCAST_ANGLE_PERC_CHANGE_AMOUNT;
            if (_raycastChangePerc > 1.0f)
            {
                _raycastChangePerc = 1.0f;
                _increasingAngle = false;
            }
        }
        else
        {
            _raycastChangePerc -= RAYCAST_ANGLE_PERC_CHANGE_AMOUNT;
            if (_raycastChangePerc < 0.0f)
            {
                _raycastChangePerc = 0.0f;
                _increasingAngle = true;
            }
        }

    }

    private void FireRaycasts()
    {
        switch (_sensorType)
        {
            // Right and left sensors turn the body's forward direction by mirrored angles about
            // world up. In Unity a positive angle turns to the right, so at the defaults each ray
            // sweeps from 1 degree inward to 7 degrees outward, cast from the locator.
            case AI_SENSOR_TYPE.FRONT_RIGHT:
                FireOneShot((Quaternion.AngleAxis((float)_currentRaycastAngle, Vector3.up) * transform.TransformDirection(Vector3.forward)), _raycastDistance * _rubberBandRaycastDistanceModifier, 0);
                break;
            case AI_SENSOR_TYPE.FRONT_LEFT:
                FireOneShot((Quaternion.AngleAxis(-_currentRaycastAngle, Vector3.up) * transform.TransformDirection(Vector3.forward)), _raycastDistance * _rubberBandRaycastDistanceModifier, 0);
                break;
        }
    }

    private void FireOneShot(Vector3 direction, float raycastDistance, int raycastIndex)
    {
        // State is cleared first, so a skipped or missed shot leaves the ray reporting no hit.
        _raycasts[raycastIndex]._colliding = false;
        _raycasts[raycastIndex]._collidingObjectType = AiSensor.COLLIDING_OBJECT_TYPE.NONE;
        Color rayColor = Color.green;

        // A zero or negative length, as when the modifier is 0, skips the cast.
        if (raycastDistance <= 0.0f)
        {
            return;
        }
        
        if (Physics.Raycast(_locator.transform.position,
                               direction,
                               out _raycasts[raycastIndex]._racycastHit,
                               raycastDistance,
                               _raycastLayerMask))
        {   
            _raycasts[raycastIndex]._colliding = true;
            // A tag missing from the dictionary throws on lookup and is caught here, classing the
            // object as MISC.
            try
            {
                _raycasts[raycastIndex]._collidingObjectType = TagToCollidingObjectType[_raycasts[raycastIndex]._racycastHit.transform.tag];
            }
            catch
            {
                _raycasts[raycastIndex]._collidingObjectType = COLLIDING_OBJECT_TYPE.MISC;
            } 
            rayColor = Color.red;
        }
        // The debug line spans the full cast length whether or not something was hit, red on a hit
        // and green otherwise.
        Debug.DrawLine(_locator.transform.position, _locator.transform.position +  (direction * raycastDistance), rayColor);
    }
	#endregion	// INTERNAL_METHODS
}
