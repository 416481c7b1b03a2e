/*
 * Moves the object at _speed along _direction in local space. Once the counted distance exceeds
 * _distanceBeforeLoop, it snaps back to its start.
 */
using UnityEngine;

public class TranslateAtSpeed : MonoBehaviour {

	public Vector3 _direction;
	public float _speed;
	public float _distanceBeforeLoop;
	public bool _refresh = false;

	private float _totalDistanceTravelled = 0;
	private Vector3 _initialLocation = Vector3.zero;
	private Vector3 _velocity = Vector3.zero;

	// Use this for initialization
	void Start () {
		Initialize();
	}
	
	// Update is called once per frame
	void Update () {
		// Setting _refresh takes the current position as the new loop start and picks up edited
		// speed or direction.
		if (_refresh)
		{
			Initialize();
			_refresh = false;
		}

		if (_distanceBeforeLoop > 0 && _totalDistanceTravelled > _distanceBeforeLoop)
		{
			_totalDistanceTravelled = 0;
			transform.position = _initialLocation;
		}

		// Distance counts only _speed, not the direction's length. With _speed 2 and a loop of 10,
		// the reset comes after about five seconds.
		_totalDistanceTravelled += _speed * Time.deltaTime;

		// Translate defaults to local space, so the object's rotation affects the path.
		transform.Translate(new Vector3(_velocity.x * Time.deltaTime, _velocity.y * Time.deltaTime, _velocity.z * Time.deltaTime));
	}

	void Initialize()
	{
		_initialLocation = gameObject.transform.position;
		_velocity = _speed * _direction;
	}
}
