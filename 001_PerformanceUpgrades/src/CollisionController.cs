/*
 * Works out whether the car is grounded, jumping or airborne, reports its collisions with other
 * cars and the environment through events, and adds extra forces and steering while the car is in
 * the air or touching another car. Update changes the ground and jump state from CarEngine's
 * ground flags and a 0.75 s jump timer that SetJumping starts. Touching anything on the vehicle
 * layer turns on a 0.5 s colliding state. That state skips the airborne down force in Update,
 * turns the car toward the AI spline, and lets FixedUpdate push it down. For AI cars, long contact
 * with an opponent arms a knock-back that makes the AI drivers change lanes.
 */
using UnityEngine;
using EB.Sequence;

/// <summary>
/// Handles collisions between the car and stuff in the world
/// In particular, dealing with jumps
/// </summary>

public class CollisionController : MonoBehaviour
{
    #region variables
    private bool _jumping = false;
    /// <summary>
    /// The car's y position, stored each frame while it is grounded and not jumping, so it keeps
    /// its last road value while the car is in the air.
    /// </summary>
    private float _maxHeight;

    private CarEngine _carEngine;
    /// <summary>
    /// Set to 0.75 s by SetJumping and counted down in Update; touching the ground only ends a jump
    /// once it reaches zero.
    /// </summary>
    private float _jumpTimer;
    private int _environmentLayer;
    private int _groundLayer;
    private int _vehicleLayer;
    private CollisionControlledAiDriver _aiDriver;
    private CarVisuals _carVisuals;
    private Quaternion flatRotation;
    private bool _grounded = true;

    /// <summary>
    /// Velocity saved at the end of each Update, so on the landing frame the vertical speed comes
    /// from the frame before ground contact was seen.
    /// </summary>
    private Vector3 lastVelocity = Vector3.zero;

    public bool _showGUIControls = false;
    [HideInInspector]
    public bool _applyJumpingDownForce = true;
    [HideInInspector]
    public float _jumpingDownForce = 35.0f;
    public float torqueToApply = 7500000;

    [HideInInspector]
    public float _carResetTime;
    [HideInInspector]
    public float _opponentCarResetTime;
    private float _knockBackTimer = 0.0f;
    private float _timeSinceLastCollision = 0.0f;
    private bool _updateKnockBackTimer = false;
    /// <summary>
    /// Armed by CheckKnockBackTimer after long contact, and used up by the next stay contact in
    /// UpdateKnockBackTimer.
    /// </summary>
    public bool _shouldKnockBack = false;
    private float _justLandedTimer = 0.0f;
    private bool _justLanded = false;
    private bool _updateJustLandedTimer = false;
    /// <summary>
    /// Stays true unless Start finds the root tagged Player.
    /// </summary>
    private bool _isAi = true;
    private bool _isActive = true;

    public event EB.Action<Vector3, GameObject, Vector3> OnCollideWithOpponentCar;
    public event EB.Action<Vector3, Vector3, GameObject> OnCollisionStayWithOpponentCar;
    public event EB.Action<Vector3, GameObject> OnCollideWithTrafficCar;
    public event EB.Action<Vector3, Vector3, GameObject> OnCollideWithEnvironment;
    public event EB.Action<Vector3, Vector3, GameObject> OnCollisionStayWithEnvironment;
    public event EB.Action<float, GameObject> OnCarLanded;

    private bool _collidingWithOpponent = false;
    /// <summary>
    /// Set back to 0.5 on every frame of vehicle-layer contact, including traffic, so the colliding
    /// state lasts 0.5 s after the last contact.
    /// </summary>
    private float _collidingWithOpponentTimer = 0.0f;
    #endregion

    #region properties
    /// <summary>
    /// False stops all work in both Update and FixedUpdate.
    /// </summary>
    public bool IsActive
    {
        set { _isActive = value; }
        get { return _isActive; }
    }

    /// <summary>
    /// Gets the y-value for the road at the position of the car
    /// </summary>
    public float RoadHeight
    {
        get { return _maxHeight; }
    }

