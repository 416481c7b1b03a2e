// Stand-in for the NGUI toolkit: UIAnchor, which pins an object to a side of the screen. No screen
// layout is done here; the game only switches it on and off.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
}
