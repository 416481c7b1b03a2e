/*
 * Runs the main menu screen. On setup it hooks MOTD data changes and wires two buttons. Garage
 * preloads Garage_Screen and opens it with left and right transitions. Get Cars fades to black,
 * closes all screens and opens Gacha_Screen with this screen as its exit stack. It ensures the
 * toaster overlay is open, shows the rate popup and then calls base setup. Ready and re-entry both
 * check for a new gacha token popup, re-entry also refreshes the badge, and the transition hooks
 * toggle the game camera.
 */
using UnityEngine;
using MOTD;
using EB;
using EB.Sparx;
using System;
using System.Collections.Generic;

public class MainMenu_Screen : LevelCheckWindow
{
	#region Members
	private UIWidget _background;
	private GameObject _buttonGetCars;
	
	#region Cached References
	private SharedComponentButtonInputHandler _gachaBtnHandler;
	#endregion Cached References
	#endregion Members
	
	#region Inherited Member Methods
	public override void OnBackClicked()
	{
		// Index 0 is the first entry in the button array, "ID_UI_YES". Only that choice quits the
		// application.
		Generic_Popup.Open(
			"ID_UI_BACK_TITLE",
			"ID_UI_BACK_BODY",
			false,
			new string[]{"ID_UI_YES", "ID_UI_NO"},
			SafeAction.Wrap(this, delegate(int btnIdx)
			{
				if (btnIdx == 0)
				{
					Application.Quit();
				}
			}
		));
	}

	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		// Reacts only while this screen is active in the hierarchy. It places the garage camera at
		// the main garage spot and then hides the loading screen.
		if (eventName == "CameraInGarage" && gameObject.activeInHierarchy)
		{
			GarageCamera.Instance.SetUpCamera(false);
			GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.GARAGE_MAIN, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT, null);

