/*
 * Tracks the opponent's health in a chase race, where the player beats the AI car by hitting it.
 * One instance sits on each car. In Start the AI instance links itself and the player's instance
 * to each other; the AI listens for traffic hits and the player listens for contact with the
 * opponent. The player's handlers work out damage from hit direction, impact speed and tuning
 * values, then call TakeDamage on the AI instance. TakeDamage updates the HUD health bar and, at
 * zero, plays a win sequence and moves both drivers into separate lanes.
 */
using SOLTALIX.Rendering;
using EB.Sequence;
using UnityEngine;

public class ChaseModeController : MonoBehaviour
{
	/// <summary>
	/// Side a hit came from; it picks both the damage multiplier and which win sequence plays.
	/// </summary>
	public enum CollisionDirection
	{
		ABOVE = 0,
		BELOW,
		FRONT,
		BEHIND,
		LEFT,
		RIGHT
	};
	
	private CollisionController _collisionController;
        
	private ChaseModeController _opponentChaseModeController;
    private AiDriver _aiDriver;
    private AiRubberBand _aiRubberBand;
	CarMisc _carMisc;
	
	/// <summary>
	/// When true, the next impact handled by OnCollideWithOpponentCar deals all remaining hit
	/// points.
	/// </summary>
	private bool _winOnNextCollision;
	
    public bool WinOnNextCollision
    {
        set
        {
            _winOnNextCollision = value;
        }
    }

    public bool PrintCollisionInfo = false;
	
	private HudUI _hudUI;
	
	/// <summary>
	/// Current and starting health; their ratio drives the HUD fill, and TakeDamage ignores every
	/// hit once _hitPoints reaches zero.
	/// </summary>
	float _hitPoints;
	float _totalHitPoints;
	bool _isAI;
	
	public float HitPoints
	{
		get { return _hitPoints; }
	}
	
	/// <summary>
	/// Kept between calls so OnCollisionStayWithOpponentCar can reuse the direction of the latest
	/// impact; before any impact it is BEHIND.
	/// </summary>
	CollisionDirection _lastCollisionDirection = CollisionDirection.BEHIND;
	
	void Start()
	{
		_collisionController = gameObject.GetComponent<CollisionController>();
        _aiDriver = gameObject.GetComponent<AiDriver>();
        _aiRubberBand = gameObject.GetComponent<AiRubberBand>();

		// The AI car makes the link in both directions: it reads the player's controller from
		// RaceManager and points that controller back at itself, so the player's handlers can
		// reach the AI's health. The player side only wires its events.
		if(transform.root.CompareTag("AI"))
		{
			_isAI = true;
			_opponentChaseModeController = RaceManager.Instance.PlayerRacerInfo._chaseModeController;
			_opponentChaseModeController._opponentChaseModeController = this;
				
			_collisionController.OnCollideWithTrafficCar += OnCollideWithTrafficCar;
		}
		else
		{
			_collisionController.OnCollideWithOpponentCar += OnCollideWithOpponentCar;
			_collisionController.OnCollisionStayWithOpponentCar += OnCollisionStayWithOpponentCar;

			_carMisc = RaceManager.Instance.LocalPlayerCarEngine.CarMisc;
		}
		
		// Both cars start from the race's opponent health; a zero value means it was not
		// configured, so 100 is used to keep the race winnable.
		_hitPoints = RaceManager.Instance.RaceData.OpponentHealth;
		
		_totalHitPoints = _hitPoints;
		
		if (_hitPoints == 0)
		{
			EB.Debug.LogError("Opponent Health must be set for current race! RaceID: " + RaceManager.Instance.RaceData.RaceID + " --- Setting health to 100 to keep game playable!!!");
			_hitPoints = 100;
			_totalHitPoints = 100;
		}
	}
	
	/// <summary>
	/// Unsubscribes the handlers added in Start so the collision controller keeps no callbacks into
	/// a destroyed component.
	/// </summary>
	void OnDestroy()
	{
		if (_collisionController != null)
		{
			_collisionController.OnCollideWithOpponentCar -= OnCollideWithOpponentCar;
			_collisionController.OnCollisionStayWithOpponentCar -= OnCollisionStayWithOpponentCar;
			if (_isAI)
			{
				_collisionController.OnCollideWithTrafficCar -= OnCollideWithTrafficCar;
			}
		}
	}
	
