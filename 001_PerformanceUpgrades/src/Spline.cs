/*
 * Rebuilds a cubic Bezier spline from the ordered SplineNode array: each pair of neighbouring
 * nodes becomes one section, bent by the first node's front tangent handle and the second node's
 * back handle. The sections list is replaced on every rebuild and then normalized with
 * _distancePerSplinePoint. Awake rebuilds only outside play mode.
 */
using UnityEngine;

public class Spline : MonoBehaviour
{
    [HideInInspector]
    public CBSpline _cubicBezSpline;
    [HideInInspector]
    public SplineNode[] _nodes;
    [HideInInspector]
    public int _currentNodeIndex;
    public bool _drawSpline = true;
    public Color _splineColor = Color.white;
    public float _distancePerSplinePoint = 1.0f;

    void Awake()
    {
        if (!Application.isPlaying) {
            RefreshSpline();
        }
    }

    public void RefreshSpline() 
    {
        if (_nodes.Length < 1) {
            return;
        }

        _cubicBezSpline.sections = new System.Collections.Generic.List<CubicBez>();

        // N nodes give N - 1 sections, so a single node leaves the list empty before Normalize;
        // zero nodes returned above and kept the old sections.
        for (int i = 0; i < _nodes.Length - 1; ++i) {
            CubicBez newCurve = new CubicBez(_nodes[i].transform.position,
                                             _nodes[i + 1].transform.position,
                                             _nodes[i].FrontTangentPosition,
                                             _nodes[i + 1].BackTangentPosition);
            _cubicBezSpline.sections.Add(newCurve);
        }

        _cubicBezSpline.Normalize(_distancePerSplinePoint, false);
    }
}
