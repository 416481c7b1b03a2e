using UnityEngine;

/// <summary>
/// Add this script to anything you want to have look at the camera in real time
/// </summary>
public class LookAtCameraYRotationOnly : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Turned off on slow devices, so those keep their authored rotation.
        if (PerformanceManager.Instance.SlowDevice == true) 
        {
            this.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (BillboardTarget.Target != null)
        {
            Vector3 dir = BillboardTarget.Target.position - transform.position;
            // Zeroing the height keeps the object upright and turns it only about Y.
            dir.y = 0;
            transform.LookAt(transform.position + dir);
        }
    }
}