	void OnCollideWithTrafficCar(Vector3 position, GameObject go)
	{
        // Traffic car's position in this car's local space. A y beyond ±1 counts as above or
        // below, then a z beyond ±3 as front or behind, and anything else is a side hit split by
        // the sign of x. The vertical test wins, so a car at (0, 2, 5) counts as ABOVE.
        Vector3 relativePosition = transform.InverseTransformPoint(go.transform.position);
		float positionMultiplier = 1;

        if (relativePosition.y > 1) // From Above
		{
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_ABOVE_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.ABOVE;
			
			if (PrintCollisionInfo)
			{
				EB.Debug.Log("HIT FROM ABOVE BY TRAFFIC!");
			}
        }
        else if (relativePosition.y < -1) // From Below
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_BELOW_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.BELOW;
			
			if (PrintCollisionInfo)
			{
				EB.Debug.Log("HIT FROM BELOW BY TRAFFIC!");
			}
        }
        else if (relativePosition.z > 3) // From Front
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_FRONT_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.FRONT;
			
			if (PrintCollisionInfo)
			{
				EB.Debug.Log("HIT FROM FRONT BY TRAFFIC!");
			}
        }
        else if (relativePosition.z < -3) // From Behind
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_BEHIND_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.BEHIND;
			if (PrintCollisionInfo)
			{
				EB.Debug.Log("HIT FROM BEHIND BY TRAFFIC!");
			}
        }
        else // From the Side
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_SIDE_DAMAGE_MULTIPLIER;

            if (relativePosition.x < 0) // left
            {
				_lastCollisionDirection = CollisionDirection.LEFT;
            	if (PrintCollisionInfo)
				{
                	EB.Debug.Log("HIT FROM LEFT BY TRAFFIC!");
				}
            }
            else // right
            {
				_lastCollisionDirection = CollisionDirection.RIGHT;
            	if (PrintCollisionInfo)
				{
                	EB.Debug.Log("HIT FROM RIGHT BY TRAFFIC!");
				}
            }
		
        }

        // Traffic hits pass canKill false, so they can lower health but never finish the opponent.
        TakeDamage(GameplayTuning.Instance.TAKEDOWN_TRAFFIC_COLLISION_DAMAGE * positionMultiplier, _lastCollisionDirection, false);
    }
	
	void TakeDamage(float damage, CollisionDirection cd, bool canKill = true)
	{
		if (HitPoints <= 0)
		{
			return;
		}

		if (damage > 0 && PrintCollisionInfo)
		{
    		EB.Debug.Log("Opponent Taking damage: " + damage);
		}

        //Make sure if canKill == false, that the value doesn't go below zero while checking
		if (canKill || (!canKill && (_hitPoints - damage > 0)))
		{
			_hitPoints -= damage;
		}  

		// The HUD window is looked up lazily and cached once found, since it may not exist when
		// damage first happens.
		if (_hudUI == null)
		{
			WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "HudUI");
			if (windowInfo != null)
			{
				GameObject hudUIGameObj = windowInfo.screenObject;
				if (hudUIGameObj != null)
				{
					_hudUI = hudUIGameObj.GetComponent<HudUI>();
				}
			}
		}
		
		if (_hudUI != null)
		{
			// Clamp01 keeps the bar in range when a killing hit drives health negative; for
			// example, -5 of 100 shows as empty.
			_hudUI.UpdateHealthBarFill(Mathf.Clamp01(_hitPoints / _totalHitPoints));
		}
		
		if (_hitPoints <= 0)
		{
            switch (cd)
            {
                case CollisionDirection.ABOVE:
                    EB.Sequence.Component.Activate(null, "OnChaseModeWin_Above", typeof(SequenceEvent_GameEvent));
                    break;
                case CollisionDirection.BEHIND:
                    EB.Sequence.Component.Activate(null, "OnChaseModeWin_Behind", typeof(SequenceEvent_GameEvent));
                    break;
                case CollisionDirection.BELOW:
                    EB.Sequence.Component.Activate(null, "OnChaseModeWin_Below", typeof(SequenceEvent_GameEvent));
                    break;
                case CollisionDirection.FRONT:
                    EB.Sequence.Component.Activate(null, "OnChaseModeWin_Front", typeof(SequenceEvent_GameEvent));
                    break;
                case CollisionDirection.LEFT:
                    EB.Sequence.Component.Activate(null, "OnChaseModeWin_Left", typeof(SequenceEvent_GameEvent));
                    break;
                case CollisionDirection.RIGHT:
                    EB.Sequence.Component.Activate(null, "OnChaseModeWin_Right", typeof(SequenceEvent_GameEvent));
                    break;
            }

            // After a win the two cars are placed in separate lanes. If either driver is not a
            // CollisionControlledAiDriver, the win sequence has already fired but lanes and the
            // collision controller are left as they were.
            CollisionControlledAiDriver opponentAiDriver = _aiDriver as CollisionControlledAiDriver;
            if (opponentAiDriver == null)
            {
                return;
            }

            opponentAiDriver.SetCurrentLane(opponentAiDriver.GetClosestLane());

            CollisionControlledAiDriver playerAiDriver = RaceManager.Instance.LocalAiDriver as CollisionControlledAiDriver;
            if (playerAiDriver == null)
            {
                return;
            }
            playerAiDriver.SetCurrentLane(playerAiDriver.GetClosestLane());

            // When both share a lane, the player moves next to the opponent. At an edge lane it
            // moves inward; otherwise it goes to the side it was already on. With four lanes and
            // both cars in lane 3, the player goes to lane 2.
            if (opponentAiDriver.CurrentLane == playerAiDriver.CurrentLane)
            {
                if (opponentAiDriver.CurrentLane == 0) //Opponent is on the left lane
                {
                    playerAiDriver.SetCurrentLane(1);
                }
                else if (opponentAiDriver.CurrentLane == opponentAiDriver.CurrentAiSpline.Lanes.Length - 1) //Opponent is on the right lane
                {
                    playerAiDriver.SetCurrentLane(opponentAiDriver.CurrentAiSpline.Lanes.Length - 2);
                }
                else
                {
                    Vector3 relativePlayerPos = opponentAiDriver.transform.InverseTransformPoint(playerAiDriver.transform.position);
                    
                    if (relativePlayerPos.x < 0) // left
                    {
                        playerAiDriver.SetCurrentLane(opponentAiDriver.CurrentLane - 1);
                    }
                    else // right
                    {
                        playerAiDriver.SetCurrentLane(opponentAiDriver.CurrentLane + 1);
                    }
                }
            }

            EBRenderSettingsBase renderSettings = EBRenderSettingsManager.Instance.GetCurrentRenderSettings() as EBRenderSettingsBase;
            if (renderSettings != null && renderSettings.RenderSetting == EBWorldPainterData.eRENDER_SETTING.Chase) //Chase Camera
            {
                // With the chase camera, a player on an edge lane is moved inward and the opponent
                // is placed one lane further inward. With five lanes and the player on lane 4, the
                // player goes to 3 and the opponent to 2. This overrides the opponent lane chosen
                // above.
                int laneCount = playerAiDriver.CurrentAiSpline.Lanes.Length;

                if (playerAiDriver.CurrentLane == 0) //Player is on the left lane
                {
                    playerAiDriver.SetCurrentLane(1);
                    opponentAiDriver.SetCurrentLane(2);
                }
                else if (playerAiDriver.CurrentLane == laneCount - 1) //Player is on the right lane
                {
                    playerAiDriver.SetCurrentLane(laneCount - 2);
                    opponentAiDriver.SetCurrentLane(laneCount - 3);
                }
            }
            

            opponentAiDriver.SetChaseModeWinSpeedAndSplineTime();
            playerAiDriver.SetChaseModeWinSpeedAndSplineTime();

            _collisionController.IsActive = false;
		}
	}
	
	void OnCollisionStayWithOpponentCar(Vector3 position, Vector3 relativeVelocity, GameObject opponentCar)
	{
		// Runs on every frame of contact, so damage is scaled by deltaTime: a MaxDamageToDeal of
		// 50, a multiplier of 0.2 and a 0.02 s frame deal 0.2 points.
		float timedDamage = _carMisc.MaxDamageToDeal * GameplayTuning.Instance.COLLISION_STAY_DAMAGE_MULTIPLIER * Time.deltaTime;
		
		// Contact damage never finishes the opponent: once it would reach zero, the opponent's
		// collision controller is flagged to knock back instead.
		if(_opponentChaseModeController._hitPoints <= timedDamage)
		{
			_opponentChaseModeController._collisionController._shouldKnockBack = true;
		}
		else
		{
			_opponentChaseModeController.TakeDamage(timedDamage, _lastCollisionDirection);
		}
	}
	
	void OnCollideWithOpponentCar(Vector3 position, GameObject opponentCar, Vector3 relativeVelocity)
	{
        // Needs the opponent's engine, NOS, torque and AI driver from RaceManager; if any of them
        // is missing, the hit is ignored entirely.
        if (RaceManager.Instance.OpponentCarEngine == null ||
            RaceManager.Instance.OpponentCarEngine.CarNOS == null ||
            RaceManager.Instance.OpponentCarEngine.CarTorque == null ||
            RaceManager.Instance.OpponentAiDriver == null)
        {
            return;
        }

        // Player's position in the opponent's local space, sorted with the same thresholds as
        // traffic hits.
        Vector3 relativePosition = _opponentChaseModeController.transform.InverseTransformPoint(transform.position);
        // Maps impact speed linearly between the two tuning speeds. With a minimum of 10 and a
        // maximum of 30, a relative speed of 20 gives 0.5; speeds at or below 10 give 0 and speeds
        // at or above 30 give 1.
        float speedMultiplier = Mathf.Clamp01((relativeVelocity.magnitude - GameplayTuning.Instance.SPEED_FOR_MINIMUM_DAMAGE) / (GameplayTuning.Instance.SPEED_FOR_MAXIMUM_DAMAGE - GameplayTuning.Instance.SPEED_FOR_MINIMUM_DAMAGE));
        float positionMultiplier = 1;

        if (relativePosition.y > 1) // From Above
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_ABOVE_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.ABOVE;
			if (PrintCollisionInfo)
			{
                EB.Debug.Log("HIT FROM ABOVE!"); 
			}
        }
        else if (relativePosition.y < -1) // From Below
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_BELOW_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.BELOW;
			if (PrintCollisionInfo)
			{
                EB.Debug.Log("HIT FROM BELOW!");
			}
        }
        else if (relativePosition.z > 3) // From Front
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_FRONT_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.FRONT;
			if (PrintCollisionInfo)
			{
                EB.Debug.Log("HIT FROM FRONT!");
			}
        }
        else if (relativePosition.z < -3) // From Behind
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_BEHIND_DAMAGE_MULTIPLIER;
		    _lastCollisionDirection = CollisionDirection.BEHIND;
			if (PrintCollisionInfo)
			{
                EB.Debug.Log("HIT FROM BEHIND!");
			}
        }
        else // From the Side
        {
            positionMultiplier = GameplayTuning.Instance.HIT_FROM_SIDE_DAMAGE_MULTIPLIER;

            if (relativePosition.x < 0) // left
            {
				_lastCollisionDirection = CollisionDirection.LEFT;
                if (PrintCollisionInfo)
				{
                	EB.Debug.Log("HIT FROM LEFT!");
				}
            }
            else // right
            {
				_lastCollisionDirection = CollisionDirection.RIGHT;
            	if (PrintCollisionInfo)
				{
                	EB.Debug.Log("HIT FROM RIGHT!"); 
				}
            }
		
        }

        // Every hit gives the opponent a boost sized from its maximum torque and moves it to a
        // random lane; the integer Random.Range excludes its upper bound, so only existing lane
        // indices are picked.
        RaceManager.Instance.OpponentCarEngine.CarNOS.ApplyBoost(GameplayTuning.Instance.TAKEDOWN_OPPONENT_BOOST_DURATION, RaceManager.Instance.OpponentCarEngine.CarTorque.MaxTorqueInFtLb*GameplayTuning.Instance.TAKEDOWN_OPPONENT_BOOST_PERCENT, false);
        RaceManager.Instance.OpponentAiDriver.SetCurrentLane(Random.Range(0, RaceManager.Instance.OpponentAiDriver.CurrentAiSpline.Lanes.Length));

        if (PrintCollisionInfo)
        {
            EB.Debug.Log("Relative Position: " + relativePosition + " --- Speed: " + relativeVelocity.magnitude + " --- Speed Damage Multiplier: " + speedMultiplier + " --- Position Damage Multiplier: " + positionMultiplier + " --- Collision Direction: " + _lastCollisionDirection);
        }
		
        // Passing the full remaining hit points, with canKill left true, finishes the opponent on
        // this hit.
        if (_winOnNextCollision)
        {
            _opponentChaseModeController.TakeDamage(_opponentChaseModeController.HitPoints, _lastCollisionDirection);
        }
        else
        {
            // Regular damage is the car's maximum damage scaled by direction and speed, so a hit
            // at or below the minimum speed deals zero.
            _opponentChaseModeController.TakeDamage(_carMisc.MaxDamageToDeal * positionMultiplier * speedMultiplier, _lastCollisionDirection);
        }
	}

}
