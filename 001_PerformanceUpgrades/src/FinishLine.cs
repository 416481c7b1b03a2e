/*
 * Tracks who reaches the finish first when a car's root object enters this trigger, and reacts
 * according to the race type. In getaway races only the player's first crossing counts, and it
 * forces a race win. Takedown races ignore crossings. Other races record whether the player or the
 * AI crossed first and activate a finished-race sequence event on the car's engine object.
 * OnRestartRace clears the crossing flags for a new race.
 */
using UnityEngine;

public class FinishLine : StaggeredBehaviourUpdate {
	private bool _finishLineCrossed;
	private bool _playerIsFirstAcross;
	private bool _playerCrossedFinishLine;
	private bool _opponentCrossedFinishLine;
	
	public float _splineTime;
	
	private GameObject _line;
	private GameObject _text;
	
	public FinishLine() : base(StaggeredBehaviourUpdate.eFrameUpdate.Never, StaggeredBehaviourUpdate.eFrameLateUpdate.Never, StaggeredBehaviourUpdate.eStartFrameOffset.None)
	{}
	
	/// <summary>
	/// Method that restores the finish line to a state where the player could win or lose the race
	/// Used when restarting a race
	/// </summary>
	public void OnRestartRace()
	{
		_finishLineCrossed = false;
		_playerIsFirstAcross = false;
		_playerCrossedFinishLine = false;
		_opponentCrossedFinishLine = false;
	}
	
	private void OnTriggerEnter(Collider col)
	{
		// The root object is passed on, so a hit on any child collider is handled as the whole
		// car, and the Player and AI tags are checked on that root.
		if (col != null && col.transform.root != null)
			OnCrossingFinishLine(col.transform.root.gameObject);	
	}
	
	public float _minimumHeight = 2f;
	public float _maximumHeight = 30f;
	public float _distanceForMaximumHeight = 150f;
	public float _distanceForMinimumHeight = 10f;
	public float _currentDistance = 100f;
	private bool _signSetup;
	
	public void OnCrossingFinishLine(GameObject carLocator)
	{
		DoContinuousUpdates(300);
		
		if (carLocator != null)
		{
			if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY
			 || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.GETAWAY)
			{
				// Once the race has finished, later crossings in getaway races are ignored, and
				// getaway crossings never set _finishLineCrossed.
				if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
				{
					return;
				}
				
				if (carLocator.CompareTag("Player") && !_playerCrossedFinishLine)
				{
					RaceManager.Instance.ForceRaceWin();
					_playerCrossedFinishLine = true;
				}
				return;
			}
			else if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
			{
				return;
			}
			else if (carLocator.CompareTag("AI") && !_opponentCrossedFinishLine)
			{
				_opponentCrossedFinishLine = true;
				EB.Debug.Log("Opponent crossed the finish line!");
				
				// _finishLineCrossed is still false only if nobody has crossed yet, so the first
				// crossing decides _playerIsFirstAcross.
				if (!_finishLineCrossed)
				{
					EB.Debug.Log("Opponent was first across the finish line!");
					_playerIsFirstAcross = false;
				}
				
				// Expects a CarEngine somewhere under the car's root.
				EB.Sequence.Component.Activate(carLocator.GetComponentInChildren<CarEngine>().gameObject, "AIFinishedRace", typeof(SequenceEvent_GameEvent));
			}
			else if (carLocator.CompareTag("Player") && !_playerCrossedFinishLine)
			{
				_playerCrossedFinishLine = true;
				EB.Debug.Log("Player crossed the finish line!");
				
				if (!_finishLineCrossed)
				{
					EB.Debug.Log("Player was first across the finish line!");
					_playerIsFirstAcross = true;
				}
				
				EB.Sequence.Component.Activate(carLocator.GetComponentInChildren<CarEngine>().gameObject, "PlayerFinishedRace", typeof(SequenceEvent_GameEvent));
			}
			
			// The line is marked as crossed only once the player or AI has crossed it.
			if (_playerCrossedFinishLine || _opponentCrossedFinishLine)
				_finishLineCrossed = true;
		}
	}
	
	protected override void StaggeredUpdate (float deltaTime)
	{
	}
	
	protected override void StaggeredLateUpdate (float deltaTime)
	{
		
	}
}
