/*
 * Runs the gacha screen: the player picks a box from a list, pays for it with tokens, a free claim
 * or currency, and the server's pick is then shown as a car reveal screen or as a reward popup.
 * SetupWindow wires the child states, the buttons and the currency displays, and WindowReady waits
 * behind a black full-screen blocker until the box list reports ready before it switches to box
 * selection. A purchase runs RequestBuyItem, then DoPurchase, then OnTokenPurchased, then DoSpin,
 * or goes straight to DoSpin when tokens or a free box are available. The back button either
 * returns from box info to the list or runs DoCloseAnim, which queues the exit screens and closes
 * this window.
 */
using UnityEngine;
using EB;
using EB.Sparx;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Gacha
{
	public class Gacha_Screen : Window, Topbar_Toggles
	{
		/// <summary>
		/// Optional start data passed through the window's init data; SetupWindow falls back to the
		/// stored windowData when none is given.
		/// </summary>
		public class InitInfo
		{
			public string defaultBoxName = null; // Pick this box first if non-null.
			public List<string> exitToScreenStack; // List of screens to show when we exit the gacha screen
			public bool showHint = true;
		}
		
		public enum GachaScreenState
		{
			EmptyState,
			BoxSelection,
			BoxInfo
		}
		
		public enum GachaServerInteractionState
		{
			None,
			Buying,
			Spinning
		}
		
		/// <summary>
		/// Maps each server interaction state to a busy blocker and swaps blockers on change.
		/// Buying and Spinning share ServerTransaction, so going from Buying to Spinning leaves the
		/// one blocker in place instead of removing and re-adding it. A value with no dictionary
		/// entry leaves the state unchanged, and without a BusyBlockerManager only the field is
		/// set.
		/// </summary>
		public Gacha_Screen.GachaServerInteractionState ServerInteractionState
		{
			get
			{
				return _serverInteractionState;
			}
			set
			{
				BusyBlockerManager busyBlockerManager = BusyBlockerManager.Instance;
				if(busyBlockerManager == null)
				{
					_serverInteractionState = value;
					return;
				}
				BusyBlockerManager.BlockerFlag currentFlag = null;
				if(InteractionStateBlockerFlags.ContainsKey(_serverInteractionState))
				{
					currentFlag = InteractionStateBlockerFlags[_serverInteractionState];
				}
				BusyBlockerManager.BlockerFlag newflag = null;
				if(InteractionStateBlockerFlags.ContainsKey(value))
				{
					newflag = InteractionStateBlockerFlags[value];
					_serverInteractionState = value;
				}
				// Remove the old flag before adding the new one so a change such as Spinning to
				// None lifts the blocker.
				if(currentFlag != newflag)
				{
					if(currentFlag != null)
					{
						busyBlockerManager.RemoveBlocker(currentFlag);
					}
					if(newflag != null)
					{
						busyBlockerManager.AddBlocker(newflag);
					}
				}
			}
		}
		
		protected override void SetupWindow()
		{
			// Init data from the window wins and is saved in windowData, so a later setup with no
			// init data can recover it through GetLastInitInfo.
			_initInfo = null;
			if(windowInfo.initData != null && windowInfo.initData.data != null)
			{
				_initInfo = windowInfo.initData.data as InitInfo;
				windowData =  _initInfo;
			}
			else
			{
				_initInfo = GetLastInitInfo();
			}

			// Built here rather than at the field, so ServerInteractionState must not be set
			// before SetupWindow runs unless BusyBlockerManager is absent.
			InteractionStateBlockerFlags = new Dictionary<GachaServerInteractionState, BusyBlockerManager.BlockerFlag>(){
				{GachaServerInteractionState.None, null},
				{GachaServerInteractionState.Buying, FastBlockerFlag.ServerTransaction},
				{GachaServerInteractionState.Spinning, FastBlockerFlag.ServerTransaction},
			};
			
			boxSelection = EB.Util.FindComponentUnder<State_BoxSelection>(gameObject, "State_BoxSelection");
			boxInfo = EB.Util.FindComponentUnder<State_BoxInfo>(gameObject, "State_BoxInfo");

			WindowManager.Instance.Close(FastWindowLayer.Overlay, "TopBar_Overlay");

		    stateObjects.Add(GachaScreenState.EmptyState, null);
		    stateObjects.Add(GachaScreenState.BoxSelection, boxSelection);
		    stateObjects.Add(GachaScreenState.BoxInfo, boxInfo);

			// Counts outstanding async setups; only the box selection initializer reports in, so
			// one call of readyAction sets the empty state and raises statesReady, which
			// WaitForWindowReady polls.
			int pendingDependencies = 1;
			EB.Action readyAction = SafeAction.Wrap(this, ()=>
			{
				pendingDependencies--;
				if(pendingDependencies == 0)
				{	
					// Show empty state
					SetGachaState(GachaScreenState.EmptyState);
					statesReady = true;
				}
			});		

			// Back button needed to transition from box info to list, or quit
			GameObject backButton = EB.Util.GetObjectExactMatch(gameObject, "ScreenBackButton");
			// The click handler goes on the BoxCollider's object, and that object's UIWidget is
			// kept so ToggleEnableBackButton can fade it.
			GameObject backButtonCollider = EB.Util.FindComponent<BoxCollider>(backButton).gameObject;
			_backButton = EB.Util.FindComponent<UIWidget>(backButtonCollider);
			UIEventListener.Get(backButtonCollider).onClick += (GameObject go) =>
			{
				HandleBackClick();
			};
			_backButtonAudioEmitter = EB.Util.FindComponent<AudioEmitter>(backButton);
			// Matches the audio emitter to the current enabled flag, so a disabled button plays no
			// click sound.
			_backButtonAudioEmitter.IgnoreOnClickMessages = !_backButtonEnabled;
			
			GameObject purchaseCurrencyButton = EB.Util.GetObjectExactMatch(gameObject, "PurchaseCurrencyButton");
			GameObject coinsCollider = EB.Util.FindComponent<BoxCollider>(purchaseCurrencyButton).gameObject;
			_currencyButton = EB.Util.FindComponent<UIWidget>(coinsCollider);
			_currencyButtonEmitter = EB.Util.FindComponent<AudioEmitter>(coinsCollider);
			UIEventListener.Get(coinsCollider).onClick += (GameObject go) =>
			{
				if(_currencyButtonEnabled)
				{
					// Unlocks the currency displays, which RequestBuyItem locks, so they update
					// while the store is open.
					if(_softCurrency != null && _hardCurrency != null)
					{
						_softCurrency.isManual = false;
						_hardCurrency.isManual = false;
					}
					WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
				}
			};

			boxSelection.SetInitData(_initInfo);
			boxSelection.Initialize(SafeAction.Wrap(this, readyAction));
			// Buy and claim-all both route to RequestBuyItem; the bool the list passes chooses
			// between one spin and spending every token.
			boxSelection.onBuyItemCallback = SafeAction.Wrap<GachaScrollItem.ItemData,GameObject,bool>(this, RequestBuyItem);
			boxSelection.onClaimAllCallback = SafeAction.Wrap<GachaScrollItem.ItemData,GameObject,bool>(this, RequestBuyItem);
			boxSelection.onClickCallback = SafeAction.Wrap<GachaScrollItem.ItemData>(this, DisplayItemData);

			_transition = EB.Util.FindComponent<UITransition>(gameObject);
			_collectionsAnchor = EB.Util.GetObjectExactMatch(boxSelection.gameObject, "AnchorLeft");
			// The collections tab is created from the prefab under the box list's left anchor and
			// is deactivated once the window is ready.
			GameObject collectionsInst = NGUITools.AddChild(_collectionsAnchor, _collectionsPrefab);
			collectionsInst.name = "CollectionsTab";
            _collectionsTab = EB.Util.FindComponent<CollectionsTab>(collectionsInst);

			GameObject gachaItemGameObject = EB.Util.GetObjectExactMatch(gameObject,"GachaItem");
			if(gachaItemGameObject != null)
			{
				_gachaItem = EB.Util.FindComponent<GachaScrollItem>(gachaItemGameObject);
			}
			_softCurrency = EB.Util.FindComponent<CurrencyDisplay>(gameObject, "CurrencyDisplaySoft");
			_hardCurrency = EB.Util.FindComponent<CurrencyDisplay>(gameObject, "CurrencyDisplayHard");

			// Turns the 3D game camera off while this screen is up; DoCloseAnim turns it back on
			// once the next screen has opened.
			FastUtils.ActivateGameCamera(false);

			UIAudioManager.Instance.LoadBank("UI/Audio/UIAudioBank_GachaFlow");
			// Check for multiplier events
			var multiplierEvents = Hub.Instance.EventsManager.GetAllEvents<TagMultiplierEvent>();
			// enable missionpoints listener
			MissionPointHelper.Instance.SetMissionPointListener(true);
			// clear the pending event badges
			Profile.Instance.ShownEventBadges = Profile.Instance.PendingEventBadges;
		}
		
		protected override void WindowReady()
		{
			StartCoroutine(WaitForWindowReady());
		}
		
		private IEnumerator WaitForWindowReady()
		{
			// Fades to black over 0.3 s, then waits until both the fade has finished and the box
			// list is ready, so the loading screen is only hidden behind a covered view.
			bool blockerUp = false;
			FullScreenBlocker.SetColor(Color.black);
			FullScreenBlocker.Show(0.3f, SafeAction.Wrap(this, ()=>{
				blockerUp = true;
			}));
			while(!blockerUp || !statesReady) // wait for state
			{
				yield return 0;
			}

			LoadingScreenManager.Instance.HideLoadingScreen("LoadingScene");

			base.WindowReady();

			bool blockerDown = false;
			// After the base window is ready, fades the blocker out over 0.1 s and only then shows
			// box selection.
			FullScreenBlocker.Hide(0.1f, ()=>{
				blockerDown = true;
			});
			while(!blockerDown)
			{
				yield return 0;
			}
		
			_collectionsTab.Activate(false);

			SetGachaState(GachaScreenState.BoxSelection);
		}

		public override void WindowReEntry()
		{
			// Coming back from the reveal screen clears the flag that CanGoBack checks and
			// rebuilds the list so it shows the new token counts and prices.
			_revealInProgress = false;

			if(boxSelection != null)
			{
				boxSelection.RecreateScrollView();
				boxSelection.EnablePriceUpdate(true);
			}
		
			base.WindowReEntry();
			_collectionsTab.OnReEntry();
		}

		/// <summary>
		/// Back navigation is refused while a car reveal is running.
		/// </summary>
		public override bool CanGoBack()
		{
			return !_revealInProgress;
		}
		
		private void SetGachaState(Gacha_Screen.GachaScreenState newState)
		{
			gachaState = newState;
		}

		/// <summary>
		/// Moves to a neighbouring box in the list. With selectedBox at index 2 and delta +1 it
		/// shows index 3 if that exists; if selectedBox is not in the list FindIndex gives -1, so
		/// delta +1 shows index 0 and delta -1 does nothing.
		/// </summary>
		private void OnBoxSelectionChange(int delta)
		{
			var list = boxSelection.allItemsData;
			int nextIndex = list.FindIndex(item => item.gachaBox == selectedBox);
			nextIndex += delta;
			if(nextIndex >= 0 && nextIndex < list.Count)
			{
				DisplayItemData(list[nextIndex]);
			}
		}

		private void DisplayItemData(GachaScrollItem.ItemData itemData)
		{
			// The UiAnimation blocker stays up until box info finishes initializing, then the
			// state switches to BoxInfo and the blocker is removed.
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
			boxInfo.gachaBox = itemData.gachaBox;
			boxInfo.onDataChange = SafeAction.Wrap<int>(this, OnBoxSelectionChange);
			boxInfo.gachaSet = itemData.gachaSet.Name;
			boxInfo.gachaGroup = itemData.gachaGroup;
			boxInfo.selectedItemData = itemData;
			boxInfo.Initialize(SafeAction.Wrap(this, ()=>
			{
				SetGachaState(Gacha_Screen.GachaScreenState.BoxInfo);
				BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
			}));
			selectedBox = boxInfo.gachaBox;
		}
		
		/// <summary>
		/// Prefers the init info already set in this window and otherwise reads whatever windowData
		/// holds, which is null unless it is an InitInfo.
		/// </summary>
		private Gacha_Screen.InitInfo GetLastInitInfo()
		{
			if(_initInfo != null)
			{
				return _initInfo;
			}

			return windowData as Gacha_Screen.InitInfo;
		}
		
		private IEnumerator DoCloseAnim()
		{
			// Clearing windowData stops GetLastInitInfo from restoring this exit's init info on a
			// later open.
			windowData = null;
			EB.Debug.LogWarning("DoCloseAnim");

			bool fullScreenBlockerReady = false;
			FullScreenBlocker.Show(0.3f, SafeAction.Wrap(this, ()=>{
				fullScreenBlockerReady = true;
			}));
			while(!fullScreenBlockerReady)
			{
				yield return 0;
				// If the controller is removed from heirarchy, then it won't be able to tell you it's ready.
				// This was the source of some weird ID_CRASH_OR_QUIT bug.
				if(this == null)
				{
					yield break;
				}
			}
			
			EB.Sequence.Component.Activate(null, "OnGachaComplete", typeof(SequenceEvent_GameEvent));

			EB.Sequence.Component.Activate(gameObject, "OnFeGarageStart", typeof(SequenceEvent_GameEvent));

			// With an exit stack from the init info, each screen is queued in order; without one,
			// all screens are closed and the main menu then the garage are queued.
			if(_initInfo != null && _initInfo.exitToScreenStack != null)
			{
				for(int i = 0; i < _initInfo.exitToScreenStack.Count; i++)
				{
					WindowManager.Instance.AddDeferredScreen(_initInfo.exitToScreenStack[i]);
				}
			}
			else
			{
				WindowManager.Instance.CloseAll(FastWindowLayer.Screen);			
				WindowManager.Instance.AddDeferredScreen("MainMenu_Screen");
				WindowManager.Instance.AddDeferredScreen("Garage_Screen");
			}

			bool waitingForWindowClosed = true;
			// The listener is added before CloseWindow so the CLOSED event cannot be missed.
			windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, delegate(WindowManager.WindowInfo obj)
			{
				waitingForWindowClosed = false;
			});
			CloseWindow();

			while(waitingForWindowClosed)
			{
				yield return null;
				// After CloseWindow(), the controller is destroyed. The code below is the equivalent of if(!this)
				if(this == null)
				{
					yield break;
				}
			}

			WindowManager.Instance.OpenDeferredScreens(SparxAction.Wrap(delegate ()
			{																			  
				// Since this screen has already been destroyed at this point, we must wait until another Screen has been activated as the next top Screen
				EB.Collections.Stack<WindowManager.WindowInfo> screenStack = WindowManager.Instance.GetStack(FastWindowLayer.Screen);
				// No screen opened: hide the blocker and restore the camera at once. Otherwise
				// wait for the top screen's OPENED event and hide the blocker two frames later.
				if(screenStack.Count < 1)
				{
					FullScreenBlocker.Hide();
					FastUtils.ActivateGameCamera(true);
				}
				else
				{
					screenStack[screenStack.Count-1].AddListenerOnce(WindowManager.WindowInfo.Event.OPENED, SparxAction.Wrap(delegate(WindowManager.WindowInfo obj)
					{
						Coroutines.WaitFrames(2, SparxAction.Wrap(delegate(){
							FullScreenBlocker.Hide(); 
						}));
						FastUtils.ActivateGameCamera(true);
					}));
				}				 
			}));
		}
		
		private void HandleBackClick()
		{
			if(!_backButtonEnabled) { return; }

			EB.Debug.Log("HandleBackClick");
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");

			// From box selection the whole screen closes; from box info it only returns to the
			// list. The audio bank is unloaded after every enabled click, whichever branch ran.
			switch(gachaState)
			{
			case Gacha_Screen.GachaScreenState.BoxSelection:
				{
					FullScreenBlocker.SetColor(Color.black);
					Coroutines.Run(DoCloseAnim());
					break;
				}
			case Gacha_Screen.GachaScreenState.BoxInfo:
				{
					SetGachaState(Gacha_Screen.GachaScreenState.BoxSelection);
					break;
				}
			default:
				{
					EB.Debug.LogError("Gacha_Screen.HandleBackClick() - Missing switch state: '{0}'", gachaState.ToString());
					break;
				}
			}
			UIAudioManager.Instance.UnloadBank("UI/Audio/UIAudioBank_GachaFlow");
		}
		
		// Topbar_Toggles implementation
		public override void OnBackClicked()
		{
			HandleBackClick();
		}

		/// <summary>
		/// Chooses how to pay for a box in a fixed order: tokens, then a free claim, then hard
		/// currency, then soft currency. The currency displays are locked first so they keep their
		/// old values until the result is shown.
		/// </summary>
		private void RequestBuyItem(GachaScrollItem.ItemData itemToBuy, GameObject go, bool buyMultiple = false)
		{
			// lock current/hard currencies
			_softCurrency.isManual = true;
			_hardCurrency.isManual = true;

			if(_gachaItem != null)
			{
				_gachaItem.SetData(itemToBuy);
				_selectedItemToReplace = go;
			}

			// Do we have token?
			int tokenCount = Hub.Instance.GachaManager.GetTokenCount(itemToBuy.gachaBox.Token);
			// Example: with buyMultiple and 3 tokens, one DoSpin uses all 3; with buyMultiple and
			// exactly 1 token neither branch matches, so the free box and price checks follow.
			if(tokenCount > 1 && buyMultiple)
			{
				BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.GachaInProgress);
				StartCoroutine(DoSpin(itemToBuy.gachaBox, tokenCount));
				return;
			}
			else if(tokenCount > 0 && !buyMultiple)
			{
				BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.GachaInProgress);
				StartCoroutine(DoSpin(itemToBuy.gachaBox));
				return;
			}

			if(itemToBuy.gachaBox.FreeState == GachaBox.Free.Available) // do we have free box?
			{
				if(boxSelection != null)
				{
					// The buy button is disabled while the free claim is at the server; on error
					// the list's price updates are turned back on.
					boxSelection.DisableBuyButton();
				}
				Hub.Instance.GachaManager.ClaimFreeBox(itemToBuy.gachaBox, BlockingUiAction.Wrap<string,GachaTokenCount,int>(this, FastBlockerFlag.ServerTransaction, (err, gachaTokenCount, freeTime) =>
				{
					if(string.IsNullOrEmpty(err))
					{
						StartCoroutine(DoSpin(itemToBuy.gachaBox));
					}
					else
					{
						EB.Debug.LogError("error claiming free box: " + err);
						if(boxSelection != null)
						{
							boxSelection.EnablePriceUpdate(true);
						}
					}
				}));
				return;
			}			

			int hardPrice = Util.GetHcCost(itemToBuy.gachaBox);
			int softPrice = Util.GetScCost(itemToBuy.gachaBox);

			// Hard currency is checked first, so soft currency is only used when the hard price is
			// zero or less. The funds check either completes, leading to DoPurchase, or sends the
			// player to the store; any other result does nothing here.
			if(hardPrice > 0)
			{
				CurrencyUIUtils.RunSufficientFundsChecks(hardPrice, 0, 0, SafeAction.Wrap<CurrencyUIUtils.SufficientFundsCheckResults>(this, (CurrencyUIUtils.SufficientFundsCheckResults result) =>
				{
					switch(result)
					{
					case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
						DoPurchase(itemToBuy.gachaBox);
						break;

					case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
						if(_softCurrency != null && _hardCurrency != null)
						{
							_softCurrency.isManual = false;
							_hardCurrency.isManual = false;
						}
						WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
						break;
					}
				}));
			} 
			else if(softPrice > 0)
			{
				long softBalance = Hub.Instance.ResourcesManager.GetAmount("sc");
				// Soft currency is checked locally against the "sc" balance; a short balance shows
				// an error and nothing is bought.
				if(softBalance >= softPrice)
				{
					DoPurchase(itemToBuy.gachaBox);
				}
				else
				{
					WindowManager.Instance.ShowError("ID_ERROR_NSF");
				}
			}
			else
			{
				EB.Debug.LogError("Tried to buy a gacha box with no price: " + itemToBuy.gachaBox.Name);	
			}
		}

		/// <summary>
		/// Buys the box's token through the game store with the first valid pricing found, as one
		/// unit. The GachaInProgress blocker added here is removed by DoSpin, or here and in
		/// OnTokenPurchased when the purchase fails.
		/// </summary>
		private void DoPurchase(GachaBox gachaBox)
		{
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.GachaInProgress);
			
			var item = Hub.Instance.GameStoreManager.GetItem(gachaBox.Token);
            if (item != null)
			{
	            EB.Debug.Log("purchase gs item " + gachaBox.Token);
 
				// We should never have more than one pricing per token, right?
		        foreach (var pricing in item.Pricings)
		        {
		            if (pricing.IsValid) // From the available pricings - this one works
		            {
						if(boxSelection != null)
						{
							boxSelection.EnablePriceUpdate(false);
						}

						// Entering Buying raises the ServerTransaction blocker, which DoSpin keeps
						// through Spinning and lifts when it sets None.
						ServerInteractionState = GachaServerInteractionState.Buying;
						var order = new GameStoreBuyOrder(pricing, 1, null);
		                Hub.Instance.GameStoreManager.BuyItem(order, BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, (error, redeemers) => 
		                {
							OnTokenPurchased(error, redeemers, gachaBox);
						}), true, false);
		                break;
		            }
		        }
			}
			else
			{
				EB.Debug.LogError("no Game Store item " + gachaBox.Token);
				BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.GachaInProgress);
			}
		}

		/// <summary>
		/// Logs and shows an error from the store, then still scans the redeemers: the first one of
		/// type "gs" has its data turned into a box and spun, which starts DoSpin.
		/// </summary>
		private void OnTokenPurchased(string err, List<RedeemerItem> redeemers, GachaBox gachaBox)
		{
			if (!string.IsNullOrEmpty(err))
            {
                EB.Debug.LogError(err);
                // Show the error popup
				WindowManager.Instance.ShowError(FastUtils.LocalizeServerError(err));
				if(boxSelection != null)
				{
					boxSelection.EnablePriceUpdate(true);
				}
				BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.GachaInProgress);
            }
            else
            {
				UIAudioManager.Instance.PlayAudio("ff7_ui_buy_hard_currency");
            }

			if (redeemers == null || redeemers.Count == 0)
			{
				EB.Debug.LogError("No redeemers in purchase");
			}
			
			// Find the gacha box from the redeemers.
			bool isGachaRedeemer = false;
			if(redeemers != null)
			{
				foreach(RedeemerItem redeemer in redeemers)
				{
					if(redeemer.Type == "gs")
					{
						isGachaRedeemer = true;
						GachaBox boughtGachaBox = Hub.Instance.GachaManager.GetBoxForToken(redeemer.Data);
						StartCoroutine(DoSpin(boughtGachaBox));
						break;
					}
				}
			}
			// Without a gacha redeemer the buying state is reset, the list's price updates resume
			// and the blocker is removed.
			if(!isGachaRedeemer)
			{
				EB.Debug.LogError("Error: no gacha token found in redeemers. What did we just buy???");
				ServerInteractionState = GachaServerInteractionState.None;
				if(boxSelection != null)
				{
					boxSelection.EnablePriceUpdate(true);
				}
				BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.GachaInProgress);
			}
		}

		/// <summary>
		/// Asks the server for spinAmount picks from the box, paid with tokens, and waits in the
		/// coroutine for the reply. Counts of owned cars and stickers are taken before the request
		/// so the reply can be compared with them.
		/// </summary>
		private IEnumerator DoSpin(GachaBox gachaBox, int spinAmount = 1)
		{
			ServerInteractionState = GachaServerInteractionState.Spinning;
			int ownedCarsBeforePick = OwnedCarsManager.Instance.OwnedCars.Count;

			bool blockForServerResponse = true; // For continuation of code
			string gachaError = string.Empty;
			GachaPickResult gachaResult = null;

			int previousStickerCount = StickerUtils.GetTotalOwnedStickers();
			Hub hub = Hub.Instance;
			hub.GachaManager.PickFromBox(gachaBox, "token", spinAmount, BlockingUiAction.Wrap<string, GachaPickResult>(WindowManager.Instance, FastBlockerFlag.ServerTransaction, (error, result) => {
				gachaResult = result;
				gachaError = error;
				blockForServerResponse = false;

				// A higher sticker total after the reply than before marks that a new sticker was
				// won, which is passed on to the reveal screen.
				if(StickerUtils.GetTotalOwnedStickers() > previousStickerCount)
				{
					gotNewSticker = true;
				}
			}));
			
			while(blockForServerResponse) // block ui
			{
				yield return null;
			}

			if(string.IsNullOrEmpty(gachaError) && gachaResult != null)
			{
				// Only a single spin that won a car goes to the reveal screen; multi-spins and
				// car-less wins go to the reward popup.
				if(Util.ContainsCar(gachaResult) && spinAmount == 1)
				{
					// Wait for cars.
					while(OwnedCarsManager.Instance.OwnedCars.Count <= ownedCarsBeforePick)
					{
						EB.Debug.Log("Waiting for cars ...");
						yield return null;
					}					
					
					EB.Debug.Log("OwnedCarsManager > " + OwnedCarsManager.Instance.OwnedCars.Count);
					foreach(var car in OwnedCarsManager.Instance.OwnedCars)
					{
						EB.Debug.Log("> " + car.recipe.Name);
					}
					// Set before opening the reveal so CanGoBack refuses back navigation until
					// WindowReEntry clears it.
					_revealInProgress = true;
					var initInfo = new GachaRevealDrag_Screen.InitInfo()
					{
						box = gachaBox,
						result = gachaResult,
						gotNewSticker = gotNewSticker
					};
					MissionPointHelper.Instance.SetMissionPointListener(false);

					var winInit = new WindowManager.WindowInitInfo()
					{
						data = initInfo,
						sourceName = "Gacha_Screen"
					};

					WindowManager.WindowInfo revealWindowInfo = WindowManager.Instance.Open(FastWindowLayer.Background, "GachaRevealDrag_Screen", winInit);
					revealWindowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSING, SafeAction.Wrap<WindowManager.WindowInfo>(this, OnRevealDragReady));
				}
				else
				{
					// Show all the prizes
					var initInfo = new WindowManager.WindowInitInfo();
					List<List<RedeemerItem>> redeemerList = new List<List<RedeemerItem>>();
					// A single spin shows only the non-car prizes; a multi-spin shows every item
					// in the result.
					List<RedeemerItem> nonCarRedeemers = spinAmount == 1 ? Util.GetNonCarPrizes(gachaResult) : gachaResult.Items;
					redeemerList.Add(nonCarRedeemers);
					var secondaryInfo = new SecondaryReward_Popup.InitInfo( redeemerList, SecondaryReward_Popup.RewardType.Gacha, string.Empty, SecondaryReward_Popup.BackgroundType.Texture, 0, 0, 0, false);
					initInfo.data = secondaryInfo;
					// The open callback unlocks both currency displays and forces them to refresh,
					// showing the new balances.
					WindowManager.WindowInfo rewardPopup = WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", initInfo, (WindowManager.WindowInfo obj) => {
																																_softCurrency.isManual = false;
																																_hardCurrency.isManual = false;
																																_softCurrency.ForceRefresh();
																																_hardCurrency.ForceRefresh();});

					rewardPopup.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSING, SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo popupInfo) =>
					{
						if(boxSelection != null)
						{
							boxSelection.RecreateScrollView();
							boxSelection.EnablePriceUpdate(true);
						}
					}));
				}
			}
			else
			{
				// A failed pick shows the error, and closing the error popup runs DoCloseAnim, so
				// the screen exits.
				ShowServerError(gachaError);
				if(boxSelection != null)
				{
					boxSelection.EnablePriceUpdate(true);
				}
			}
			// Every path through the reply ends here, returning the interaction state to None and
			// lifting the GachaInProgress blocker.
			Toaster_Overlay.NeedsRefresh = true;
			ServerInteractionState = GachaServerInteractionState.None;
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.GachaInProgress);
		}

		private void OnRevealDragReady(WindowManager.WindowInfo info)
		{
			// Fly box out of screen later
			if(_gachaItem != null && _selectedItemToReplace != null)
			{
				GameObject go = EB.Util.GetObjectExactMatch(gameObject, "GachaItem");
				if(go != null)
				{
					go.transform.position = _selectedItemToReplace.transform.position;
					go.BroadcastMessage("HideTokenCount", SendMessageOptions.DontRequireReceiver);
				}
				NGUITools.SetActive(_selectedItemToReplace, false);
			}

			_transition.PlayTransitionByName("OpenGarage", SafeAction.Wrap(this, ()=>
            {
				WindowManager.Instance.CloseAll(FastWindowLayer.Screen);
			}));
		}

		private void OnGarageDoorOpened()
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_gacha_garage_door_open");
		}
		
		private void ShowServerError(string gachaError)
		{
			// Show the error popup
			windowManager.ShowError(gachaError, SafeAction.Wrap(this, 
				delegate (WindowManager.WindowInfo ignored)
				{
					Coroutines.Run(DoCloseAnim());
				}));
		}

		// Popup Handlers
		protected override void OnIntroTransitionComplete()
		{
			boxSelection.SelectDefaultItem();
		}

		/// <summary>
		/// Only "DisablePriceUpdate" is handled; every other event is ignored.
		/// </summary>
		public override void HandleBroadcastEvent(string eventName, object parameter)
		{
			switch (eventName)
			{
				case "DisablePriceUpdate":
				{
					if(boxSelection != null)
					{
						boxSelection.EnablePriceUpdate(false);
					}
					break;
				}
                default: break;
			}
		}
		/// <summary>
		/// Turns the mission point listener off if it is still on and closes the top bar overlay if
		/// it is open, before the base teardown.
		/// </summary>
		protected override void TeardownWindow()
		{
			// if missionpointshelper listener still active, disable it.
			MissionPointHelper.Instance.SetMissionPointListener(false);

			Toaster_Overlay.NeedsRefresh = true;

			if(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay"))
			{
				WindowManager.Instance.Close(FastWindowLayer.Overlay, "TopBar_Overlay");
			}
			base.TeardownWindow();
		}

		public bool IsOpen()
		{
			return this.state == Window.State.READY_FOR_USE;
		}

		// Topbar_Toggles
		public void ToggleEnableCurrencyButton(bool enable, bool isOverridden = false)
		{
			_currencyButtonEnabled = enable;
			_currencyButton.alpha = enable ? 1f : 0.25f;
			if(_currencyButtonEmitter != null)
			{
				_currencyButtonEmitter.IgnoreOnClickMessages = !enable;
			}
			
			var icon = EB.Util.GetObjectExactMatch(_currencyButton.gameObject, "Icon");
			if(icon != null)
			{
				var iconSprite = icon.GetComponent<UIWidget>();
				if(iconSprite != null)
				{
					iconSprite.alpha = enable ? 1f : 0.25f;
				}
			}
		}
		
		/// <summary>
		/// Same fade as the currency button; HandleBackClick returns early while _backButtonEnabled
		/// is false.
		/// </summary>
		public void ToggleEnableBackButton(bool enable, bool isOverridden = false)
		{
			_backButtonEnabled = enable;
			if(_backButtonAudioEmitter != null)
			{
				_backButtonAudioEmitter.IgnoreOnClickMessages = !_backButtonEnabled;
			}
			_backButton.alpha = enable ? 1f : 0.25f;
		}
		
		/// <summary>
		/// The gacha screen has none of these buttons, so these toggles have no effect.
		/// </summary>
		public void ToggleEnableCrewButton(bool enable, bool isOverridden = false) { }
		public void ToggleEnableChatButton(bool enable, bool isOverridden = false) { }
		public void ToggleEnableProfileButton(bool enable, bool isOverridden = false) { }
		public void ToggleEnableSaleButton(bool enable, bool isOverridden = false) { }

		public Dictionary<GachaServerInteractionState, BusyBlockerManager.BlockerFlag> InteractionStateBlockerFlags;
		
		private Gacha_Screen.GachaServerInteractionState _serverInteractionState = Gacha_Screen.GachaServerInteractionState.None;
		
		private Dictionary<Gacha_Screen.GachaScreenState, State_Base> stateObjects = new Dictionary<Gacha_Screen.GachaScreenState, State_Base>();

		/// <summary>
		/// OnBoxSelectionChange finds the current position in the list from this box.
		/// </summary>
		private GachaBox selectedBox; // used to reselect when coming back from Info
		private State_BoxSelection boxSelection;
		private State_BoxInfo boxInfo;
		/// <summary>
		/// Starts as BoxSelection until SetupWindow sets EmptyState, and HandleBackClick picks its
		/// branch from it.
		/// </summary>
		private Gacha_Screen.GachaScreenState gachaState = GachaScreenState.BoxSelection;
		private bool statesReady = false;

		private bool _backButtonEnabled = true;
		private bool _currencyButtonEnabled = true;
		private UITransition _transition;
		public GameObject _collectionsPrefab;
		private GameObject _collectionsAnchor;
        private CollectionsTab _collectionsTab;
		private Gacha_Screen.InitInfo _initInfo;
		private GachaScrollItem _gachaItem;
		private GameObject _selectedItemToReplace;
		private AudioEmitter _backButtonAudioEmitter;
        private UIWidget _backButton;
		private UIWidget _currencyButton;
		private AudioEmitter _currencyButtonEmitter;
		/// <summary>
		/// True from opening the reveal screen until the screen is entered again.
		/// </summary>
		private bool _revealInProgress = false;
		private CurrencyDisplay _softCurrency;
		private CurrencyDisplay _hardCurrency;
		/// <summary>
		/// Set by DoSpin when a pick raised the sticker total, and passed to the reveal screen.
		/// </summary>
		private bool gotNewSticker = false;
	}
}
