/*
 * When the player enters this trigger, it sets whether the local player can fail and sets the
 * takedown win cinematic jump amount on each AI driver that is present. CAN_FAIL enables failing
 * and zeroes the jump; CANNOT_FAIL disables failing and applies _takedownWinCinematicJumpAmount.
 * Unlike the other triggers, this one checks the collider's own tag rather than its root's, and it
 * needs a local player controller.
 */
using UnityEngine;

public class ToggleCanFail : MonoBehaviour
{
    public enum MODE
    {
        CAN_FAIL = 0,
        CANNOT_FAIL = 1,
    }

    public MODE _mode;
    /// <summary>
    /// Jump amount applied in CANNOT_FAIL mode; CAN_FAIL always uses 0.
    /// </summary>
    public float _takedownWinCinematicJumpAmount = 50.0f;

    private void OnTriggerEnter(Collider col)
    {
        if (col.transform.tag == "Player" && RaceManager.Instance.LocalPlayerController != null) {
            switch (_mode) {
                case MODE.CAN_FAIL: {
                    RaceManager.Instance.LocalPlayerController.CanFail = true;
                    if (RaceManager.Instance.LocalAiDriver != null) {
                        // Both drivers must be CollisionControlledAiDriver; the direct cast throws
                        // InvalidCastException for any other type.
                        CollisionControlledAiDriver CollisionAiDriver = (CollisionControlledAiDriver)RaceManager.Instance.LocalAiDriver;
                        CollisionAiDriver.TakedownWinCinematicJumpAmount = 0.0f;
                    }
                    if (RaceManager.Instance.OpponentAiDriver != null) {
                        CollisionControlledAiDriver CollisionAiDriver = (CollisionControlledAiDriver)RaceManager.Instance.OpponentAiDriver;
                        CollisionAiDriver.TakedownWinCinematicJumpAmount = 0.0f;
                    }
                }
                break;

                case MODE.CANNOT_FAIL: {
                    RaceManager.Instance.LocalPlayerController.CanFail = false;
                    if (RaceManager.Instance.LocalAiDriver != null) {
                        CollisionControlledAiDriver CollisionAiDriver = (CollisionControlledAiDriver)RaceManager.Instance.LocalAiDriver;
                        CollisionAiDriver.TakedownWinCinematicJumpAmount = _takedownWinCinematicJumpAmount;
                    }
                    if (RaceManager.Instance.OpponentAiDriver != null) {
                        CollisionControlledAiDriver CollisionAiDriver = (CollisionControlledAiDriver)RaceManager.Instance.OpponentAiDriver;
                        CollisionAiDriver.TakedownWinCinematicJumpAmount = _takedownWinCinematicJumpAmount;
                    }
                }
                break;
            }
        }
    }
}
