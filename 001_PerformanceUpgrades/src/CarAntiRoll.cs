/*
 * Simulates an anti-roll bar between a left and a right wheel by pushing on this object's
 * Rigidbody. FixedUpdate does nothing until Initialize supplies both wheels. Each physics step it
 * measures each suspension's extension as a fraction of its travel, scales the left-right
 * difference by _antiRoll, and applies equal, opposite forces along each wheel's up axis at the
 * grounded wheels.
 */
using UnityEngine;

public class CarAntiRoll : MonoBehaviour 
{
    public float _antiRoll = 6000f;
    public float _antiRollBias = 0.05f;    
    public int _strictMode = 2; //0 - none, 1 - relative to input, 2 - relative to chassis

    private CarWheelCollider _carWheelColliderLeft;
    private CarWheelCollider _carWheelColliderRight;
    
    private float _extensionL;
    private float _extensionR;

    private float _antiRollForce;

    private CarEngine _carEngine;

    /// <summary>
    /// This needs a parent transform, because the engine is looked up among the parent's children.
    /// </summary>
    private void Start()
    {
        _carEngine = gameObject.transform.parent.GetComponentInChildren<CarEngine>();
    }

    /// <summary>
    /// The wheels and the stiffness settings are copied from the AntiRollData. Until this is
    /// called, the null check in FixedUpdate skips all work.
    /// </summary>
    public void Initialize(CarWheelCollider leftWheel, CarWheelCollider rightWheel, CarDifferential.AntiRollData antiRollData)
    {
        _carWheelColliderLeft = leftWheel;
        _carWheelColliderRight = rightWheel;

        _antiRoll = antiRollData._antiRoll;
        _antiRollBias = antiRollData._antiRollBias;
        _strictMode = antiRollData._strictMode;
    }

	private void FixedUpdate()
    {
        if (_carWheelColliderLeft == null || _carWheelColliderRight == null)
        {
            return;
        }
        // A wheel with zero suspension travel would divide by zero, so its extension keeps its
        // previous value, which starts at 0.
        if(_carWheelColliderLeft.UnityWheelCollider.suspensionDistance != 0.0f)
        {
            if (_carWheelColliderLeft.Grounded)
            {
                // Extension is how far the hit point lies below the wheel, minus the radius,
                // divided by the travel. For example, (0.55 - 0.35) / 0.4 = 0.5.
                _extensionL = (-_carWheelColliderLeft.transform.InverseTransformPoint(_carWheelColliderLeft.HitPoint).y - _carWheelColliderLeft.UnityWheelCollider.radius) / _carWheelColliderLeft.UnityWheelCollider.suspensionDistance;
            }
            else
            {
                // A wheel in the air counts as fully extended, so it still affects the force on
                // the grounded wheel.
                _extensionL = 1.0f;
            }
        }

        if(_carWheelColliderRight.UnityWheelCollider.suspensionDistance != 0.0f)
        {
            if (_carWheelColliderRight.Grounded)
            {
                _extensionR = (-_carWheelColliderRight.transform.InverseTransformPoint(_carWheelColliderRight.HitPoint).y - _carWheelColliderRight.UnityWheelCollider.radius) / _carWheelColliderRight.UnityWheelCollider.suspensionDistance;
            }
            else
            {
                _extensionR = 1.0f;
            }
        }

        // For example, with a left extension of 0.6, a right extension of 0.2 and _antiRoll of
        // 6000, the force is 2400. It pushes the left wheel down and the right wheel up.
        _antiRollForce = (_extensionL - _extensionR) * _antiRoll;

        if (_carWheelColliderLeft.Grounded)
        {
            GetComponent<Rigidbody>().AddForceAtPosition(_carWheelColliderLeft.UnityWheelCollider.transform.up * -_antiRollForce, _carWheelColliderLeft.UnityWheelCollider.transform.position);
        }
        if (_carWheelColliderRight.Grounded)
        {
            GetComponent<Rigidbody>().AddForceAtPosition(_carWheelColliderRight.UnityWheelCollider.transform.up * _antiRollForce, _carWheelColliderRight.UnityWheelCollider.transform.position);
        }
    }
}
