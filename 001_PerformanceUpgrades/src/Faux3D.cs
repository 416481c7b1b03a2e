/*
 * Fakes 3D distance fading for a looping sound: Awake adds an emitter that plays _sound for its
 * lifetime from the start. Update sets its volume from the distance to the object tagged
 * _audioListenerTag, searching for that object each frame until it finds it.
 */
using UnityEngine;

public class Faux3D : MonoBehaviour
{
	public AudioEvent _sound;
	public string _audioListenerTag = "DirectorCamera";
	public float _rmax = 100.0f;
	public float _rmin;
	public float _vmax = 1.0f;
	public float _vmin = 0.0f;
	
	private AudioEmitter _audioEmitter;
	private GameObject _audioListenerObject;
	
	private void Awake()
	{
		_audioEmitter = gameObject.AddComponent<AudioEmitter>();
		_audioEmitter.m_PlayMode = AudioEmitter.PlayMode.LIFETIME;
		_audioEmitter.m_AudioEvent = _sound;
		_audioEmitter.m_PlayAtStart = true;
	}
	
	private void Update()
	{
		if(_audioListenerObject != null)
		{
			float dist = Vector3.Distance(_audioListenerObject.transform.position, transform.position);
			// 1 at _rmin falling to 0 at _rmax, then rescaled into _vmin.._vmax: with 0–100 and
			// 0–1, a distance of 25 gives 0.75.
			float volBasedOnDist = 1f - (Mathf.Clamp(dist, _rmin, _rmax) - _rmin) / (_rmax - _rmin);
			volBasedOnDist = volBasedOnDist * (_vmax - _vmin) + _vmin;
			
			_audioEmitter.SetVolumeScalar(volBasedOnDist);
		}
		else
		{
			AcquireAudioListener();
		}
	}
	
	private void AcquireAudioListener()
	{
		GameObject go = GameObject.FindGameObjectWithTag(_audioListenerTag);
		
		if(go != null)
		{
			_audioListenerObject = go;
		}
	}
}
