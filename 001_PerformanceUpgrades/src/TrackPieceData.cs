using UnityEngine;

/// <summary>
/// A piece of a race track, listed in order on the scene's TrackGenerator; the generator adds a
/// TrackPieceComponentCulling to each.
/// </summary>
public class TrackPieceData : MonoBehaviour
{
}
