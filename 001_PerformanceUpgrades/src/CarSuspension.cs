/*
 * Stores front and rear suspension spring settings loaded from car metadata and turns them into
 * values for Unity physics and for the visual suspension. Each spring keeps a physics travel
 * distance, spring, damper and target position. The JointSpring getters copy spring and damper,
 * and the visual distance getters add a height offset plus an upgrade bonus to the physics
 * distance. UpgradeSuspensionOffset replaces the upgrade bonuses, which affect only the Upgraded
 * and visual getters.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarSuspension : MonoBehaviour
{

	/// <summary>
	/// Marked serializable so Unity stores the nested values inside the component's public fields.
	/// </summary>
	[System.Serializable]
	public class SuspensionSpring
	{
		public float _physxSuspensionDistance = 0f;
		public float _spring = 0f;
		public float _damper = 0f;
		public float _targetPosition = 0f;

		public SuspensionSpring()
		{
		}

		public SuspensionSpring(float physxSuspensionDistance, float spring, float damper, float targetPosition)
		{
			_physxSuspensionDistance = physxSuspensionDistance;
			_spring = spring;
			_damper = damper;
			_targetPosition = targetPosition;
		}
		
		public SuspensionSpring(List<float> suspensionValues)
		{
			// Needs exactly four values, in the order distance, spring, damper, target. Any other
			// count logs an error and leaves all four fields at 0.
			if(suspensionValues.Count != 4)
			{
				EB.Debug.LogError("Invalid Suspension Data - 4 numbers need to be passed to suspensionSpring - Total passed: "+suspensionValues.Count);
				return;
			}
			
			_physxSuspensionDistance = suspensionValues[0];
			_spring = suspensionValues[1];
			_damper = suspensionValues[2];
			_targetPosition = suspensionValues[3];
		}

		public List<float> SuspensionValuesInList
		{
			get
			{
				// Same order as the list constructor, so passing this list back rebuilds an equal
				// spring.
				List<float> suspensionValues = new List<float>{_physxSuspensionDistance, _spring, _damper, _targetPosition};
				return suspensionValues;
			}
		}
	}

	private float	_visualSuspDistHeightOffsetUpgrade = 0;
	private float	_visualSuspDistAngleOffsetUpgrade = 0;

	public float		 _visualSuspDistHeightOffset = 0.0f;
	public float		 _visualSuspDistAngleOffset = 0;
	public float		 _animationWeight = 1.0f;

	public SuspensionSpring		 _frontSuspensionSpring;
	public SuspensionSpring		 _rearSuspensionSpring;

	public void Initialize(CarDB.CarMetaData carMetaData)
	{
		if (carMetaData != null)
		{
			_frontSuspensionSpring = new SuspensionSpring(carMetaData.frontCarSuspensionList);
			_rearSuspensionSpring = new SuspensionSpring(carMetaData.rearCarSuspensionList);
			// Needs exactly two offsets, height then angle, and any other count keeps the
			// serialized offsets.
			if(carMetaData.suspensionOffsetList.Count != 2)
			{
				EB.Debug.LogError("suspensionOffset must contain 2 values - carMetaData.SuspensionOffsetList.Count: "+carMetaData.suspensionOffsetList.Count);
			}
			else
			{
				_visualSuspDistHeightOffset = carMetaData.suspensionOffsetList[0];
				_visualSuspDistAngleOffset = carMetaData.suspensionOffsetList[1];
			}
		}
	}

	public float FrontMaximumVisualSuspensionDistance
	{
		get
		{
			// For example, physics distance 0.3 plus offset 0.05 plus upgrade 0.02 gives 0.37.
			return FrontPhysxSuspensionDistance + UpgradedVisualSuspensionDistHeightOffset;
		}
	}
	
	public float RearMaximumVisualSuspensionDistance
	{
		get
		{
			return RearPhysxSuspensionDistance + UpgradedVisualSuspensionDistHeightOffset;
		}
	}
	
	public float FrontPhysxSuspensionDistance
	{
		get
		{
			return _frontSuspensionSpring._physxSuspensionDistance;
		}
	}
	
	public float RearPhysxSuspensionDistance
	{
		get
		{
			return _rearSuspensionSpring._physxSuspensionDistance;
		}
	}
	
	public float UpgradedVisualSuspensionDistHeightOffset
	{
		get
		{
			return (_visualSuspDistHeightOffset + _visualSuspDistHeightOffsetUpgrade);
		}
	}
	
	public float UpgradedVisualSuspensionDistAngleOffset
	{
		get
		{
			// The angle offset is the base plus the upgrade, like the height offset, but nothing
			// here adds it to a distance.
			return (_visualSuspDistAngleOffset + _visualSuspDistAngleOffsetUpgrade);
		}
	}

	public JointSpring FrontJointSpring
	{
		get
		{
			JointSpring fwSpring = new JointSpring();
			fwSpring.spring = _frontSuspensionSpring._spring;
			fwSpring.damper = _frontSuspensionSpring._damper;
			// Target position is fixed at 0 rather than taken from _targetPosition, and the rear
			// getter does the same.
			fwSpring.targetPosition = 0.0f;

			return fwSpring;
		}
	}

	public void UpgradeSuspensionOffset(float heightOffset, float angleOffset)
	{
		// Each call replaces both previous upgrade offsets rather than adding to them.
		_visualSuspDistHeightOffsetUpgrade = heightOffset;
		_visualSuspDistAngleOffsetUpgrade = angleOffset;
	}

	public JointSpring RearJointSpring
	{
		get
		{
			JointSpring fwSpring = new JointSpring();
			fwSpring.spring = _rearSuspensionSpring._spring;
			fwSpring.damper = _rearSuspensionSpring._damper;
			fwSpring.targetPosition = 0.0f;

			return fwSpring;
		}
	}
}
