// Stand-in for the NGUI toolkit: UIStretch, which sizes an object to the screen. No screen layout is
// done here; the game only switches it on and off.
using UnityEngine;

public class UIStretch : MonoBehaviour
{
}
