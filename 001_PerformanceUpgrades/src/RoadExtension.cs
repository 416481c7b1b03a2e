/*
 * Component whose UpdateExtension is a virtual hook that does nothing unless a subclass overrides
 * it.
 */
using UnityEngine;

public class RoadExtension : MonoBehaviour {

	public virtual void UpdateExtension() {

	}
}
