/*
 * Scrolls a shader value on the car's materials so that reflections appear to move with the car.
 * Start collects each material under this object that exposes _SpeedZ and turns on the per-frame
 * step. Each Update grows one running distance, from engine speed while the engine runs or from
 * the Model child's movement otherwise. It then writes that distance, scaled by the render
 * settings' reflection speed, into every collected material.
 */
using System.Collections.Generic;
using SOLTALIX.Rendering;
using UnityEngine;

using EB;
using Time = UnityEngine.Time;

public class CarReflection : MonoBehaviour
{
	private List<Material> _reflectionsToUpdate = new List<Material>();	
	private bool _updateReflections;
	private int _speedZProperty = -1;
	private float _distanceTravelled;
	/// <summary>
	/// Running total that is never reset; the shader receives it times the reflection speed, so
	/// with a speed of 0.3 and 100 units travelled it sees 30.
	/// </summary>
	private float _reflectionDistanceTravelled;
	private Vector3 _lastPosition = Vector3.zero;
	private CarEngine _carEngine;
	private GameObject _modelGameObj;
	
	void Start()
	{
		_carEngine = gameObject.GetComponent<CarEngine>();
		
		_modelGameObj = EB.Util.GetObjectExactMatch(gameObject, "Model");
		
		_speedZProperty = Shader.PropertyToID("_SpeedZ");
		
		InitializeCarReflection();
	}

	void Update()
	{
		if (_updateReflections)
		{
			UpdateReflections();
		}
	}

	/// <summary>
	/// Must run after Start has set _speedZProperty, because HasProperty is tested against that ID.
	/// </summary>
	private void InitializeCarReflection()
	{
		_reflectionsToUpdate.Clear();
		
		Renderer[] carRenderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer currRenderer in carRenderers)
		{
			foreach(Material currMaterial in currRenderer.materials)
			{
				if (currMaterial.HasProperty(_speedZProperty))
				{
					_reflectionsToUpdate.Add(currMaterial);
				}
			}
		}
		
		_updateReflections = true;
	}
	
	private void UpdateReflections()
	{
		bool useSpeed = false;

		if (_carEngine != null && _carEngine.EngineOn)
		{
			_reflectionDistanceTravelled += _carEngine.EngineSpeed * Time.deltaTime;
			useSpeed = true;
		}
		
		
		if (!useSpeed)
		{
			// Used when there is no engine or it is off: the distance is how far the Model child
			// moved since _lastPosition, which the previous call saved at its end.
			Vector3 distTravelled = _modelGameObj.transform.position - _lastPosition;
			_reflectionDistanceTravelled += distTravelled.magnitude * (Vector3.Angle(distTravelled, _modelGameObj.transform.forward)<180 ? 1 : -1);
		}
		
		// Default used when the current render settings are not ShaderGlobals.
		float carReflectionSpeed = 0.3f;
		ShaderGlobals shaderGlobals = SOLTALIX.Rendering.EBRenderSettingsManager.Instance.GetCurrentRenderSettings() as ShaderGlobals;
		if (shaderGlobals != null)
		{
			carReflectionSpeed = shaderGlobals.CarReflectionSpeed;
		}
				
		for (int i=0; i < _reflectionsToUpdate.Count; i++)
		{
			// Skips entries whose material has been destroyed, using Unity's bool conversion for
			// destroyed objects.
			if (_reflectionsToUpdate[i])
			{
				_reflectionsToUpdate[i].SetFloat(_speedZProperty, _reflectionDistanceTravelled * carReflectionSpeed);
			}
		}
		
		_lastPosition = _modelGameObj.transform.position;
	}
}
