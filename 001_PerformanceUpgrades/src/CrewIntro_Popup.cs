/*
 * Closes this popup when the object holding the BoxCollider returned by EB.Util.FindComponent is
 * clicked.
 */
using UnityEngine;
using EB.Sparx;

public class CrewIntro_Popup : Window 
{
	protected override void SetupWindow()
	{
		base.SetupWindow();
		
        GameObject fader = EB.Util.FindComponent<BoxCollider>(gameObject).gameObject;
		UIEventListener.Get(fader).onClick = (GameObject go) => {CloseWindow();};
	}
}
