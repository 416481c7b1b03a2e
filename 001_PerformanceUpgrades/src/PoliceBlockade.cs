/*
 * Holds a blockade's car locator transforms and its position along the spline.
 */
using UnityEngine;

public class PoliceBlockade : MonoBehaviour 
{
	public Transform[] _locators;
	public float _splineTime;
	
}
