/*
 * Shows one cell of a NumTilesU by NumTilesV texture grid. The cell advances by SpeedU per second
 * since level load, or is picked at random each frame.
 */
using UnityEngine;

/// <summary>
/// Animates UV's of a texture in side a grid at a specified speed
/// </summary>
public class UVAnimator : MonoBehaviour
{
	public bool bRandomize = false;
	public int NumTilesU = 1;
	public int NumTilesV = 1;

	public float SpeedU = 1.0f;
	public float SpeedV = 1.0f;

	public string TextureName = "_MainTex";

	// tiling settings
	private float _tilingU = 1.0f;
	private float _tilingV = 1.0f;

	bool _paused = false;

	void Start()
	{
		// Tile counts must be nonzero; zero gives infinite tiling and a modulo by zero below.
		_tilingU = 1.0f / (float)NumTilesU;
		_tilingV = 1.0f / (float)NumTilesV;
	}

	void Update()
	{
		if (!GetComponent<Renderer>())
		{
			enabled = false;
			return;
		}

		if (!_paused)
		{
			Material _material = GetComponent<Renderer>().material;
			if (_material != null)
			{
				int totalTiles = NumTilesU * NumTilesV;
				// With a 4 by 2 grid, SpeedU 3 and 2.5 seconds, (int)7.5 % 8 is 7, so offsetU is 3
				// and offsetV is 1, giving the offset (0.75, 0.5).
				int modTile = (int)(Time.timeSinceLevelLoad * SpeedU) % totalTiles;
				if (bRandomize)
				{
					modTile = Random.Range(0, totalTiles);
				}

				int offsetU = modTile % NumTilesU;
				int offsetV = modTile / NumTilesU;

				_material.SetTextureScale(TextureName, new Vector2(_tilingU, _tilingV));
				_material.SetTextureOffset(TextureName, new Vector2(_tilingU * offsetU, _tilingV * offsetV));

				// On slow devices the script stops after applying one tile, so the material stays
				// on that cell.
				if (PerformanceManager.Instance.SlowDevice)
				{
					enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Pausing freezes the offset, but time since level load keeps running, so resuming jumps to
	/// the current tile.
	/// </summary>
	public void TogglePause(bool paused)
	{
		_paused = paused;
	}
}
