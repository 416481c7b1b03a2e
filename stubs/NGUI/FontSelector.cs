// Stand-in for the NGUI toolkit as this game extends it: FontSelector, the font set a label draws with
// (chosen in the inspector). No fonts are loaded here; a label only keeps which one it was given.
using UnityEngine;

public class FontSelector : MonoBehaviour
{
}
