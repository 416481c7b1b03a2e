/*
 * Runs a repeating rocket attack on the player car. After a random wait, it spends a lead-up
 * period steering a target reticle toward a point a fixed distance ahead on the track spline, then
 * fires, crashing traffic cars near that point and ending the race as a failure if the player is
 * in the targeted lane. LateUpdate drives the three-state cycle with one shared timer that each
 * transition resets, and Reset returns to waiting once the explosion time has passed. A coroutine
 * toggles the reticle's blinking renderers at an interval that shrinks during targeting.
 */
using UnityEngine;
using System.Collections;
using EB.Sequence;

public class StathamModeController : MonoBehaviour
{
    #region State Variables
    public enum STATHAM_STATE
    {
        IN_BETWEEN_ROCKETS = 0,
        TARGETTING = 1,
        FIRING = 2
    }
    #endregion

    private StathamTarget _stathamTarget;

    private AiDriver _playerAiDriver;
    private GameObject _targetModel;
    private GameObject _targetReticle;
    private ParticleSystem _explosionParticleSystem;
    private float _timer;
    private float _explosionLifetime = 2.0f;
    private float _currentTimeLimit;
    private int _currentLane;
    private float _splineTimeToUse;
    private float _targetSplineTimeAheadOfPlayer;
    private Renderer[] _fillZero;
    private Renderer[] _fillOne;
    private Renderer[] _fillTwo;
    private Renderer[] _blinkingObjects;
    private bool _fillOneVisible = false;
    private bool _fillTwoVisible = false;

    private STATHAM_STATE _currentState;

    private void Start()
    {
        _playerAiDriver = this.gameObject.GetComponent<AiDriver>();

        // The reticle starts at y -100 and is eased toward the track from there once targeting
        // begins.
        _targetReticle = (GameObject)Instantiate(Resources.Load("Gameplay_Prefabs/Statham_Target"), new Vector3(0, -100, 0), Quaternion.identity);
        _targetReticle.name = "Target_Reticle";
        _stathamTarget = _targetReticle.GetComponent<StathamTarget>();
        _fillZero = _stathamTarget._targetFill_0;
        _fillOne = _stathamTarget._targetFill_1;
        _fillTwo = _stathamTarget._targetFill_2;
        _blinkingObjects = _stathamTarget._blinkingObjects;

        _explosionParticleSystem = _stathamTarget._particleSystem;
        _targetModel = _stathamTarget._target;

        // Converts a track distance to a fraction of spline time by dividing by the spline length;
        // e.g. 100 units on a 2000-unit spline gives 0.05.
        _targetSplineTimeAheadOfPlayer = GameplayTuning.Instance.STATHAM_DISTANCE_AHEAD_OF_PLAYER_FOR_TARGET / TrackGenerator.Instance.Spline.SplineLength;
        _currentTimeLimit = UnityEngine.Random.Range(GameplayTuning.Instance.STATHAM_MIN_TIME_BETWEEN_ROCKETS, GameplayTuning.Instance.STATHAM_MAX_TIME_BETWEEN_ROCKETS);

        // The integer Range excludes its maximum, so the first lane is 0 to 3; later rounds take
        // the player's lane in Reset.
        _currentLane = UnityEngine.Random.Range(0, 4);

        StartCoroutine(StartBlinking());
    }

    private void LateUpdate()
    {
        // After the race finishes, the target model and all fill renderers are hidden every frame
        // and the cycle stops; blinking renderers are left as they are.
        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED) {
            _targetModel.GetComponent<Renderer>().enabled = false;
            for (int i = 0; i < _fillZero.Length; i++) {
                _fillZero[i].enabled = false;
            }
            for (int i = 0; i < _fillOne.Length; i++) {
                _fillOne[i].enabled = false;
            }
            for (int i = 0; i < _fillTwo.Length; i++) {
                _fillTwo[i].enabled = false;
            }
            return;
        }

        if (RaceManager.Instance.RaceNotStarted) {
            return;
        }

