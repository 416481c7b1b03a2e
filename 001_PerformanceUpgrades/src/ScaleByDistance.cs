/*
 * Keeps settings for scaling by camera distance and can switch cached renderer lists on or off;
 * Awake and Update are empty, so nothing runs per frame.
 */
using System.Collections.Generic;

using UnityEngine;

public class ScaleByDistance : MonoBehaviour
{
	public bool _disableObjectOnRaceEnd = false;
	public bool _disableDuringCinematics = true;
	public float _minimumDistanceToStartScaling = 5.0f;
	public float _distanceForMaximumScale = 205.0f;
	public float _minimumScale = 1.0f;
	public float _maximumScale = 4.0f;

	private Transform _dc;
	private List<Renderer> _renderers;
	private List<MeshRenderer> _meshRenderers;
	private bool _enabled = true;

	void Awake()
	{
	}

	void Update()
	{
	}

	/// <summary>
	/// Renderers are touched only when the requested state differs from the stored one; both lists
	/// must be assigned first.
	/// </summary>
	void Enable(bool enable)
	{
		if (_enabled != enable)
		{
			for (int i = 0; i < _renderers.Count; i++)
			{
				_renderers[i].enabled = enable;
			}
			for (int i = 0; i < _meshRenderers.Count; i++)
			{
				_meshRenderers[i].enabled = enable;
			}
		}
		_enabled = enable;
	}


	/// <summary>
	/// The cached camera transform is left unchanged when the race or camera manager is absent.
	/// </summary>
	void SetCamera()
	{
		if (RaceManager.Instance != null && RaceManager.Instance.CameraManager != null)
		{
			_dc = RaceManager.Instance.CameraManager.transform;
		}
	}
}
