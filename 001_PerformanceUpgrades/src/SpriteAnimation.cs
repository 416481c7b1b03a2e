/*
 * Plays a sprite sheet by moving the material's texture offset one cell per frame at _FPS. The
 * frame wraps at _numberOfFrames. Pressing Q toggles a stop and resets to frame 0. While stopped,
 * W and E step one frame back or forward.
 */
using UnityEngine;

public class SpriteAnimation : MonoBehaviour
{
	public int _numberOfColumns;
	public int _numberOfRows;
	public int _numberOfFrames;
	public int _FPS;
	public bool _randomStartFrame;

	private float _xOffset;
	private float _yOffset;
	private float _columnOffset;
	private float _rowOffset;
	private float _timer;
	private float _frameTime;

	private int _currentFrame;
	private bool _stopped;

	// Use this for initialization
	void Start()
	{
		// The columns, rows, FPS and frame count must be nonzero; SetFrame's integer division and
		// modulo throw on zero columns.
		_columnOffset = 1.0f / _numberOfColumns;
		_rowOffset = 1.0f / _numberOfRows;

		GetComponent<Renderer>().material.mainTextureScale = new Vector2(_columnOffset, _rowOffset);
		_frameTime = 1.0f / _FPS;

		if (_randomStartFrame)
		{
			// The integer overload gives 0 to _numberOfFrames - 1.
			_currentFrame = Random.Range(0, _numberOfFrames);
			SetFrame(_currentFrame);
		}
		else
		{
			_currentFrame = 0;
		}
	}

	// Update is called once per frame
	void Update()
	{
		
		_timer += Time.deltaTime;
		// _timer keeps growing while stopped, so the first frame after resuming advances at once.
		if (_timer > _frameTime && !_stopped)
		{
			_currentFrame++;
			SetFrame(_currentFrame % _numberOfFrames);
			_timer = 0;
		}

		if(Input.GetKeyDown(KeyCode.Q))
		{
			_stopped = !_stopped;
			_currentFrame = 0;
			SetFrame(_currentFrame);
		}
		
		if(_stopped)
		{
			if(Input.GetKeyDown(KeyCode.W))
			{
				_currentFrame--;
				SetFrame(_currentFrame);
			}
			else if(Input.GetKeyDown(KeyCode.E))
			{
				_currentFrame++;
				SetFrame(_currentFrame);
			}
		}
	}

	private void SetFrame(int frameNumber)
	{
		// Despite the names, column is the sheet row and row is the column. With 4 columns, frame
		// 6 gives column 1 and row 2, so the offset is (0.5, -_rowOffset).
		int column = (int)frameNumber / _numberOfColumns;
		int row = frameNumber % _numberOfColumns;

		GetComponent<Renderer>().material.mainTextureOffset = new Vector2(_columnOffset * row, -_rowOffset * column);
	}

	/// <summary>
	/// Sets the stop flag without resetting the frame, unlike the Q key.
	/// </summary>
	public void TogglePause(bool paused)
	{
		_stopped = paused;
	}

}
