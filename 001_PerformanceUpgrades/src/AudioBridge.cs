/*
 * Gives static, scene-wide sound playback through one lazily created bridge object; Play and
 * Playing share a single play-once emitter, while PlayLooping adds a separate emitter per call and
 * returns it.
 */
using UnityEngine;

public class AudioBridge : MonoBehaviour {

    static AudioBridge _instance;
    
    AudioEmitter _emitter;

    static AudioBridge Instance 
    {
        get
        {
            // Unity's null check is also true for a destroyed bridge, so the next access builds a
            // new one.
            if(_instance == null)
            {
                GameObject go = new GameObject("AudioBridge",new System.Type[] { typeof(AudioBridge), typeof(AudioEmitter) });
                
                _instance = go.GetComponent<AudioBridge>(); 
            
                // _emitter is the component added here, not the one created with the GameObject,
                // and only it is set to play once.
                _instance._emitter = go.AddComponent<AudioEmitter>();

                _instance._emitter.m_PlayMode = AudioEmitter.PlayMode.Once;
            }

            return _instance;
        }        
    }

	public static bool Playing(AudioEvent e)
	{
		return Instance._emitter.GetIsPlaying(e);
	}
	
	public static void Play(AudioEvent e)
    {
        Instance._emitter.Play(e);
    }

	public static AudioEmitter PlayLooping(AudioEvent  e)
	{
		return Instance._Play(e);
	}
	

    /// <summary>
    /// Each call adds another AudioEmitter to the bridge object and returns it to the caller.
    /// </summary>
    AudioEmitter _Play(AudioEvent e)
    {
        AudioEmitter go = gameObject.AddComponent<AudioEmitter>();

		go.Play(e);

        return go;
    }
}
