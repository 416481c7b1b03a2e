/*
 * Makes a trigger object break once when a car tagged Player or AI enters it, or after a delay
 * when set to break on awake, and lets OnRestartRace undo the break. Break pushes the car back
 * with an impulse scaled by its mass, swaps the two renderer sets, starts particles and
 * animations, and plays the audio event only for the player's car. OnRestartRace reverses the
 * renderer swap, rewinds particles and animations, and moves direct children back to the positions
 * Start recorded. _hasBroken is the shared state: it blocks repeat breaks and makes a restart on
 * an unbroken object do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SOLTALIX.Rendering;

public class BreakableObject : MonoBehaviour 
{
    private bool _hasBroken = false;
    /// <summary>
    /// Filled in Start with each direct child's world position; OnRestartRace restores only
    /// children found here, so children added after Start keep wherever they moved to.
    /// </summary>
    private Dictionary<Transform, Vector3> _originalPositions = new Dictionary<Transform, Vector3>();

    public bool _breakOnAwake = false;
	public float _breakOnAwakeDelay = 1;
	
	public Renderer[] _renderersToTurnOff = null;
	public Renderer[] _renderersToTurnOn = null;

    public Animation[] _animationsToPlay;
    public AnimationClip[] _animationClipsToPlay;
	
	public ParticleSystem[] _particleSystemsToPlay;
	public EBParticleCacheInstance[] _particleCacheSystemsToPlay;
	
	public AudioEvent _audioEvent = null;
	
	private AudioEmitter _audioEmitter = null;

    /// <summary>
    /// Overwritten in Start with the layer named ghost, so any inspector value is lost; cars on
    /// this layer pass through without breaking the object.
    /// </summary>
    public int ghostLayer;
	
	//The larger this force is, the more force the player will be stopped at after hitting a object.
	public float _stoppingForce = 100;

    public void OnRestartRace()
    {
        // With nothing to undo, returning here keeps the renderer swap below from being inverted
        // on an intact object.
        if (!_hasBroken)
            return;

        _hasBroken = false;

        // Break disabled the collider; turning it back on lets OnTriggerEnter fire again.
        GetComponent<Collider>().enabled = true;


        if (_renderersToTurnOff != null && _renderersToTurnOff.Length > 0)
        {
            for (int i = 0; i < _renderersToTurnOff.Length; i++)
            {
                if (_renderersToTurnOff[i] != null)
                {
                    _renderersToTurnOff[i].enabled = true;
                }
            }
        }

        if (_renderersToTurnOn != null && _renderersToTurnOn.Length > 0)
        {
            for (int i = 0; i < _renderersToTurnOn.Length; i++)
            {
                if (_renderersToTurnOn[i] != null)
                {
                    _renderersToTurnOn[i].enabled = false;
                }
            }
        }

        if (_particleSystemsToPlay != null && DebugSettings.DisableParticles == false && _particleSystemsToPlay.Length > 0)
        {
            for (int i = 0; i < _particleSystemsToPlay.Length; i++)
            {
                if (_particleSystemsToPlay[i] != null)
                {
                    // Simulate with zero time restarts each system at its beginning, and Stop then
                    // halts it so it waits for the next Break.
                    _particleSystemsToPlay[i].Simulate(0f);
                    _particleSystemsToPlay[i].Stop();
                }
            }
        }

        // Mirrors Break: clips on this object's own Animation take priority, and the Animation
        // component list is used only when no clips are set.
        if (_animationClipsToPlay != null && _animationClipsToPlay.Length > 0)
        {
            if (GetComponent<Animation>() != null)
            {
                for (int i = 0; i < _animationClipsToPlay.Length; ++i)
                {
                    if (_animationClipsToPlay[i] != null)
                    {
                        string name = _animationClipsToPlay[i].name;
                        if (GetComponent<Animation>().GetClip(name) != null)
                        {
                            if (GetComponent<Animation>().isPlaying)
                                GetComponent<Animation>().Stop();

                            // Sampling at 0.001 seconds poses the object at the clip's first
                            // frame, which undoes the broken pose left by playback.
                            gameObject.SampleAnimation(GetComponent<Animation>()[name].clip, 0.001f);
                        }
                    }
                }
            }
        }
        else if (_animationsToPlay != null && _animationsToPlay.Length > 0)
        {
            for (int i = 0; i < _animationsToPlay.Length; ++i)
            {
                if (_animationsToPlay[i] != null && _animationsToPlay[i].clip != null)
                {
                    string name = _animationsToPlay[i].clip.name;

                    if (_animationsToPlay[i].GetClip(name))
                    {
                        if (_animationsToPlay[i].isPlaying)
                            _animationsToPlay[i].Stop();

                        _animationsToPlay[i].gameObject.SampleAnimation(_animationsToPlay[i][name].clip, 0.001f);
                    }
                }
            }
        }

        // Only direct children are visited, the same set Start recorded.
        foreach (Transform child in transform)
        {
            Vector3 originalPosition;
            if (_originalPositions.TryGetValue(child, out originalPosition))
            {
                child.position = originalPosition;
            }
        }
    }

	// Use this for initialization
	private void Start () 
	{
		_audioEmitter = gameObject.GetComponent<AudioEmitter>();
		
		if(_audioEmitter == null)
		{
			_audioEmitter = gameObject.AddComponent<AudioEmitter>();
		}
			
		if(GetComponent<Collider>() == null)
		{
			EB.Debug.LogWarning(this.gameObject.name + " is missing a collider. You should probably add one!");
		}
		else
		{
            // A trigger lets cars pass through, so OnTriggerEnter rather than a physical collision
            // drives the break.
            GetComponent<Collider>().isTrigger = true;
        }
			
		if(_breakOnAwake)
		{
			// StartCoroutine with a string finds BreakOnAwake by name, so the two must stay
			// matching.
			StartCoroutine("BreakOnAwake");
		}

        ghostLayer = LayerMask.NameToLayer("ghost");

        foreach (Transform child in transform)
        {
            _originalPositions.Add(child, child.position);
        }
	}
	
	IEnumerator BreakOnAwake()
	{
		yield return new WaitForSeconds(_breakOnAwakeDelay);
		// No car: the object breaks with no car to push back or play the sound for.
		Break(null);
	}
	
	private void Break(GameObject carObject)
	{
		if(carObject != null)
		{
            // Returning before _hasBroken is set leaves the object intact, so a later non-ghost
            // car can still break it.
            if (carObject.layer == ghostLayer)
            {
                return;
            }

			Rigidbody carRigidBody = carObject.GetComponent<Rigidbody>();

			// Scaling by mass makes the velocity change the same for any car: the impulse divided
			// by mass leaves a change of _stoppingForce, so with 100 the car loses 100 units per
			// second along its forward axis.
			Vector3 massForce = -carObject.transform.forward * _stoppingForce * carRigidBody.mass;
			carRigidBody.AddForce(massForce, ForceMode.Impulse);
		}
		
		
		
		// Needs a car whose root is tagged Player; the null car from BreakOnAwake gives no sound.
		bool doPlayAudio = carObject != null && carObject.transform.root.CompareTag("Player");
		
		_hasBroken = true;
        GetComponent<Collider>().enabled = false;


        if (_renderersToTurnOff != null && _renderersToTurnOff.Length > 0)
        {
            for (int i = 0; i < _renderersToTurnOff.Length; i++)
            {
                if (_renderersToTurnOff[i] != null)
                {
                    _renderersToTurnOff[i].enabled = false;
                }
            }
        }

        if (_renderersToTurnOn != null && _renderersToTurnOn.Length > 0)
        {
            for (int i = 0; i < _renderersToTurnOn.Length; i++)
            {
                if(_renderersToTurnOn[i] != null)
                {
                    _renderersToTurnOn[i].enabled = true;
                }
            }
        }
        if (DebugSettings.DisableParticles == false)
        {
            if (_particleCacheSystemsToPlay != null && _particleCacheSystemsToPlay.Length > 0)
            {
                for (int i = 0; i < _particleCacheSystemsToPlay.Length; i++)
                {
                    if (_particleCacheSystemsToPlay[i] != null)
                    {
                        _particleCacheSystemsToPlay[i].Play();
                    }
                }
            }

            if (_particleSystemsToPlay != null && _particleSystemsToPlay.Length > 0)
            {
                for (int i = 0; i < _particleSystemsToPlay.Length; i++)
                {
                    if (_particleSystemsToPlay[i] != null)
                    {
                        // A tiny Simulate step restarts each system before Play, so a break after
                        // a restart plays from the beginning again.
                        _particleSystemsToPlay[i].Simulate(0.001f);
                        _particleSystemsToPlay[i].Play();
                    }
                }
            }
        }

        if (_animationClipsToPlay != null && _animationClipsToPlay.Length > 0)
        {
            if (GetComponent<Animation>() != null)
            {
                // One clip is used directly; otherwise Random.Range picks an index from 0 to
                // Length minus one, e.g. 0, 1 or 2 for three clips, and if that entry is null no
                // animation plays.
                if (_animationClipsToPlay.Length == 1 && _animationClipsToPlay[0] != null)
                {
                    GetComponent<Animation>().clip = _animationClipsToPlay[0];
                    GetComponent<Animation>().Play();
                }
                else
                {
                    int chosenAnimation = UnityEngine.Random.Range(0, _animationClipsToPlay.Length);
                    
                    if (_animationClipsToPlay[chosenAnimation] != null)
                    {
                        GetComponent<Animation>().clip = _animationClipsToPlay[chosenAnimation];
                        GetComponent<Animation>().Play();
                    }
                }
            }
        }
        else if (_animationsToPlay != null && _animationsToPlay.Length > 0)
        {
            for (int i = 0; i < _animationsToPlay.Length; i++)
            {
                if (_animationsToPlay[i] != null)
                {
                    _animationsToPlay[i].Play();
                }
            }
        }
		
		// Start adds an AudioEmitter when none exists, so _audioEmitter is set here once Start has
		// run.
		if (_audioEvent != null && doPlayAudio)
		{
			_audioEmitter.Play(_audioEvent);
		}

    }
	
    void OnTriggerEnter(Collider col)
    {
        // The tag is read from the collider's transform, but the car passed to Break comes from
        // RaceManager, not from the collider.
        if (col.transform.CompareTag("Player") && _hasBroken == false)
        {
            Break(RaceManager.Instance.PlayerCarGameObject);
        }
        else if (col.transform.CompareTag("AI") && _hasBroken == false)
        {
            Break(RaceManager.Instance.OpponentCarGameObject);
        }
    }
}
