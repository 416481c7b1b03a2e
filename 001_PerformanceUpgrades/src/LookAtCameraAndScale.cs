/*
 * Makes an object face a camera and grow with distance from it. The camera is first found under
 * "Main Camera", which is polled once per frame until found; then the object's scale and its
 * starting distance to that camera are recorded. Each frame the object looks at a smoothed camera
 * position and scales by (distance / starting distance) raised to 1.2. Its yaw is then set to a
 * fixed 90 degrees locally for "Main Camera", or to the camera's yaw plus 180 for any other
 * camera. When the current camera is disabled, it switches to "Director Camera".
 */
using UnityEngine;
using System.Collections;

public class LookAtCameraAndScale : MonoBehaviour {
    private Camera _cameraToLookAt;
    private bool _initialized = false;
    private float _startingDistance = 0;
    private Vector3 _origScale;
    /// <summary>
    /// Exponent on the distance ratio. For example, doubling the distance gives a scale of 2^1.2,
    /// about 2.3 times the original.
    /// </summary>
    private float _scaleFactor = 1.2f;
    private Vector3 _lastLookAtPosition;

    // Use this for initialization
    void Start()
    {
        StartCoroutine("Initialize");
    }

    private IEnumerator Initialize()
    {
        while (_initialized == false)
        {
            SetMainCamera();
            if (_initialized)
            {
                _origScale = transform.localScale;
                _startingDistance = Vector3.Magnitude(_cameraToLookAt.transform.position - transform.position);
            }
            yield return new WaitForEndOfFrame();
        }
    }

    // Set the camera we should be looking at
    private void SetMainCamera()
    {
        if (GameObject.Find("Main Camera") != null)
        {
            _cameraToLookAt = GameObject.Find("Main Camera").GetComponentInChildren<Camera>();
            _initialized = true;
            _lastLookAtPosition = _cameraToLookAt.transform.position;
        }
    }

    private void SetDirectorCamera()
    {
        if (GameObject.Find("Director Camera") != null)
        {
            _cameraToLookAt = GameObject.Find("Director Camera").GetComponentInChildren<Camera>();
            _initialized = true;
            _lastLookAtPosition = _cameraToLookAt.transform.position;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_initialized && _cameraToLookAt != null)
        {
            if (_cameraToLookAt.enabled)
            {
                if(_cameraToLookAt.gameObject.activeSelf)
                {
                    // Aims at a point moved a fraction (5 × frame time) of the way from last
                    // frame's camera position to the current one, which softens sudden camera
                    // jumps.
                    transform.LookAt(Vector3.Lerp(_lastLookAtPosition, _cameraToLookAt.transform.position, Time.deltaTime * 5.0f));
                    float curDist = Vector3.Magnitude(_cameraToLookAt.transform.position - transform.position);
                    float curScale = Mathf.Pow(curDist / _startingDistance, _scaleFactor);
                    transform.localScale = _origScale * curScale;
                }

                // This yaw write runs after LookAt and overrides the yaw that LookAt chose,
                // keeping only its pitch and roll.
                if (_cameraToLookAt.name == "Main Camera")
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 90, transform.localEulerAngles.z);
                }
                else
                {
                    transform.eulerAngles = new Vector3(transform.eulerAngles.x, _cameraToLookAt.transform.eulerAngles.y + 180, transform.eulerAngles.z);
                }
            }
            else
            {
                // The starting distance and original scale are not re-measured, so scaling stays
                // relative to the first camera.
                SetDirectorCamera();
            }
            _lastLookAtPosition = _cameraToLookAt.transform.position;
        }
    }
}
