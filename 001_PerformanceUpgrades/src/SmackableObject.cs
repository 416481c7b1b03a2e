/*
 * Makes a prop react when something enters its trigger. It is either swapped for physics pieces or
 * launched whole along the hitter's forward direction. A timer then turns the pieces solid after
 * one second and destroys the object after three.
 */
using UnityEngine;

public class SmackableObject : MonoBehaviour
{
	public bool BreakIntoPieces = false;
	public GameObject[] Pieces;

	private float timer = 0;
	private bool timerOn = false;
	private bool _becomeSolid = false;
	private float speed = 20.0f;

	void OnTriggerEnter(Collider col)
	{
		//Find car speed
		CarEngine _carEngine = col.transform.root.GetComponentInChildren<CarEngine>();
		// Uses the hitting car's engine speed, or a fixed 20 when no CarEngine is found under the
		// collider's root.
		float _speed = 0.0f;
		if (_carEngine != null)
		{
			_speed = _carEngine.EngineSpeed;
		}
		else
		{
			_speed = speed;
		}

		// Hides and de-collides the whole object so that only the pieces show. Every entry in
		// Pieces must have a Renderer and a Rigidbody.
		if (BreakIntoPieces)
		{
			if (GetComponent<Renderer>() != null)
				GetComponent<Renderer>().enabled = false;
			if (GetComponent<Collider>() != null)
				GetComponent<Collider>().enabled = false;
			for (int i = 0; i < Pieces.Length; i++)
			{
				Pieces[i].GetComponent<Renderer>().enabled = true;
				Pieces[i].GetComponent<Rigidbody>().isKinematic = false;
				Pieces[i].GetComponent<Rigidbody>().useGravity = true;
				_becomeSolid = true;
				// The integer Random.Range overload excludes its maximum, so the random jitter is
				// -2..1 sideways and 5..9 upward, on top of a fixed 3 upward.
				Pieces[i].GetComponent<Rigidbody>().velocity = col.transform.forward * _speed + new Vector3(0, 3,
					0) + new Vector3(Random.Range(-2, 2), Random.Range(5, 10), Random.Range(-2, 2));
				Pieces[i].GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-50, 50), Random.Range(-50, 50),
					Random.Range(-50, 50)));
			}
		}
		else
		{
			GetComponent<Rigidbody>().isKinematic = false;
			GetComponent<Rigidbody>().useGravity = true;
			GetComponent<Rigidbody>().velocity = col.transform.forward * _speed + new Vector3(0, Random.Range(5,
				10), 0);
			GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-50, 50), Random.Range(-50, 50), Random.Range(
				-50, 50)));
		}
		// A later trigger entry launches again but does not reset the timer.
		timerOn = true;
	}

	void Update()
	{
		if (timerOn)
		{
			timer += Time.deltaTime;
			// The pieces' colliders switch on once, after one second. Destruction is checked on
			// later frames, once the timer passes three seconds.
			if (timer > 1.0f && _becomeSolid)
			{
				for (int i = 0; i < Pieces.Length; i++)
				{
					Pieces[i].GetComponent<Collider>().enabled = true;
					Pieces[i].GetComponent<Collider>().isTrigger = false;
				}
				_becomeSolid = false;
			}
			else if (timer > 3.0f)
				Destroy(gameObject);
		}
	}
}
