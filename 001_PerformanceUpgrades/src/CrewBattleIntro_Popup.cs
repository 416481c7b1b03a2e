/*
 * Shows a crew-battle intro popup that closes, with the same back sound, when the continue arrow,
 * the continue label or the background is clicked.
 */
using UnityEngine;

public class CrewBattleIntro_Popup : Window 
{
    protected override void SetupWindow () 
    {           
        GameObject continueArrow = EB.Util.GetObjectExactMatch(gameObject, "ContinueArrow");
        UIEventListener.Get(continueArrow).onClick = delegate(GameObject go) 
        {
            UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back");
            base.CloseWindow();
        };

        GameObject continueLabel = EB.Util.GetObjectExactMatch(gameObject, "ContinueLabel");
        // Assigning onClick with "=" replaces any handler already on the listener; the background
        // below uses "+=" instead and keeps existing ones.
        UIEventListener.Get(continueLabel).onClick = delegate(GameObject go) 
        {
            UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back");
            base.CloseWindow();
        };

        // make any button/anywhere closable
        GameObject backGroundObj = EB.Util.GetObjectExactMatch(gameObject, "background");
        if (backGroundObj != null) 
        {
            // The handler goes on whichever object under the background holds the BoxCollider,
            // since that is the object that takes the click.
            GameObject boxObj = EB.Util.FindComponent<BoxCollider>(backGroundObj).gameObject;
            if (boxObj != null) 
            {
                UIEventListener.Get(boxObj).onClick += delegate(GameObject rewardsLinkObj) 
                {
                    UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back");
                    base.CloseWindow();
                };
            }
        }
    }
}
