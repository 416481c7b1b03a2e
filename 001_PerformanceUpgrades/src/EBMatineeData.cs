/*
 * Defines two matinee events, each with its settings exposed as properties. Both do nothing
 * outside play mode. PlayEngineAudio instantiates an engine-audio prefab under the current stage
 * and may set its simulator to auto-play with the stage camera. SmoothReturnCamera reads the
 * active camera, look-at target and roll from the container. It then has the race CameraManager
 * ease control back over the time left in the sequence.
 */
using System;

using UnityEngine;

using EB.Editor;


#region Matinee Event Base

[Serializable]
[EB.Serializable]
[MatineeEvent("Engine Audio", "Audio/Play Engine Audio")]
public class PlayEngineAudio : MatineeEvent
{
	[SerializeField]
	[EB.Serializable(Tag = "pth")] 
	public string path = string.Empty;

	public PlayEngineAudio()
	{
		Duration = -1.0f;
	}

	[MatineeExposeProperty(Hint="Path")]
	public string Path
	{
		set { path = value; }
		get { return path; }
	}

	public override void StartEvent()
	{
		// Returns before BindEvent in edit mode, unlike SmoothReturnCamera, which binds first.
		if(!Application.isPlaying)
			return;
		
		BindEvent();

		GameObject prefab = null;

		// An empty path loads nothing, so no object is created.
		if(path != string.Empty)
		{
			// The as-cast yields null for an asset that is not a GameObject, which the check below
			// then skips.
			prefab = Resources.Load("Prefab_EngineAudio/" + path) as GameObject;
		}
		
		if(prefab != null)
		{
			GameObject engineAudioGO = (GameObject)GameObject.Instantiate(prefab);
			// Parented to the current stage, so the object lives under that stage's hierarchy.
			engineAudioGO.transform.parent = track.parentContainer.CurrentStage.transform;

			EngineAudioSimulator engineAudioSim = engineAudioGO.GetComponent<EngineAudioSimulator>();
			
			// Only simulators with _autoPlay off are given a camera and started here. Its Start has
			// not run yet, so it is set to play from Start, once it has found the car Play needs.
			if(engineAudioSim != null && engineAudioSim._autoPlay == false)
			{
				Camera cam = track.parentContainer.CurrentStage.GetComponentInChildren<Camera>();
				if(cam != null)
				{
					engineAudioSim.SetCamera(cam);
				}
				engineAudioSim._autoPlay = true;
			}			
		}
	}
}

[MatineeEvent("Smooth Camera Return", "Camera/Smooth Return Camera")]
[Serializable]
[EB.Serializable]
public class SmoothReturnCamera : MatineeEvent
{
	[SerializeField]
	[EB.Serializable(Tag = "gen")]
	public float delayTime = 0f;
	[SerializeField]
	[EB.Serializable(Tag = "tn")]
	public EZAnimation.EASING_TYPE animType = EZAnimation.EASING_TYPE.EastInOutQuart;
	public SmoothReturnCamera()
	{
		Duration = -1f;
	}
	
	[UnityEngine.SerializeField]
	[MatineeExposeProperty(Hint="Delay Time")]
	public float DelayTime
	{
		set { delayTime = value; }
		get { return delayTime; }
	}

	[MatineeExposeProperty(Hint="AnimType")]
	public EZAnimation.EASING_TYPE AnimType
	{
		set { animType = value; }
		get { return animType; }
	}

	/// <summary>
	/// Empty override, so the BindEvent call in StartEvent has no effect for this event.
	/// </summary>
	public override void BindEvent()
	{
	}
	
	public override void StartEvent()
	{
		BindEvent();

		if(!Application.isPlaying) 
			return;

		// Each check below logs an error and abandons the return if its part of the container is
		// missing.
		if(RaceManager.Instance.CameraManager != null)
		{
			if(track.parentContainer == null)
			{
				EB.Debug.LogError("track.parentContainer is null");
				return;
			}
			if(track.parentContainer.trackList == null)
			{
				EB.Debug.LogError("track.parentContainer.trackList is null");
				return;
			}
			if(track.parentContainer.trackList.Count == 0)
			{
				EB.Debug.LogError("track.parentContainer.trackList.Count is 0");
				return;
			}

			// Hack!!! Constrain this to Observer camera always being 1st track
			MatineeObserverTrack observeTrack = track.parentContainer.GetTrack(0) as MatineeObserverTrack;
			// Null when track 0 is not an observer track.
			if(observeTrack == null)
			{
				EB.Debug.LogError("Matinee track is null");
				return;
			}

			GameObject activeCameraGO = observeTrack.GetActiveCamera();
			GameObject currentTarget = null;
			if(track.parentContainer.cameraController != null)
			{
				currentTarget = track.parentContainer.cameraController.LookAtTarget;
			}
			// Without a camera controller, the target stays null and the roll stays 0.
			Transform currentTargetXform = (currentTarget != null) ? currentTarget.transform : null;
			float roll = 0f;
			if(track.parentContainer.cameraController != null)
			{
				roll = track.parentContainer.cameraController.Roll;
			}

			if(activeCameraGO != null && activeCameraGO.GetComponent<Camera>() != null)
			{
				RaceManager.Instance.CameraManager.OnReturnControl(true);
				// The transition lasts the time left after the trigger and delay. A 10 s
				// container, triggered at 6 s with a 1 s delay, gives 3 s.
				RaceManager.Instance.CameraManager.SetSmoothReturn(activeCameraGO, activeCameraGO.GetComponent<Camera>(), currentTargetXform, roll, delayTime, track.parentContainer.duration - triggerTime - delayTime, animType);
			}
		}
	}
}

#endregion
