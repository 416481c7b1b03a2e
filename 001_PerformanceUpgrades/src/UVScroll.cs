/*
 * Scrolls the material's texture offset at a set speed while the player's car engine is running.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
	public float _animSpeedX = 1;	// the speed at which the UV Offset is animated
	public float _animSpeedY;		// the speed at which the UV Offset is animated

	private Material _mat;

	private CarEngine _playerCar;

	bool _paused = false;

	void Start()
	{
		if (GetComponent<Renderer>() != null)
		{
			_mat = GetComponent<Renderer>().material;
		}
		else
		{
			EB.Debug.Log("OBJECT HAS NO RENDERER!");
		}

		// The player car is found once, in Start; if the LOCATOR_PLAYER object or its CarEngine is
		// missing, the scroll never runs.
		GameObject _playerTransform = GameObject.Find("LOCATOR_PLAYER");
		if (_playerTransform != null)
		{
			_playerCar = _playerTransform.GetComponentInChildren<CarEngine>();
		}

	}

	void Update()
	{
		if (_mat != null && _playerCar != null && !_paused && _playerCar.EngineOn)
		{
			// The offset keeps growing without wrapping, and depends on the texture repeating.
			_mat.mainTextureOffset += new Vector2(_animSpeedX * Time.deltaTime, _animSpeedY * Time.deltaTime);
		}
	}

	public void TogglePause(bool paused)
	{
		_paused = paused;
	}

	/// <summary>
	/// Takes effect on the next frame, and scrolling continues from the current offset.
	/// </summary>
	public void SetSpeed(Vector2 newSpeed)
	{
		_animSpeedX = newSpeed.x;
		_animSpeedY = newSpeed.y;
	}
}
