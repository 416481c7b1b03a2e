/*
 * Places two Bezier tangent handles on the node's local Z axis, front ahead and back behind by
 * default, converted to world space through the node's transform.
 */
using UnityEngine;

public class SplineNode : MonoBehaviour {

    [HideInInspector]
    public float _frontTangentDistance = 3.0f;
    [HideInInspector]
    public float _backTangentDistance = -3.0f;

    public Vector3 FrontTangentPosition { get { return transform.TransformPoint(new Vector3(0.0f, 0.0f, _frontTangentDistance)); }}
    public Vector3 BackTangentPosition { get { return transform.TransformPoint(new Vector3(0.0f, 0.0f, _backTangentDistance)); }}

}