    /// <summary>
    /// Once false, this only goes back to true when the car touches ground after the jump timer has
    /// run out.
    /// </summary>
    public bool Grounded
    {
        get { return _grounded; }
    }

    public bool Jumping
    {
        get { return _jumping; }
    }

    public bool JustLanded
    {
        get { return _justLanded; }
    }
    #endregion

    #region public interface
    private void Start()
    {
        _carEngine = this.gameObject.GetComponent<CarEngine>();
        _aiDriver = this.gameObject.GetComponent<CollisionControlledAiDriver>();
        _carVisuals = this.gameObject.GetComponent<CarVisuals>();
        // Layer indices, compared directly with the colliding object's layer.
        _environmentLayer = LayerMask.NameToLayer("environment");
        _vehicleLayer = LayerMask.NameToLayer("vehicle");
        _groundLayer = UnityLayerHelper.GetLayerMask(new string[] { "ground", "environment" });

        if (transform.root.CompareTag("Player"))
        {
            _isAi = false;
        }
    }

    /// <summary>
    /// Only roots tagged AI or Player count as opponents, but any vehicle-layer contact refreshes
    /// the colliding state.
    /// </summary>
    private void OnCollisionStay(Collision col)
    {
        var otherLayer = col.gameObject.layer;

        if (otherLayer == _vehicleLayer)
        {
            if (col.transform.root.CompareTag("AI") || col.transform.root.CompareTag("Player"))
            {
                if (OnCollisionStayWithOpponentCar != null && col.contacts.Length > 0)
                {
                    OnCollisionStayWithOpponentCar(col.contacts[0].point, col.contacts[0].normal, col.gameObject);
                }

                if (_isAi)
                {
                    UpdateKnockBackTimer();
                }
            }

            _collidingWithOpponent = true;
            _collidingWithOpponentTimer = 0.5f;
        }
        else if (otherLayer == _environmentLayer)
        {
            if (OnCollisionStayWithEnvironment != null && col.contacts.Length > 0)
            {
                // Unlike the enter event, which passes the object that was hit, this passes this
                // car's own object.
                OnCollisionStayWithEnvironment(col.contacts[0].point, col.contacts[0].normal, gameObject);
            }
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        var otherLayer = col.gameObject.layer;

        if (otherLayer == _vehicleLayer)
        {
            if (col.transform.root.CompareTag("AI") || col.transform.root.CompareTag("Player"))
            {
                if (OnCollideWithOpponentCar != null && col.contacts.Length > 0)
                {
                    OnCollideWithOpponentCar(col.contacts[0].point, col.gameObject, col.relativeVelocity);
                    
                    // The crash count sits inside the subscriber check, so it only rises when a
                    // handler is attached.
                    if (!_isAi && RaceManager.Instance.LocalPlayerController != null)
                    {
                        RaceManager.Instance.LocalPlayerController.Stats.NumOpponentCrash++;
                    }
                }
            }
            else
            {
                // Any vehicle-layer object whose root is tagged neither AI nor Player is treated
                // as traffic.
                if (OnCollideWithTrafficCar != null && col.contacts.Length > 0)
                {
                    OnCollideWithTrafficCar(col.contacts[0].point, gameObject);
                }
            }

            _collidingWithOpponent = true;
            _collidingWithOpponentTimer = 0.5f;
        }
        else if (otherLayer == _environmentLayer)
        {
            if (OnCollideWithEnvironment != null && col.contacts.Length > 0)
            {
                OnCollideWithEnvironment(col.contacts[0].point, col.contacts[0].normal, col.gameObject);
                
                if (!_isAi && RaceManager.Instance.LocalPlayerController != null)
                {
                    RaceManager.Instance.LocalPlayerController.Stats.NumEnvironmentCrash++;
                }      
            }
        }
    }

    /// <summary>
    /// Order matters: colliding timer, ground state, jump timer countdown, landing timer, forces,
    /// then the velocity snapshot that the next frame's landing check reads.
    /// </summary>
    private void Update()
    {
        if (!_isActive || RaceManager.Instance.RaceNotStarted)
            return;

        if (_carEngine == null)
        {
            return;
        }

        if (_collidingWithOpponent)
        {
            _collidingWithOpponentTimer -= Time.deltaTime;

            KeepCarsSafeAfterCollision();

            if (_collidingWithOpponentTimer <= 0.0f)
            {
                _collidingWithOpponentTimer = 0.0f;
                _collidingWithOpponent = false;
            }
        }

        if (_grounded)
        {
            // The car is only marked airborne while the camera manager is in control.
            if (!_carEngine.CarGrounded && RaceManager.Instance.CameraManager.IsInControl)
            {
                _grounded = false;
            }
            else if (_jumping)
            {
                // A jump whose timer runs out without the car ever leaving the ground just ends
                // here.
                if (_jumpTimer <= 0.0f)
                {
                    _jumping = false;
                }
            }
        }
        else
        {
            if (_carEngine.CarTouchingGround)
            {
                var v = lastVelocity.y;

                // A real landing. For example, if lastVelocity.y was -12 the event gets -12, and
                // JustLanded starts its countdown.
                if (_jumpTimer <= 0.0f)
                {
                    if (_jumping)
                    {
                        if (OnCarLanded != null)
                        {
                            OnCarLanded(v, gameObject);
                        }

                        _justLanded = true;
                        _updateJustLandedTimer = true;
                    }

                    _grounded = true;
                    _jumping = false;
                }
                else
                {
                    // Touching ground while the jump timer is still running, after
                    // SetJumping(false): this reports half the vertical speed (for example -8
                    // becomes -4), and the car stays airborne, so this can fire on several frames
                    // in a row.
                    if (!_jumping && OnCarLanded != null)
                    {
                        OnCarLanded(v * 0.5f, gameObject);
                    }
                }
            }
            else
            {
                // Player only, and only when the tuning value is non-zero: shows HUD jump feedback
                // and adds to air time on every airborne frame.
                if (GameplayTuning.Instance.NITROUS_ADDITION_JUMP_PER_SECOND != 0.0f && !_isAi)
                {
                    if (RaceManager.Instance.CameraManager.IsInControl)
                    {
                        RaceManager.Instance.HudUI.SetFeedback(HudUI.FEEDBACK_CONTEXT.JUMP, HudUI.FEEDBACK_TYPE.CONTINUOUS,
                                                               GameplayTuning.Instance.NITROUS_ADDITION_JUMP_PER_SECOND, 0.1f, 0);
                    }

                    if (RaceManager.Instance.LocalPlayerController != null)
                    {
                        RaceManager.Instance.LocalPlayerController.Stats.AirTime += Time.deltaTime;
                    }
                }
            }
        }

        // The countdown runs after the state checks, so a timer that reaches zero is only acted on
        // the next frame.
        if (_jumpTimer > 0.0f)
        {
            _jumpTimer -= Time.deltaTime;
        }

        if (_updateJustLandedTimer)
        {
            _justLandedTimer += Time.deltaTime;

            // Keeps the nose from pointing down for the whole landing window.
            ConstrainAngleAfterLanding();

            if (_justLandedTimer > GameplayTuning.Instance.TIME_AFTER_LANDING_TO_SKID)
            {
                _updateJustLandedTimer = false;
                _justLanded = false;
                _justLandedTimer = 0.0f;
            }
        }

        AddDownForceAndCorrectCar();

        lastVelocity = GetComponent<Rigidbody>().velocity;

        if (_isAi)
        {
            CheckKnockBackTimer();
        }
    }

    /// <summary>
    /// Turns the car's forward a fraction 5*dt toward the spline direction each frame, about 0.083
    /// at 60 fps; relies on the CollisionControlledAiDriver cached in Start.
    /// </summary>
    private void KeepCarsSafeAfterCollision()
    {
        transform.forward = Vector3.Lerp(transform.forward, _aiDriver.ActualSplineTimeForward, Time.deltaTime * 5.0f);
    }

    /// <summary>
    /// Sets the forward vector's y to zero when the nose points down, keeping the heading; a nose
    /// pointing up is left alone.
    /// </summary>
    private void ConstrainAngleAfterLanding()
    {
        if (transform.forward.y < 0.0f)
        {
            transform.forward = new Vector3(transform.forward.x, 0.0f, transform.forward.z);
        }
    }

    /// <summary>
    /// Each force is tuning * mass * dt * 30. At 60 fps that is tuning * mass * 0.5: full jump
    /// force while falling, a percentage of it while rising, and the not-grounded force when
    /// airborne without a jump.
    /// </summary>
    private void AddDownForceAndCorrectCar()
    {
        if (_collidingWithOpponent)
        {
            return;
        }

        if (_grounded)
        {
            if (!_jumping)
            {
                _maxHeight = transform.position.y;
            }

        }
        else
        {
            if (_jumping && GetComponent<Rigidbody>().velocity.y < 0)
            {

                GetComponent<Rigidbody>().AddForce(Vector3.down * GameplayTuning.Instance.JUMPING_DOWN_FORCE * _carEngine.GetComponent<Rigidbody>().mass * Time.deltaTime * 30.0f);

            }
            else if (_jumping)
            {

                GetComponent<Rigidbody>().AddForce(Vector3.down * GameplayTuning.Instance.JUMPING_DOWN_FORCE * GameplayTuning.Instance.JUMPING_DOWN_FORCE_PERCENT_ON_WAY_UP * _carEngine.GetComponent<Rigidbody>().mass * Time.deltaTime * 30.0f);

            }

            if (!_jumping)
            {
                GetComponent<Rigidbody>().AddForce(Vector3.down * GameplayTuning.Instance.NOT_GROUNDED_DOWN_FORCE * _carEngine.GetComponent<Rigidbody>().mass * Time.deltaTime * 30.0f);
            }

            RecorrectCar();
        }
    }

    /// <summary>
    /// The reset check comes first, so a gap in contact longer than the reset time clears
    /// everything. Otherwise, contact lasting longer than TIME_UNTIL_OPPONENT_KNOCKS_BACK arms the
    /// knock-back.
    /// </summary>
    private void CheckKnockBackTimer()
    {
        if (_updateKnockBackTimer)
        {
            _knockBackTimer += Time.deltaTime;
            _timeSinceLastCollision += Time.deltaTime;

            if (_timeSinceLastCollision > GameplayTuning.Instance.TIME_UNTIL_KNOCK_BACK_TIMER_RESET)
            {
                _shouldKnockBack = false;
                _updateKnockBackTimer = false;
                _knockBackTimer = 0.0f;
                _timeSinceLastCollision = 0.0f;
            }
            else if (_knockBackTimer > GameplayTuning.Instance.TIME_UNTIL_OPPONENT_KNOCKS_BACK)
            {
                _shouldKnockBack = true;
            }
        }
    }

    /// <summary>
    /// Called on every stay frame with an opponent, for AI cars. Each call restarts the gap timer,
    /// and an armed knock-back is used up here.
    /// </summary>
    private void UpdateKnockBackTimer()
    {
        _updateKnockBackTimer = true;
        _timeSinceLastCollision = 0.0f;

        if (_shouldKnockBack)
        {
            _shouldKnockBack = false;
            _knockBackTimer = 0.0f;
            _updateKnockBackTimer = false;

            // The player car's position in this car's local space. The lanes only change when the
            // player is within 3 units ahead or behind; a negative x sends the opponent AI right
            // and the local AI left.
            Vector3 playablePlayerToAiCar = transform.InverseTransformPoint(RaceManager.Instance.PlayerCarGameObject.transform.position);

            if (Mathf.Abs(playablePlayerToAiCar.z) < 3.0f)
            {
                if (playablePlayerToAiCar.x < 0.0f)
                {
                    RaceManager.Instance.OpponentAiDriver.ChangeLaneRight();
                    RaceManager.Instance.LocalAiDriver.ChangeLaneLeft();
                }
                else
                {
                    RaceManager.Instance.OpponentAiDriver.ChangeLaneLeft();
                    RaceManager.Instance.LocalAiDriver.ChangeLaneRight();
                }
            }
        }
    }

    private void RecorrectCar()
    {
        if (!_grounded)
        {
            // Only corrects when horizontal speed is above 5. It faces the car along its velocity,
            // with the raw quaternion z component (not an Euler angle) set to zero.
            if (Vector3.Scale(new Vector3(1.0f, 0.0f, 1.0f), GetComponent<Rigidbody>().velocity).magnitude > 5.0f)
            {
                flatRotation = Quaternion.LookRotation(GetComponent<Rigidbody>().velocity);
                flatRotation[2] = 0.0f;

                if (!GetComponent<Rigidbody>().isKinematic)
                {
                    GetComponent<Rigidbody>().MoveRotation(Quaternion.Slerp(GetComponent<Rigidbody>().rotation, flatRotation, Time.deltaTime * 3.0f));
                    // Moves angular velocity a fraction dt toward keeping only its x part, which
                    // slowly damps the y and z spin.
                    GetComponent<Rigidbody>().angularVelocity = Vector3.Lerp(GetComponent<Rigidbody>().angularVelocity, Vector3.Scale(GetComponent<Rigidbody>().angularVelocity, new Vector3(1.0f, 0.0f, 0.0f)), Time.deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Allows us to artificially make the car jump (takes priority over
    /// terrain jumps even if both are occurring at the same time)
    /// </summary>
    public void SetJumping(bool isJumping, float maxHeight)
    {
        // Only the change from not jumping to jumping starts a jump; calling true again during a
        // jump does nothing.
        if (!_jumping && isJumping)
        {
            if (!_isAi)
            {
                // The 0-1 shake strength from rigidbody speed. For example, with tuning values 50
                // and 150 and a speed of 100, (100-50)/(150-50) gives 0.5; anything outside that
                // range is clamped to 0 or 1.
                float value = Mathf.Clamp01((GetComponent<Rigidbody>().velocity.magnitude - GameplayTuning.Instance.JUMP_MINIMUM_SPEED_FOR_START_JUMP_SHAKE_KMH) /
                                           (GameplayTuning.Instance.JUMP_SPEED_FOR_MAXIMUM_START_JUMP_SHAKE_KMH - GameplayTuning.Instance.JUMP_MINIMUM_SPEED_FOR_START_JUMP_SHAKE_KMH));
                SequenceEvent_GenericGameEvent.GenericGameEventTarget target = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("OnStartJump", value);
                EB.Sequence.Runtime.Event.Activate(gameObject, target, typeof(SequenceEvent_GenericGameEvent));

                if (RaceManager.Instance.LocalPlayerController != null)
                {
                    RaceManager.Instance.LocalPlayerController.Stats.NumJumps++;
                }
            }

            _jumping = true;
            _jumpTimer = 0.75f;
        }
        else if (!isJumping)
        {
            // Clears the flag but leaves the jump timer running.
            _jumping = false;
        }
    }

    private void FixedUpdate()
    {
        if (!_isActive || RaceManager.Instance.RaceNotStarted)
            return;

        // Pushes down only while in contact with a car, not jumping, more than 1 s into the
        // player's race, before the finish, and when the rigidbody is not kinematic.
        if (!_jumping && RaceManager.Instance.LocalPlayerController != null && RaceManager.Instance.LocalPlayerController.TotalRaceTime > 1.0f && !RaceManager.Instance.PlayerFinishedRace &&
            !GetComponent<Rigidbody>().isKinematic && _collidingWithOpponent)
        {
            AddDownForce();
        }
    }

    private void AddDownForce()
    {
        // A fixed 5000 downward force each physics step, not scaled by mass, unlike the airborne
        // forces.
        GetComponent<Rigidbody>().AddForce(new Vector3(0.0f, -5000.0f, 0.0f), ForceMode.Force);
    }
    #endregion
}