        // The shared timer only advances once the race has started, so the first wait counts from
        // the start.
        _timer += UnityEngine.Time.deltaTime;

        switch (_currentState) {
            case STATHAM_STATE.IN_BETWEEN_ROCKETS: {	
                if (_timer >= _currentTimeLimit) {
                    BeginTargetting();
                }
            }
            break;

            case STATHAM_STATE.TARGETTING: {
                UpdateTargetPosition();

                if (_timer >= _currentTimeLimit) {
                    FireRocket();
                }
            }
            break;

            case STATHAM_STATE.FIRING: {
                if (_timer >= _currentTimeLimit) {
                    Reset();
                }
            }
            break;
        }
    }

    private void BeginTargetting()
    {
        _currentTimeLimit = GameplayTuning.Instance.STATHAM_ROCKET_LEAD_UP_TIME;
        _currentState = STATHAM_STATE.TARGETTING;
        _timer = 0.0f;
    }

    private void UpdateTargetPosition()
    {
        // The aim point follows the local player at a fixed spline-time offset, and the reticle
        // eases toward it by deltaTime * 10 of the gap each frame; at 60 fps that is about a sixth
        // of the remaining gap per frame.
        _splineTimeToUse = RaceManager.Instance.LocalAiDriver.ActualSplineTime + _targetSplineTimeAheadOfPlayer;
        _targetReticle.transform.position = Vector3.Lerp(_targetReticle.transform.position, TrackGenerator.Instance.Spline.GetPosition(_splineTimeToUse, _currentLane), Time.deltaTime * 10.0f);
        _targetReticle.transform.forward = Vector3.Lerp(_targetReticle.transform.forward, TrackGenerator.Instance.Spline.GetForward(_splineTimeToUse, _currentLane), Time.deltaTime * 10.0f);
        // Spins the model one radian per second of lead-up, since _timer * Rad2Deg turns seconds
        // read as radians into degrees.
        _targetModel.transform.localEulerAngles = new Vector3(0, _timer * Mathf.Rad2Deg, 0);

        // Fill stages follow lead-up time: past 2 s _fillTwo is enabled and past 1 s _fillOne,
        // each once per round via its flag. In the first second of a later round, leftover stages
        // are hidden and _fillZero is enabled. If the lead-up is under 2 s, stage two never
        // appears.
        if (_timer > 2.0f) {
            if (!_fillTwoVisible) {
                for (int i = 0; i < _fillTwo.Length; i++) {
                    _fillTwo[i].enabled = true;
                }
                _fillTwoVisible = true;
            }
        } else if (_timer > 1.0f) {
            if (!_fillOneVisible) {
                for (int i = 0; i < _fillOne.Length; i++) {
                    _fillOne[i].enabled = true;
                }
                _fillOneVisible = true;
            }
        } else {
            if (_fillOneVisible || _fillTwoVisible) {
                for (int i = 0; i < _fillZero.Length; i++) {
                    _fillZero[i].enabled = true;
                }
                for (int i = 0; i < _fillOne.Length; i++) {
                    _fillOne[i].enabled = false;
                }
                for (int i = 0; i < _fillTwo.Length; i++) {
                    _fillTwo[i].enabled = false;
                }
                _fillOneVisible = false;
                _fillTwoVisible = false;
            }
        }
    }

    /// <summary>
    /// Blink interval in seconds, cut by 15% after each blink during targeting and restored by
    /// Reset: 0.4, 0.34, 0.289 and so on.
    /// </summary>
    private float blinkTimer = 0.4f;
    private int blinkNumber;

    private void FireRocket()
    {
        // The firing state lasts _explosionLifetime, 2 s, before LateUpdate calls Reset.
        _currentTimeLimit = _explosionLifetime;
        _currentState = STATHAM_STATE.FIRING;

        if (_explosionParticleSystem != null) {
            _explosionParticleSystem.Stop();
            _explosionParticleSystem.Play();
        }

        EB.Sequence.Component.Activate(gameObject, "OnStathamRocketExplosion", typeof(SequenceEvent_GameEvent));

        // The blast covers 20 track units either side of the aim point, in spline time; e.g. on a
        // 1000-unit spline with the aim at 0.5, cars strictly between 0.48 and 0.52 are checked.
        float rocketLength = 20.0f / TrackGenerator.Instance.Spline.SplineLength;
        float minTime = _splineTimeToUse - rocketLength;
        float maxTime = _splineTimeToUse + rocketLength;

        for (int i = 0; i < TrackGenerator.Instance._trafficManager.AiTrafficVehicles.Count; ++i) {
            if (TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].CurrentTime > minTime
                && TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].CurrentTime < maxTime)
            {
                // dif is the car's lane minus the targeted lane. Values -1, 0 and 1 crash the car
                // with a right, behind or left hit event; cars two or more lanes away are spared.
                int dif = TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].lane - _currentLane;
                if (dif == -1) { // RIGHT
                    TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].Crash();
                    EB.Sequence.Component.Activate(TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].gameObject, "OnRocketTrafficCarHitFromRight", typeof(SequenceEvent_GameEvent));
                } else if (dif == 0) {
                    TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].Crash();
                    EB.Sequence.Component.Activate(TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].gameObject, "OnRocketTrafficCarHitFromBehind", typeof(SequenceEvent_GameEvent));
                } else if (dif == 1) {
                    TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].Crash();
                    EB.Sequence.Component.Activate(TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].gameObject, "OnRocketTrafficCarHitFromLeft", typeof(SequenceEvent_GameEvent));
                }
            }
        }

        // The player is judged by lane alone, not by distance along the spline, so being in the
        // targeted lane when the rocket fires always fails the race.
        if (_currentLane == _playerAiDriver.CurrentLane) {
            EB.Sequence.Component.Activate(null, "OnRocketPlayerCarHit", typeof(SequenceEvent_GameEvent));
            RaceManager.Instance.LocalPlayerController.StathamStatus = PlayerController.STATHAM_STATUS.RACE_COMPLETE_FAIL;
            RaceManager.Instance.EndRace(RaceManager.Instance.PlayerCarGameObject, false);
        }
 
        // Restarts the shared timer so the firing state measures its 2 s from the blast.
        _timer = 0.0f;
    }

    IEnumerator StartBlinking()
    {
        // This timer is separate from _timer. It pauses outside targeting but is never cleared
        // there, so leftover time carries into the next round.
        float timer = 0.0f;
        while (true)
        {
            if (_currentState == STATHAM_STATE.TARGETTING) {
                timer += UnityEngine.Time.deltaTime;
                if (timer > blinkTimer) {
                    Blink();
                    blinkTimer *= 0.85f;
                    blinkNumber++;
                    timer = 0.0f;
                }
            }
            // Resumes after the frame is rendered, so the check runs once per frame.
            yield return new WaitForEndOfFrame();
        }
    }

    void Blink()
    {
        for (int i = 0; i < _blinkingObjects.Length; i++) {
            // Each renderer flips its own state, so renderers that start in different states stay
            // out of step.
            _blinkingObjects[i].enabled = !_blinkingObjects[i].enabled;
        }
    }

    /// <summary>
    /// Called from LateUpdate after firing. It aims the next round at the player's current lane,
    /// draws a new random wait and restores the blink interval.
    /// </summary>
    public void Reset()
    {
        _currentState = STATHAM_STATE.IN_BETWEEN_ROCKETS;
        _currentLane = _playerAiDriver.CurrentLane;
        _timer = 0.0f;
        _currentTimeLimit = UnityEngine.Random.Range(GameplayTuning.Instance.STATHAM_MIN_TIME_BETWEEN_ROCKETS, GameplayTuning.Instance.STATHAM_MAX_TIME_BETWEEN_ROCKETS);
        blinkTimer = 0.4f;
    }
}
