using UnityEngine;

public class RotateAtSpeedOnYAxis : MonoBehaviour
{
    public float rotateSpeed = 1f;

	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
        // rotateSpeed is in degrees per second around local Y.
        gameObject.transform.Rotate(new Vector3(0, Time.deltaTime * rotateSpeed, 0));
    }
}
