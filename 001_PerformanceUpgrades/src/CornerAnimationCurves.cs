/*
 * Holds four curves set in the inspector, two for car turns and two for wheel turns.
 */
using UnityEngine;

public class CornerAnimationCurves : MonoBehaviour
{
	public AnimationCurve _ninetyDegreeTurn;
	public AnimationCurve _hundredEightDegreeTurn;
	public AnimationCurve _ninetyDegreeWheelTurn;
	public AnimationCurve _hundredEightDegreeWheelTurn;
}
