using UnityEngine;

/// <summary>
/// A piece under the track's "z_track_variant" object holding one variant's gameplay parts
/// (gates, police blockades, lane locks, spline lane changes, finish line).
/// </summary>
public class TrackPieceVariant : MonoBehaviour
{
}
