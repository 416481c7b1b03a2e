/*
 * Plays an audio event when a root object tagged Player or AI enters this trigger. Each tag's case
 * plays at most once per component, because its flag is set and never cleared here. A player entry
 * is checked first, so an object can only fire the opponent case if the player case does not
 * apply. The volume can be scaled by the local player's engine speed between two tuned km/h
 * limits.
 */
using UnityEngine;

[RequireComponent(typeof(AudioEmitter))]
public class PlayOneShotTrigger : MonoBehaviour {

  public AudioEvent _audioEvent;
  public bool _requireMinimumSpeed;
  public bool _playOnPlayerTriggerEnter = true;
  public bool _playOnOpponentTriggerEnter = false;

  private AudioEmitter _audioEmitter;
  private bool _triggeredByPlayer;
  private bool _triggeredByOpponent;

  private void Awake() {
    _audioEmitter = gameObject.GetComponent<AudioEmitter>();
  }

  private void OnTriggerEnter(Collider col) {
    if (_playOnPlayerTriggerEnter 
      && col.transform.root.CompareTag("Player") 
      && !_triggeredByPlayer) {

      float speedFactor = 1.0f;
      if (_requireMinimumSpeed && RaceManager.Instance.LocalPlayerCarEngine != null) {
        // EngineSpeed times 3.6 is compared against the km/h limits. With limits of 50 and 150, a
        // speed of 25 gives 90, so the factor is (90-50)/100 = 0.4. Speeds below the minimum clamp
        // to 0.
        speedFactor = Mathf.Clamp01(
          (RaceManager.Instance.LocalPlayerCarEngine.EngineSpeed * 3.6f - AudioTuning.Instance.DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH) /
          (AudioTuning.Instance.DRIVE_BY_WHOOSH_MAXIMUM_SPEED_KMH - AudioTuning.Instance.DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH));
      }
      _audioEmitter.SetVolumeScalar(speedFactor);
      _audioEmitter.Play(_audioEvent);
      _triggeredByPlayer = true;
    } else if (_playOnOpponentTriggerEnter 
           && col.transform.root.CompareTag("AI")
           && !_triggeredByOpponent) {

      float speedFactor = 1.0f;
      // This also uses the local player's engine speed, not the opponent's.
      if (_requireMinimumSpeed && RaceManager.Instance.LocalPlayerCarEngine != null) {
        speedFactor = Mathf.Clamp01(
          (RaceManager.Instance.LocalPlayerCarEngine.EngineSpeed * 3.6f - AudioTuning.Instance.DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH) /
          (AudioTuning.Instance.DRIVE_BY_WHOOSH_MAXIMUM_SPEED_KMH - AudioTuning.Instance.DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH));
      }
      _audioEmitter.SetVolumeScalar(speedFactor);
      _audioEmitter.Play(_audioEvent);
      _triggeredByOpponent = true;
    }
  }
}
