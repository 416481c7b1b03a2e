/*
 * When the player enters this trigger, it can start the police chopper section, and then, only
 * while the chopper reports being in that section, hands it the new target height and path. An
 * INACTIVE path deactivates the chopper and any other path activates it. Nothing happens when no
 * chopper instance exists.
 */
using UnityEngine;

public class SetPoliceChopperHeight : MonoBehaviour
{
    public float TargetHeight = 0;
    public PoliceChopper.ChopperPath NewPath = PoliceChopper.ChopperPath.RIGHT;
    public bool StartsChopperSection = false;

    private void OnTriggerEnter(Collider col)
    {
        if (col.transform.root.CompareTag("Player")  && PoliceChopper.Instance != null) {

            if (StartsChopperSection) {
                PoliceChopper.Instance.BeginSection();
            }

            if (PoliceChopper.Instance.InChopperSection) {		
                PoliceChopper.Instance.TargetHeight = TargetHeight;
                PoliceChopper.Instance.CurrentChopperPath = NewPath;
                if (NewPath == PoliceChopper.ChopperPath.INACTIVE)
                {
                    PoliceChopper.Instance.SetActive(false);
                }
                else
                {
                    PoliceChopper.Instance.SetActive(true);
                }
            }
        }
    }
}
