/*
 * Switches the race to its second mode when the player's root object enters this trigger.
 */
using UnityEngine;

public class SwitchGameModeTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider col)
    {
        if (col.transform.root.CompareTag("Player")) {
            RaceManager.Instance.ModeState = RaceManager.MODE_STATE.SECOND_MODE;	
        }
    }
}
