using UnityEngine;

/// <summary>
/// Authoring data: a hand-made road piece a road node uses in place of a generated segment.
/// </summary>
public class CustomPiece : MonoBehaviour
{
}
