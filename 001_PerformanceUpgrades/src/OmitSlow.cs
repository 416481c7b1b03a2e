using UnityEngine;

public class OmitSlow : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// If slow devices, turning the glow off for the trailer but keeping the collider for collisions
		if(PerformanceManager.Instance.SlowDevice)
		{
            // destroy any rendering bits
            Destroy(GetComponent<Renderer>());

            // The list includes this object's own renderer again; destroying it twice is harmless
            // because destruction happens at frame end. Colliders stay so collisions still work.
            foreach (Renderer rend in GetComponentsInChildren<Renderer>())
            {
                Destroy(rend);
            }
		}
	}
}
