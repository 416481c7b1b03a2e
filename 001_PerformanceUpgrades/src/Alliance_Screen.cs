/*
 * Hosts the alliance (crew) screen. Depending on whether the local player is in an alliance, it
 * shows either a member overlay or a non-member overlay, and swaps between them whenever
 * membership changes. SetupWindow turns off the game camera if it is on, subscribes to the
 * manager's join and kick events, and then either asks for a name or builds the overlay.
 * TeardownWindow reverses each of those steps. Opening and closing are covered by a black
 * full-screen blocker that fades in before the window closes and fades out once the window is
 * ready or torn down.
 */
using EB.Sparx;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Alliance_Screen : Window
{
	/// <summary>
	/// Holds the window info of whichever overlay Refresh opened last. It is closed by name on each
	/// refresh and closed directly on teardown.
	/// </summary>
	private WindowManager.WindowInfo _overlay;

	/// <summary>
	/// This flag is set only when SetupWindow found the game camera active and switched it off, so
	/// teardown re-enables the camera only in that case.
	/// </summary>
	private bool _turnedOffCamera;

	protected override void SetupWindow()
	{
		if (FastUtils.IsCameraActive())
		{
			_turnedOffCamera = true;
			FastUtils.ActivateGameCamera(active: false);
		}
		AlliancesManager allianceManager2 = Hub.Instance.AlliancesManager;
		// The join and kick handlers attached here are removed in TeardownWindow. Delegate.Remove
		// compares delegates by method and target, so the fresh delegate built there detaches the
		// one combined here.
		allianceManager2.OnLocalUserJoined = (AlliancesManager.AllianceLocalUserEventDel)System.Delegate.Combine(allianceManager2.OnLocalUserJoined, new AlliancesManager.AllianceLocalUserEventDel(OnLocalUserJoined));
		AlliancesManager allianceManager3 = Hub.Instance.AlliancesManager;
		allianceManager3.OnLocalUserKicked = (AlliancesManager.AllianceLocalUserEventDel)System.Delegate.Combine(allianceManager3.OnLocalUserKicked, new AlliancesManager.AllianceLocalUserEventDel(OnLocalUserKicked));
		CheckName();
	}

	protected override void TeardownWindow()
	{
		if (_turnedOffCamera)
		{
			FastUtils.ActivateGameCamera(active: true);
		}
		FullScreenBlocker.Hide(0.15f);
		if (_overlay != null)
		{
			_overlay.window.CloseWindow();
		}
		AlliancesManager allianceManager = Hub.Instance.AlliancesManager;
		allianceManager.OnLocalUserJoined = (AlliancesManager.AllianceLocalUserEventDel)System.Delegate.Remove(allianceManager.OnLocalUserJoined, new AlliancesManager.AllianceLocalUserEventDel(OnLocalUserJoined));
		AlliancesManager allianceManager2 = Hub.Instance.AlliancesManager;
		allianceManager2.OnLocalUserKicked = (AlliancesManager.AllianceLocalUserEventDel)System.Delegate.Remove(allianceManager2.OnLocalUserKicked, new AlliancesManager.AllianceLocalUserEventDel(OnLocalUserKicked));
		base.TeardownWindow();
	}

	public override void HandleBroadcastEvent(string eventName, System.Object parameter)
	{
		switch (eventName)
		{
		case "OnAllianceStatusChanged":
			OnAllianceStatusChanged();
			break;
		}
	}

	public override void OnBackClicked()
	{
		FullScreenBlocker.SetColor(Color.black);
		// The black blocker fades in over 0.1 seconds, and the window closes only once that
		// finishes. WindowReady then fades the blocker out over 0.25 seconds, and teardown over
		// 0.15 seconds.
		FullScreenBlocker.Show(0.1f, EB.SafeAction.Wrap(this, delegate
		{
			base.OnBackClicked();
		}));
	}

	protected override void WindowReady()
	{
		FullScreenBlocker.Hide(0.25f);
		base.WindowReady();
	}

	public void CloseAllianceScreen()
	{
		FullScreenBlocker.SetColor(Color.black);
		FullScreenBlocker.Show(0.1f, EB.SafeAction.Wrap(this, delegate
		{
			base.CloseWindow();
		}));
	}

	public void OnAllianceStatusChanged()
	{
		Refresh();
		WindowManager.Instance.BroadcastToWindows("UpdateCrewEmblem");
	}

	private void CheckName()
	{
		if (Setup.Instance.IsDefaultUserName)
		{
			// The popup's callback checks the name again. If it is still the default, the whole
			// alliance screen closes; otherwise the overlay is built as usual.
			WindowManager.Instance.Open(FastWindowLayer.OverPopup, "EnterName_RefAtlas_Popup", null, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo winInfo)
			{
				if (Setup.Instance.IsDefaultUserName)
				{
					CloseAllianceScreen();
				}
				else
				{
					Refresh();
				}
			}));
		}
		else
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		// Closing the previous overlay first means only one of the two overlays is open at a time.
		if (_overlay != null)
		{
			WindowManager.Instance.Close(FastWindowLayer.Overlay, _overlay.name);
		}
		Alliance currentAlliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
		if (currentAlliance != null)
		{
			// A non-null current alliance selects the member overlay; null selects the non-member
			// overlay.
			_overlay = WindowManager.Instance.Open(FastWindowLayer.Overlay, "Alliance_Member_Overlay", null);
		}
		else
		{
			_overlay = WindowManager.Instance.Open(FastWindowLayer.Overlay, "Alliance_NonMember_Overlay", null);
		}
	}

	private void OnLocalUserJoined(Alliance alliance)
	{
		if (alliance != null)
		{
			string bodyText = EB.Localizer.Format("ID_UI_CREW_JOIN_NOTIFICATION_BODY", alliance.name);
			// The overlay refresh and the emblem broadcast wait until the player dismisses the OK
			// popup. A null alliance shows no popup and triggers no refresh.
			Generic_Popup.Open("ID_UI_CREW_JOIN_NOTIFICATION_TITLE", bodyText, showCloseButton: false, new string[1]
			{
				"ID_UI_COMMON_OK"
			}, EB.SafeAction.Wrap<int>(this, delegate
			{
				OnAllianceStatusChanged();
			}));
		}
	}

	private void OnLocalUserKicked(Alliance alliance)
	{
		if (alliance != null)
		{
			string bodyText = EB.Localizer.Format("ID_UI_CREW_KICK_NOTIFICATION_BODY", alliance.name);
			Generic_Popup.Open("ID_UI_CREW_KICK_NOTIFICATION_TITLE", bodyText, showCloseButton: false, new string[1]
			{
				"ID_UI_COMMON_OK"
			}, EB.SafeAction.Wrap<int>(this, delegate
			{
				OnAllianceStatusChanged();
			}));
		}
	}
}
