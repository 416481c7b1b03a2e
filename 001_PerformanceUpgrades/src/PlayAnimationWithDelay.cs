/*
 * Starts the object's Animation once, after a random wait between _minimumDelay and _maximumDelay
 * seconds, and then disables itself.
 */
using UnityEngine;

public class PlayAnimationWithDelay : MonoBehaviour
{
	public float _minimumDelay;
	public float _maximumDelay = 2f;

	private Animation _animation;
	private float _randomDelay;
	private float _delayTimer;

	void Start()
	{
		_animation = gameObject.GetComponent<Animation>();

		_randomDelay = Random.Range(_minimumDelay, _maximumDelay);
	}

	void Update()
	{
		if (_animation != null)
		{
			// The script disables itself after playing, and also at once when there is no
			// Animation, so Update stops running.
			_delayTimer += Time.deltaTime;

			if (_delayTimer > _randomDelay)
			{
				_animation.Play();
				enabled = false;
			}
		}
		else
		{
			enabled = false;
		}
	}
}
