using UnityEngine;

/// <summary>
/// Animates UV's of a texture in side a grid at a specified speed
/// </summary>
public class UVAnimator2 : MonoBehaviour
{
	public bool horizontal = false;
	public bool reverse = false;

	public int NumTilesU = 1;
	public int NumTilesV = 1;

	public float speed = 1.0f;

	public string TextureName = "_MainTex";

	public float delayTime = 3.0f;

	private float distanceToTravel = 0.0f;
	private float currentDistance = 0.0f;
	private float startDistance = 0.0f;
	private float targetDistance = 0.0f;
	private bool delayActive = false;
	private float currentTime = 0.0f;
	public bool refresh = false;
	private Material material;

	// tiling settings
	private float _tilingU = 1.0f;
	private float _tilingV = 1.0f;

	void Start()
	{
		if (!GetComponent<Renderer>())
		{
			enabled = false;
			return;
		}

		material = GetComponent<Renderer>().material;

		UpdateTiling();
	}

	public void UpdateTiling()
	{
		_tilingU = 1.0f / (float)NumTilesU;
		_tilingV = 1.0f / (float)NumTilesV;
		distanceToTravel = horizontal ? _tilingU : _tilingV;
	}

	/// <summary>
	/// The target is one tile (1/NumTilesU when horizontal, else 1/NumTilesV) above or below the start.
	/// </summary>
	void UpdateTarget()
	{
		// Update for next animation cycle
		if (reverse)
		{
			targetDistance = startDistance - distanceToTravel;
		}
		else
		{
			targetDistance = startDistance + distanceToTravel;
		}
	}

	void Update()
	{
		if (material != null)
		{
			// Until refresh is set or a cycle ends, targetDistance is 0, so the first slide holds
			// still.
			if (refresh)
			{
				currentTime = 0;
				currentDistance = 0.0f;
				startDistance = 0.0f;

				UpdateTiling();
				UpdateTarget();

				refresh = false;
			}

			// Lerp
			if (!delayActive)
			{
				// currentTime is normalised here, so a slide lasts 1/speed seconds.
				currentTime += Time.deltaTime * speed;
				currentTime = Mathf.Clamp(currentTime, 0.0f, 1.0f);

				currentDistance = Mathf.Lerp(startDistance, targetDistance, currentTime);

				if (currentTime >= 1.0f)
				{
					// Start delay
					delayActive = true;
					currentTime = 0;

					// Set up for delay
					startDistance = targetDistance;
					UpdateTarget();
				}
			}
			else // wait for delay timer
			{
				// Set up to go from start to end again
				if (currentTime >= delayTime)
				{
					currentTime = 0;
					delayActive = false;
				}

				currentTime += Time.deltaTime;
			}

			material.SetTextureScale(TextureName, new Vector2(_tilingU, _tilingV));

			if (horizontal) // move uv's across uv's U
			{
				material.SetTextureOffset(TextureName, new Vector2(currentDistance, 0.0f));
			}
			else // move uv's up uv's V
			{
				material.SetTextureOffset(TextureName, new Vector2(0.0f, currentDistance));
			}
			
			// On slow devices it stops after one frame, freezing the current offset.
			if (PerformanceManager.Instance.SlowDevice)
			{
				enabled = false;
			}
		}
	}
}
