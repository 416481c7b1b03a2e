/*
 * Splash window with a login button that opens the login options popup, and a full-screen collider
 * whose tap closes the window with close data 1. After the intro transition the tap label fades
 * in, unless the device is flagged slow. Readiness is held back until the garage atlas has loaded
 * and the bottom row has been aligned.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Splash screen panel with a login button and a tap-anywhere area that dismisses it.
/// </summary>
public class SplashScreenOverlay : Window
{
	public GameObject ButtonContainer;
	public GameObject Collider;

	public AlignUIElements BottomAligner;
	
	public GameObject TapLabel;

	static EB.Action<int> aiw;

	protected override void SetupWindow()
	{
		base.SetupWindow();

		var button = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>( ButtonContainer, "ButtonContainer" );
		if( button != null )
		{
			button.onClick += OnLoginClicked;
		}
		
		if( Collider != null )
		{
			UIEventListener listener = UIEventListener.Get( Collider );
			// Plain assignment, not +=, so this replaces any earlier click handler on the
			// collider.
			listener.onClick = OnDismiss;
		}
	}

	protected override void OnIntroTransitionComplete()
	{
		base.OnIntroTransitionComplete();

		if (!PerformanceManager.Instance.SlowDevice)
		{
			if (TapLabel != null)
			{
				var alpha = TapLabel.GetComponent<TweenAlpha>();
				if (alpha != null)
				{
					alpha.PlayForward();
				}
			}
		}
	}

	protected override void WindowReady()
	{
		// AlignStuff calls base.WindowReady only at its end, so the window reports ready after the
		// atlas load and the alignment.
		StartCoroutine("AlignStuff");
	}

	IEnumerator AlignStuff()
	{
		var atlasLoaded = false;
		Setup.Instance.EnsureAtlasLoaded(Setup.Instance.GetGarageMainAtlasName(), "Garage", EB.SafeAction.Wrap(this, () => { atlasLoaded = true; }));
		while (!atlasLoaded)
		{
			yield return null;
		}

		if (BottomAligner != null)
		{
			BottomAligner.Reposition();
			// Waits one frame after Reposition, then disables the aligner so the layout it set
			// stays fixed.
			yield return null;
			BottomAligner.enabled = false;	
		}
		
		base.WindowReady();
	}
	
	#region Login
	
	void OnLoginClicked(GameObject obj)
	{
		WindowManager.Instance.Open(FastWindowLayer.Popup, "LoginOptions");
	}

	protected override void TeardownWindow()
	{
		// Stops AlignStuff if it is still waiting for the atlas, then clears the logout flag.
		StopAllCoroutines();
		LoginOptionsPopup.didWeLogOut = false;
	}

	public override void OnBackClicked()
	{
		Generic_Popup.Open(
				"ID_UI_BACK_TITLE",
				"ID_UI_BACK_BODY",
				false,
				new string[] { "ID_UI_YES", "ID_UI_NO" },
				EB.SafeAction.Wrap<int>( this, ( int btnIdx ) =>
				{
							// yes
					if( btnIdx == 0 )
					{
						// Only Yes (index 0) quits; any other button does nothing here.
						Application.Quit();
					}
				} ) );	
	}
	
	#endregion

	#region touch Anywhere
	void OnDismiss(GameObject go)
	{
		WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
		info.data = 1;
		
		CloseWindow( info );
	}
	#endregion




}
