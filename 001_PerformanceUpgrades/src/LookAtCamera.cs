using System.Collections;
using UnityEngine;

/// <summary>
/// Add this script to anything you want to have look at the camera in real time
/// </summary>
public class LookAtCamera : MonoBehaviour
{
    private Camera _cameraToLookAt;
    private bool _initialized = false;

    // Use this for initialization
    void Start()
    {
        // Cameras may not exist yet on the first frame, so the search repeats every frame until
        // one is found.
        StartCoroutine("Initialize");
    }

    private IEnumerator Initialize()
    {
        while (_initialized == false)
        {
            SetCamera();
            yield return new WaitForEndOfFrame();
        }
    }

    // Set the camera we should be looking at
    private void SetCamera()
    {
		// Priority order: the director camera (searching children), then "Main Camera", then
		// "MainCamera".
		if(GameObject.Find("Director Camera") != null)
		{
			_cameraToLookAt = GameObject.Find("Director Camera").GetComponentInChildren<Camera>();
			_initialized = true;
		}
		else if (GameObject.Find("Main Camera") != null)
		{
			_cameraToLookAt = GameObject.Find("Main Camera").GetComponent<Camera>();
			_initialized = true;
		}
		else if (GameObject.Find("MainCamera") != null)
		{
			_cameraToLookAt = GameObject.Find("MainCamera").GetComponent<Camera>();
			_initialized = true;
		}
    }

    // Update is called once per frame
    void Update()
    {
        if (_initialized && _cameraToLookAt != null)
        {
            if (_cameraToLookAt.gameObject.activeSelf)
            {	
                transform.LookAt(_cameraToLookAt.transform);
            }
        }
        else
        {
            // Try to initialize again
            _initialized = false;
            SetCamera();
        }
    }
}
