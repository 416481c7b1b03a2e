using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Culls a track piece's solid colliders on request (TrackGenerator culls every piece but the one
/// the car is on and the next): PreInitialize collects them, EnableCulling turns them off or back
/// on. Pieces start unculled. _splineTime is where the piece starts on the main spline.
/// </summary>
public class TrackPieceComponentCulling : MonoBehaviour
{
    public float _splineTime;

    /// <summary>
    /// Set on the last piece: its colliders come back on when the race ends.
    /// </summary>
    public bool EnableCollidersOnRaceEnd;

    private readonly List<Collider> _colliders = new List<Collider>();

    public void PreInitialize(bool isVariant)
    {
        _colliders.Clear();
        _colliders.AddRange(GetComponentsInChildren<Collider>());
    }

    public void Initialize()
    {
        EnableCulling(false);
    }

    /// <summary>
    /// Culled, the piece's colliders are off; triggers always stay on.
    /// </summary>
    public void EnableCulling(bool enable)
    {
        foreach (Collider pieceCollider in _colliders)
        {
            if (pieceCollider != null && !pieceCollider.isTrigger)
            {
                pieceCollider.enabled = !enable;
            }
        }
    }
}
