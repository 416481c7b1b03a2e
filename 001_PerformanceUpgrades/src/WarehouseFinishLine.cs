/*
 * Shows how many seconds remain before the local player's race time reaches the limit taken from
 * the race data, blinks the gate as that limit nears, and turns it red once it passes. Start
 * records each child mesh tint and label colour, keyed by GameObject, so EverythingReset can
 * restore them. Update polls the player controller every frame and retries the lookup until one
 * exists. The _blink, _everythingRed and _everythingGreen flags make each effect start only once.
 */
using UnityEngine;
using System.Collections;

public class WarehouseFinishLine : MonoBehaviour {
	private PlayerController _localPlayerController;
	
	private UILabel _checkPointText;
	
	private bool _blink = false;
	private bool _everythingRed = false;
	private bool _everythingGreen = false;
	private Hashtable _originalColors = new Hashtable();

	public float _timeToBeat;
	private float _timeDifference;
	
	// Use this for initialization
	void Start () 
	{		
		SetupLocalPlayer();
		
		_checkPointText = EB.Util.GetObjectExactMatch(gameObject, "seconds_lbl").GetComponent<UILabel>();
		
		// Hashtable.Add throws if a GameObject is already a key, so a child carrying both a
		// MeshRenderer and a UILabel would stop Start here.
		foreach(MeshRenderer mesh in gameObject.GetComponentsInChildren<MeshRenderer>())
		{
			if(mesh != null)
			{
				if(mesh.name != "gate_bg") 
					_originalColors.Add (mesh.gameObject, mesh.material.GetColor("_TintColor"));
			}
		}
		
		foreach(UILabel lbl in gameObject.GetComponentsInChildren<UILabel>())
		{
			_originalColors.Add (lbl.gameObject, lbl.color);
		}

		// The first objective of the current race is the limit, compared directly against
		// TotalRaceTime.
		_timeToBeat = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId).ObjectiveList[0];
		
	}

	void SetupLocalPlayer()
	{
		GameObject locator = GameObject.Find("LOCATOR_PLAYER");
		_localPlayerController = locator.GetComponentInChildren<PlayerController>();
	}
		
	
	// Update is called once per frame
	void Update () 
	{
		
		if(_localPlayerController == null)
		{
			SetupLocalPlayer();
			return;
		}
		
		_timeDifference = _localPlayerController.TotalRaceTime - _timeToBeat;
		// Shows the time left, clamped to 0 to 99 with three decimals; a race time of 40.5 against
		// a limit of 45 shows 4.500.
		_checkPointText.text = Mathf.Clamp(-_timeDifference,0,99).ToString("0.000");

		// Once the limit is reached the gate goes red, unless it is already green.
		if(-_timeDifference <= 0f)
		{
			if(!_everythingRed && !_everythingGreen)
			{
				EverythingRed();
			}
		}
		else if(-_timeDifference < 3f)
		{
			// The flag stays set after EverythingRed stops the coroutine, so Blink starts only
			// once per instance.
			if(!_blink)
				StartCoroutine("Blink");
		}

		
	}
	
	IEnumerator Blink()
	{
		_blink = true;
		Color originalColorLine = new Color(1.0f,0.2745098f,0.0f,70.0f/255.0f);
		Color originalColorGlow = new Color(1.0f,0.40f,0.0f,70.0f/255.0f);
		// Each 0.6 second cycle first sets meshes yellow with the original label colours, then
		// sets meshes to the glow colour with yellow labels.
		while(_blink)
		{
			foreach(MeshRenderer mesh in gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				if(mesh != null)
				{
					mesh.material.SetColor("_TintColor", Color.yellow);
				}
			}
			
			foreach(UILabel lbl in gameObject.GetComponentsInChildren<UILabel>())
			{
				lbl.color = (Color)_originalColors[lbl.gameObject];
			}
			yield return new WaitForSeconds(.30f);
			
			
			foreach(MeshRenderer mesh in gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				if(mesh != null)
				{
					mesh.material.SetColor("_TintColor", originalColorGlow);
				}
			}
			
			foreach(UILabel lbl in gameObject.GetComponentsInChildren<UILabel>())
			{
				lbl.color = Color.yellow;
			}
			yield return new WaitForSeconds(.30f);
		}
	}
	
	void EverythingReset()
	{
		_everythingRed = false;
		_everythingGreen = false;
		
		foreach(MeshRenderer mesh in gameObject.GetComponentsInChildren<MeshRenderer>())
		{
			if(mesh != null && mesh.name != "gate_bg")
			{
				// Skips gate_bg because Start stored no colour for it, and the cast would fail on
				// a missing key.
				mesh.material.SetColor("_TintColor", (Color)_originalColors[mesh.gameObject]);
			}
		}
		
		foreach(UILabel lbl in gameObject.GetComponentsInChildren<UILabel>())
		{
			lbl.color = (Color)_originalColors[lbl.gameObject];
		}
		
		_timeDifference = _localPlayerController.TotalRaceTime - _timeToBeat;
		_checkPointText.text = Mathf.Clamp(-_timeDifference,0,99).ToString("0.000");
	}
	
	
	void EverythingRed()
	{
		if(!_everythingRed)
		{
			// Stopping by name only works because Update started Blink with the same string.
			StopCoroutine("Blink");
			Color red = new Color(1.000f,0.000f,0.000f,70.0f/255.0f);
			_everythingRed = true;
			foreach(MeshRenderer mesh in gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				if(mesh != null)
				{
					mesh.material.SetColor("_TintColor", red);
				}
			}
			
			foreach(UILabel lbl in gameObject.GetComponentsInChildren<UILabel>())
			{
				lbl.color = Color.red;
			}
		}
	}

	void EverythingGreen()
	{
		if(!_everythingGreen)
		{
			StopCoroutine("Blink");
			Color green = new Color(0.000f,1.000f,0.000f,70.0f/255.0f);
			_everythingGreen = true;
			foreach(MeshRenderer mesh in gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				if(mesh != null)
				{
					mesh.material.SetColor("_TintColor", green);
				}
			}
			
			foreach(UILabel lbl in gameObject.GetComponentsInChildren<UILabel>())
			{
				lbl.color = Color.green;
			}
		}
	}


}
