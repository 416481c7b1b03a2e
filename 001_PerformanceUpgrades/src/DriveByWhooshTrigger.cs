/*
 * Plays a whoosh the first time the player's car passes through this object's trigger, louder at
 * higher speed. Awake turns the collider into a trigger and loads, in the background, the small,
 * medium or large whoosh event chosen by size. OnTriggerEnter plays it once for the player.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(AudioEmitter))]
public class DriveByWhooshTrigger : MonoBehaviour
{
	public enum OBJECT_SIZE
	{
		SMALL = 0,
		MEDIUM,
		LARGE,
	}
	public OBJECT_SIZE size;
	
	private AudioEvent _audioEvent;
	private AudioEmitter _audioEmitter;
	
	private bool _triggeredByPlayer;
	
	private void Awake()
	{
		_audioEmitter = gameObject.GetComponent<AudioEmitter>();
		GetComponent<Collider>().isTrigger = true;
		gameObject.isStatic = true;
		StartCoroutine(LoadAudioEvent());
	}
	
	private IEnumerator LoadAudioEvent()
	{
		Object prefab = null;
		string path = string.Empty;
		
		switch (size)
		{
			case OBJECT_SIZE.SMALL:
				path = "Prefab_Audio/events/AudioEvent_Whoosh_Small";
				break;
			case OBJECT_SIZE.MEDIUM:
				path = "Prefab_Audio/events/AudioEvent_Whoosh_Medium";
				break;
			case OBJECT_SIZE.LARGE:
				path = "Prefab_Audio/events/AudioEvent_Whoosh_Large";
				break;
		}
		
		// The callback keeps the loaded asset; its AudioEvent component is taken once loading
		// finishes.
		yield return EB.Assets.LoadAsync<Object>(path, ((Object asset) => { prefab = asset; }), true);

		if (prefab != null)
        {
        	_audioEvent = ((GameObject) prefab).GetComponent<AudioEvent>();
		}
	}
	
	private void OnTriggerEnter(Collider col)
	{
		if(col.transform.root.CompareTag("Player") && !_triggeredByPlayer)
		{			
			if(RaceManager.Instance.LocalPlayerCarEngine == null)
			{
				return;
			}
			
			// Speed × 3.6 converts to km/h, which maps linearly between the minimum and maximum
			// speeds, clamped to 0..1: with 50 and 150 km/h, 25 m/s (90 km/h) gives (90 − 50)/100
			// = 0.4.
			float volumeMod = Mathf.Clamp01(((RaceManager.Instance.LocalPlayerCarEngine.EngineSpeed*3.6f)-AudioTuning.Instance.DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH)/(AudioTuning.Instance.DRIVE_BY_WHOOSH_MAXIMUM_SPEED_KMH-AudioTuning.Instance.DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH));
			
			_audioEmitter.SetVolumeScalar(volumeMod);
			_audioEmitter.Play(_audioEvent);
			
			// A latch, so the whoosh plays only once for the life of this object.
			_triggeredByPlayer = true;

			EB.Debug.Log("WHOOSH! --- Volume: " + volumeMod + " --- AudioEvent: " + _audioEvent);
		}
	}
}