			LoadingScreenManager.Instance.HideLoadingScreen("LoadingScene", null);
		}
	}

	protected override void SetupWindow()
	{
		_background = Util.FindComponentUnder<UIWidget>(gameObject, "Background");
		// A missing background is only logged here, and setup continues.
		if (_background == null)
		{
			EB.Debug.LogError(string.Format("> {0} > Missing Reference! Details follow ...", GetType().FullName));

			EB.Debug.LogError("> _background found: " + (_background != null));
		}

		Hub.Instance.MOTDManager.RefreshNow();
		// Unsubscribed in TeardownWindow, so each setup and teardown pair adds and removes exactly
		// one handler.
		Hub.Instance.MOTDManager.DataChanged += UpdateMOTDData;

		EB.Sequence.Component.Activate(gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));

		GameObject buttonGarage = Util.GetObjectExactMatch(gameObject, "ButtonGarage");
		GameObject clickTarget = Util.FindComponent<BoxCollider>(buttonGarage).gameObject;
		UIEventListener.Get(clickTarget).onClick += SafeAction.Wrap(this, delegate(GameObject go)
		{
			// Sets this screen's own transitions first so it exits to the left. After the preload,
			// the garage's intro is set to come in from the right.
			SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromLeft");
			SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "OutToLeft");
			// Opening waits for the preload callback. BlockingUiAction.Wrap ties that callback to
			// the Transitions blocker flag.
			WindowManager.Instance.PreloadWindow(FastWindowLayer.Screen, "Garage_Screen", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, delegate()
			{
				WindowManager.WindowInfo info = WindowManager.Instance.Open(FastWindowLayer.Screen, "Garage_Screen");
				CustomTransitionWindow ctWindow = info.window as CustomTransitionWindow;
				if (ctWindow != null)
				{
					ctWindow.SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "InFromRight");
				}
				else
				{
					EB.Debug.LogError("Couldn't get CustomTransitionWindow for Garage_Screen window.");
				}
			}));
		});


		_buttonGetCars = Util.GetObjectExactMatch(gameObject, "ButtonGetCars");
		if (_buttonGetCars != null)
		{
			GameObject buttonGetCar = Util.FindComponent<BoxCollider>(_buttonGetCars).gameObject;
			UIEventListener.Get(buttonGetCar).onClick += delegate(GameObject go)
			{
				FullScreenBlocker.SetColor(Color.black);
				// Fades to black over 0.15 seconds first. Only once it is covered are transition
				// names cleared and the screen stack closed, and the gacha screen opens after
				// CloseAll reports back.
				FullScreenBlocker.Show(0.15f, SafeAction.Wrap(this, delegate()
				{
					ClearNextTransitionName(CustomTransitionWindow.TransitionDirection.In);
					ClearNextTransitionName(CustomTransitionWindow.TransitionDirection.Out);
					WindowManager.Instance.CloseAll(FastWindowLayer.Screen, SafeAction.Wrap(this, delegate()
					{
						WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen", GetGachaInitInfo());
					}));
				}));
			};

			// The badge handler is looked up only when the Get Cars button exists. UpdateBadges
			// checks for null, so the badge is skipped without it.
			_gachaBtnHandler = Util.FindComponent<SharedComponentButtonInputHandler>(_buttonGetCars);
			UpdateBadges();
		}

		UpdateMOTDData();

		// Checks the overlay stack first, so returning to this screen does not open a second
		// toaster.
		if (!WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "Toaster_Overlay"))
		{
			WindowManager.Instance.Open(FastWindowLayer.Overlay, "Toaster_Overlay");
		}

		RateMyAppPopup.Show();

		// Base setup runs last, after all handlers and MOTD data are in place.
		base.SetupWindow();
	}

	protected override void TeardownWindow()
	{
		Hub.Instance.MOTDManager.DataChanged -= UpdateMOTDData;

		base.TeardownWindow();
	}

	public override void WindowReEntry()
	{
		base.WindowReEntry();

		// Re-entry refreshes the badge because gacha counts may have changed while another screen
		// was on top.
		UpdateBadges();
		CheckOnOpen();
	}

	protected override void WindowReady()
	{
		base.WindowReady();

		CheckOnOpen();
	}

	protected override void OnOutroTransitionBegin()
	{
		base.OnOutroTransitionBegin();

		FastUtils.ActivateGameCamera(true);
	}

	protected override void OnIntroTransitionComplete()
	{
		base.OnIntroTransitionComplete();

		// Turns the game camera off only after the intro ends. OnOutroTransitionBegin turns it
		// back on as this screen starts leaving.
		FastUtils.ActivateGameCamera(false);

		// Enables every UIAnchor under the screen once the intro has finished.
		UIAnchor[] anchors = Util.FindAllComponents<UIAnchor>(gameObject);
		for (int i = 0; i < anchors.Length; i++)
		{
			anchors[i].enabled = true;
		}
	}
	#endregion


	#region Private Methods
	void UpdateBadges()
	{
		if (_gachaBtnHandler != null)
			_gachaBtnHandler.SetBadge(Gacha.Util.GetGachaTokenCount() + Gacha.Util.GetFreeClaimableCount());
	}
	#endregion Private Methods


	#region Public Methods
	public override bool CanGoBack()
	{
		return true;
	}
	#endregion Public Methods
	
	
	#region Pop-ups
	WindowManager.WindowInitInfo GetGachaInitInfo()
	{
		Gacha.Gacha_Screen.InitInfo initInfo = new Gacha.Gacha_Screen.InitInfo();
		// The gacha screen receives this type's name both as its exit stack and as the source
		// name.
		initInfo.exitToScreenStack = new List<string> { GetType().Name };
		return new WindowManager.WindowInitInfo
		{
			sourceName = GetType().Name,
			data = initInfo,
		};
	}

	void CheckOnOpen()
	{
		if (TutorialManager.Instance.AllSequentialTutorialsCompleted && Profile.Instance.HasNewGachaToken)
		{
			// The flag is cleared before the popup opens, so each new token prompts only once.
			// Choosing the first button replaces this screen with the gacha screen.
			Profile.Instance.HasNewGachaToken = false;

			Generic_Popup.Open(
				"ID_UI_REWARDS_GACHA_POPUP_TITLE",
				"ID_UI_REWARDS_GACHA_POPUP_DESCRIPTION",
				false,
				new string[] { "ID_UI_YES", "ID_UI_NO" },
				SafeAction.Wrap(this, delegate(int buttonVal)
				{
					if (buttonVal == 0)
					{
						WindowManager.Instance.Replace(FastWindowLayer.Screen, "Gacha_Screen", GetGachaInitInfo());
					}
			}));
		}
	}
	#endregion


	#region MOTD
	private void UpdateMOTDData()
	{
		MotdFeaturedCar featuredCarDisplay = Util.FindComponentUnder<MotdFeaturedCar>(gameObject, "FeaturedCar");
		MotdList motdList = Util.FindComponentUnder<MotdList>(gameObject, "MotdListContainer");
		// RefreshData runs only when motdList exists, so a missing motdList is logged by the
		// check below.
		if (motdList != null)
			motdList.RefreshData();

		UI.MOTDFeaturedCarData featuredCar = null;

		if (motdList != null && featuredCarDisplay != null)
		{
			featuredCar = motdList.GetFeaturedCar();

			// The featured car's call to action passes its screen string to the hub's URL manager.
			featuredCarDisplay.CallToAction = SafeAction.Wrap(this, (string screen) => { Hub.Instance.URLManager.HandleUrl(screen); });
			// The background is shown for each refresh and hidden again when the featured display
			// reports that its full-screen texture is active.
			_background.gameObject.SetActive(true);
			featuredCarDisplay.OnFullScreenTextureActive = SafeAction.Wrap(this, () =>
			{
				_background.gameObject.SetActive(false);
			});

			featuredCarDisplay.SetData(featuredCar);
		} else
		{
			EB.Debug.LogError(string.Format("> {0} > Missing Reference! Details follow ...", GetType().FullName));

			EB.Debug.LogError("> motdList found: " + (motdList != null));
			EB.Debug.LogError("> featuredCarDisplay found: " + (featuredCarDisplay != null));
		}
	}
	#endregion MOTD
}
