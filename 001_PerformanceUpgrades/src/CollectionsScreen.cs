/*
 * Builds a scrollable grid of manufacturer logos from the car database when the window is set up.
 * Cars whose name contains a tuned exclusion string are skipped, and each logo path is added only
 * once. Leaving the screen runs a coroutine that shows the full-screen blocker, then closes the
 * collections top bar, the background and this window. It waits for both close events and then
 * hides the blocker, unless the salvage screen has been told to hide it on its way in. Teardown
 * reopens the regular top bar when the garage screen is stacked without either top bar.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CollectionsScreen : Window
{
	#region Class Variables
	private GameObject _backButton;

	private UIScrollView _scrollview;
	private UIGrid _grid;
	private string actualCarName;
	private AlignUIElements _aligner;


	public GameObject spawnPoint;
	public GameObject featureItem;
	public GameObject manufacturePrefab;

	public List<CarDB.CarMetaData> carList;
	public List<string> logos = new List<string>();

	#endregion

	#region Class Implementation:

	/// <summary>
	/// Initialization
	/// </summary>
	protected override void SetupWindow()
	{
		carList = CarDB.GetCarMetaDataList ();
		// Splitting on commas keeps empty entries and surrounding spaces, so "a,,b" yields an
		// empty string, and "a, b" yields " b" with its leading space. Only the car name is
		// lowercased, so an entry matches only where its own letters are lowercase: "ford" matches
		// "Ford GT", but "Ford" does not.
		string[] excludeManufacturers = Tuning.Instance.ExcludeManufacturers.Split(',');

		foreach(CarDB.CarMetaData carMetaData in carList)
		{
			bool goodManufacturer = true;

			foreach(string toExclude in excludeManufacturers)
			{
				// The emptiness test matters because Contains("") is true for every string, so
				// without it an empty entry would exclude every car.
				if( carMetaData.name.ToLower().Contains( toExclude ) 
				   && string.IsNullOrEmpty(toExclude) == false )
				{
					goodManufacturer = false;
				}
			}


			if( goodManufacturer )
			{
				// Several cars of one make share a logo path, so each make gives a single grid
				// item, kept in the order of first appearance in the car list.
				if( !logos.Contains( carMetaData.logoSpritePath ) )
				{
					logos.Add(carMetaData.logoSpritePath);
				}
			}
		}

		_scrollview = (UIScrollView) EB.Util.FindComponent<UIScrollView>(gameObject, "Scroll View");
		_grid = (UIGrid)EB.Util.FindComponent<UIGrid>(gameObject, "Grid");
		_aligner = (AlignUIElements)EB.Util.FindComponent<AlignUIElements>(gameObject, "FeaturedItems");

		_backButton = EB.Util.GetObjectExactMatch(gameObject, "ScreenBackButton");

		UIEventListener.Get(_backButton).onClick += delegate(GameObject go) { this.OnBackClicked(); };
		
		// Each item is named after its logo path, and the same path feeds both the texture and the
		// sprite name when the item has a ManufacturerItem.
		for(int i=0; i<logos.Count; i++)
		{
			GameObject newItem = NGUITools.AddChild(_grid.gameObject, manufacturePrefab);
			newItem.name = logos[i];
			ManufacturerItem text = newItem.GetComponent<ManufacturerItem>();
			if( text != null )
			{
				text.texture.baseTexturePath = logos[i];
				text.logoSpriteName = logos[i];
			}
		}

		// Grid layout and the scroll reset run on the next frame, after every logo item from this
		// call has been added.
		EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {
				_grid.Reposition();
				_scrollview.ResetPosition();


						}));

		FullScreenBlocker.Hide(1.5f, null);

		base.SetupWindow();
	}


	/// <summary>
	/// Tears down the window.
	/// </summary>
	protected override void TeardownWindow()
	{
		// Example: with the garage screen stacked and neither top-bar overlay open, leaving this
		// window reopens TopBar_Overlay. If either top bar is already open, nothing is opened.
		if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Garage_Screen") &&
			!WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay") &&
			!WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "CollectionsTopBarOverlay"))
		{
			WindowManager.Instance.Open (FastWindowLayer.Overlay, "TopBar_Overlay");
		}
		base.TeardownWindow();
	}


	public override void WindowReEntry()
	{
		FullScreenBlocker.Hide( 1.5f, null );
		base.WindowReEntry();
	}

	/// <summary>
	/// Callback to handle clicking of the 'back' button when no modal window is visible
	/// </summary>
	public override void OnBackClicked()
	{
		// Hide top bar and carousel on fullscreen blocker:
		EB.Coroutines.Run(ExitScreen());
	}
	
	/// <summary>
	/// Exits the screen.
	/// </summary>
	private IEnumerator ExitScreen()
	{
		// Ask the Fullscreen Blocker to show itself:
		bool waitingForFSB = true;
		// The callback clears the flag once the blocker is shown. The loop polls every frame and
		// stops the coroutine if this component has been destroyed, which Unity reports as equal
		// to null.
		FullScreenBlocker.Show(EB.SafeAction.Wrap(this, () => { waitingForFSB = false; }));	
		while (waitingForFSB)
		{
			yield return null;
			if (this == null)
			{
				yield break;
			}
		}
		
		// If the salvage screen is next, let it hide the fsb:
		WindowManager.WindowInfo salvageScreen = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "SalvageCars_Screen");
		bool nextScreenWillHideBlocker = false;
		if (salvageScreen != null)
		{
			CustomTransitionWindow ctw = salvageScreen.window as CustomTransitionWindow;
			
			// If we are going to be the next screen, hide the blocker once we get there.
			ctw.SetNextTransitionName(CustomTransitionWindow.TransitionDirection.In, "FSB_Hide");
			// This flag stops the coroutine from hiding the blocker itself at the end, since the
			// salvage screen's "FSB_Hide" transition does it.
			nextScreenWillHideBlocker = true;
		}
		
		// Close the top bar and any backgrounds.
		WindowManager.Instance.Close(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");

		WindowManager.WindowInfo collectionsBackground = WindowManager.Instance.GetWindow(FastWindowLayer.Background, "CollectionsBackground");
		// The flag starts false so that a missing background adds nothing to the wait loop below.
		bool waitingForCollectionsBG = false;
		if (collectionsBackground != null)
		{
			waitingForCollectionsBG = true;
			collectionsBackground.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { waitingForCollectionsBG = false; }));
			WindowManager.Instance.Close(FastWindowLayer.Background, "CollectionsBackground");
		}

		// Call the parent removal func (which will remove ourselves)
		bool waitingForCollectionsScreen = true;
		// The CLOSED listener is attached before base.OnBackClicked so that a close finishing
		// inside that call still clears the flag.
		windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { waitingForCollectionsScreen = false; }));
		base.OnBackClicked();
		// The loop ends only after both the background, if one was found, and this window report
		// CLOSED.
		while (waitingForCollectionsBG || waitingForCollectionsScreen)
		{
			yield return null;
		}

		if (!nextScreenWillHideBlocker)
		{
			FullScreenBlocker.Hide();
		}
	}
	#endregion
}
