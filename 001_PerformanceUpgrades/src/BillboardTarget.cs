/*
 * Exposes the transform of whichever instance awoke last as a shared static target.
 */
using UnityEngine;

public class BillboardTarget : MonoBehaviour {

    public static Transform Target { get; private set; }

    private void Awake() {
        Target = transform;
    }
}
