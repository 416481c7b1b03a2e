/*
 * Shows reward popups. The caller passes one or more lists of redeemers; redeemers the popup can't
 * display are dropped, and each remaining list is shown as one page of reward cards in a grid.
 * SetupWindow checks the init data, filters the redeemers, caches currency totals and sets up the
 * tap handler, the backgrounds and a contextual intro. SetupCards fills the grid for the next page
 * and counts the reveals still pending. Once every reveal has finished, a tap starts
 * StartCardTransitions. That method moves one category of cards at a time into its container, and
 * each category's animation callbacks call it again for the next one. When no categories remain,
 * CheckTransitions either plays the effect transition again for the next page or slides out any
 * open container and closes the window.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;
using EB.UI;
using EB.Sparx;
using Debug = EB.Debug;

/// <summary>
/// Window subclass. Its state is reset per page by SetupCards and ResetTransitionState and advanced
/// only from animation callbacks.
/// </summary>
public class SecondaryReward_Popup : Window
{
	/// <summary>
	/// Intro transition names for each reward type, chosen by ContextualIntroTransition. A name
	/// with no matching transition in mTransition skips the contextual intro.
	/// </summary>
	public string StoryTransitionName = string.Empty;
	public string GrindTransitionName = string.Empty;
	public string GachaTransitionName = string.Empty;
	public string LevelUpTransitionName = string.Empty;
	public string SalvageCarTransitionName = string.Empty;
	public string SalvagePartsTransitionName = string.Empty;
	public string MilestoneTransitionName = string.Empty;
	public string EventPointTransitionName = string.Empty;
	public string VUTransitionName = string.Empty;

	/// <summary>
	/// Names of transitions in mTransition. The three Received names are picked per currency type
	/// in DoCurrencyTransition, and Item Received closes each inventory category.
	/// </summary>
	const string kEffectTransition = "EffectTransition";
	const string kButtonsUp = "Buttons-In";
	const string kButtonsDown = "Buttons-Out";
	const string kCurrencyIn = "Currency-In";
	const string kCurrencyOut = "Currency-Out";
	const string kItemReceived = "Item Received";
	const string kHCReceived = "HC Received";
	const string kSCReceived = "SC Received";
	const string kUPReceived = "UP Received";

	/// <summary>
	/// Prefabs that CreateChild instantiates under the grid. The event and visual upgrade prefabs
	/// may be left null, in which case those rewards produce no cards.
	/// </summary>
	public GameObject RewardCardPrefab = null;
	public GameObject CurrencyCardPrefab = null;
	public GameObject GachaCardPrefab = null;
	public GameObject CarCardPrefab = null;
	public GameObject HurryCardPrefab = null;
	public GameObject EventCardPrefab = null;
	public GameObject VUCardPrefab = null;

	/// <summary>
	/// Background containers. RewardTypeSetup activates the one that matches the reward type. Each
	/// must be a direct child of "BGContainers" for that comparison to find it.
	/// </summary>
	public GameObject StoryBGContainer = null;
	public GameObject GrindBGContainer = null;
	public GameObject GachaBGContainer = null;
	public GameObject LevelUpBGContainer = null;
	public GameObject SalvageCarBGContainer = null;
	public GameObject SalvagePartsBGContainer = null;
	public GameObject MilestoneBGContainer = null;
	public GameObject EventPointBGContainer = null;
	public GameObject VUBGContainer = null;

	//Mission Points
	public Vector3 MissionPointPosition = new Vector3(0,-230,0);
	/// <summary>
	/// Passed to MissionPointHelper together with MissionPointPosition at the end of SetupWindow.
	/// </summary>
	public float MissionPointDelay = 2.2f;

	/// <summary>
	/// Found under "AniTransition". Most flow methods dereference it without a null check, so the
	/// prefab is expected to provide it.
	/// </summary>
	UITransition mTransition = null;
	InitInfo mInitInfo = null;
	/// <summary>
	/// Per-page flags marking card categories that StartCardTransitions has already started.
	/// ResetTransitionState clears them before the next page.
	/// </summary>
	bool mDidCurrencyTransition = false;
	bool mDidPartsTransition = false;
	bool mDidGachaTransition = false;
	bool mDidCarTransition = false;
	bool mDidHurryTransition = false;
	bool mDidEventPointsTransition = false;
	bool mDidVUTransition = false;
	/// <summary>
	/// Cards created for the current page, per category. Each card is removed and destroyed when
	/// its move transition ends, so an empty list means that category is finished or had no
	/// rewards.
	/// </summary>
	List<RewardCardBase> mPartCards = null;
	List<RewardCardBase> mGachaCards = null;
	List<CurrencyRewardCard> mCurrencyCards = null;
	List<RewardCardBase> mCarCards = null;
	List<RewardCardBase> mHurryCards = null;
	List<RewardCardBase> mEventCards = null;
	List<RewardCardBase> mVUCards = null;
	RewardCurrencyBar mCurrencyBar = null;
	GameObject mCarsButton = null;
	GameObject mPartsButton = null;
	GameObject mGachaButton = null;
	GameObject mHurryButton = null;
	GameObject mVUButton = null;
	GameObject _scrollBarContainer = null;
	/// <summary>
	/// Number of card move animations still running in the current category. It is reset to zero
	/// and counted up as each batch starts, and decremented in each card's callback.
	/// </summary>
	int mActiveCardTransitions = 0;
	/// <summary>
	/// Set by ClickHandler so that later taps are ignored until CheckTransitions resets it for the
	/// next page.
	/// </summary>
	bool mStartedCardTransition = false;
	/// <summary>
	/// True while the inventory button container or the currency container is on screen. They are
	/// set and cleared by the Play*Transition helpers, and CheckTransitions slides an open
	/// container out before closing.
	/// </summary>
	bool mInventoryContainerIn = false;
	bool mCurrencyContainerIn = false;
	/// <summary>
	/// The two halves of IntroTransition. Whichever finishes second calls the completion callback.
	/// </summary>
	bool mWindowInComplete = false;
	bool mContextualInComplete = false;

	/// <summary>
	/// Index of the next redeemer list (page) for SetupCards to build.
	/// </summary>
	int mRedeemerListIndex = 0;
	/// <summary>
	/// Incremented by CreateChild and decremented by CardRevealed. Taps are ignored until it
	/// returns to zero.
	/// </summary>
	int mCardsNeedingReveal = 0;
	/// <summary>
	/// Currency values the bar starts from. In the default mode they are the current totals minus
	/// this page's currency rewards, so AddCurrency can animate back up to the real total.
	/// </summary>
	long mCachedHC = 0;
	long mCachedSC = 0;
	long mCachedUP = 0;
	/// <summary>
	/// Outer list holds pages; each inner list holds the redeemers shown together on one page. It
	/// is the same list object as InitInfo.Redeemers, so filtering also changes the caller's lists.
	/// </summary>
	List<List<RedeemerItem>> mRedeemerItems = null;
	AlignUIElements mGrid = null;

	/// <summary>
	/// Slots in mResourceCardInfo, one per currency, so that several redeemers of one currency
	/// share a single card.
	/// </summary>
	const int kHCIndex = 0;
	const int kSCIndex = 1;
	const int kUPIndex = 2;
	const int kResourceSize = 3;
	CurrencyRewardCard.ItemInfo[] mResourceCardInfo = null;


	/// <summary>
	/// True while any card of the current category is still moving.
	/// </summary>
	private bool CardsTransitioning
	{
		get
		{
			return (mActiveCardTransitions > 0);			
		}
	}

	/// <summary>
	/// Reward types not listed here (Milestone, Mission, CrewMission, LadderMilestone) get an empty
	/// name and no contextual intro.
	/// </summary>
	private string ContextualIntroTransition
	{
		get
		{
			switch (mInitInfo.RewardType)
			{
			case RewardType.LevelUp:
				return LevelUpTransitionName;
			case RewardType.SalvageCar:
				return SalvageCarTransitionName;
			case RewardType.SalvageParts:
				return SalvagePartsTransitionName;
			case RewardType.Gacha:
				return GachaTransitionName;
			case RewardType.StoryRaceReward:
				return StoryTransitionName;
			case RewardType.GrindRaceReward:
				return GrindTransitionName;
			case RewardType.EventPoints:
				return EventPointTransitionName;
			}

			return string.Empty;
		}
	}

	/// <summary>
	/// Localization keys for the title label. Story and grind races share one title, and
	/// EventPoints uses the crew battle title.
	/// </summary>
	private string ContextualPopupTitle
	{
		get
		{
			switch (mInitInfo.RewardType)
			{
			case RewardType.LevelUp:
				return "ID_UI_REWARDS_LEVELUP_TITLE";
			case RewardType.SalvageCar:
				return "ID_UI_REWARDS_SALVAGE_CAR_TITLE";
			case RewardType.SalvageParts:
				return "ID_UI_REWARDS_SALVAGE_PARTS_TITLE";
			case RewardType.Gacha:
				return "ID_UI_REWARDS_GACHA_TITLE";
			case RewardType.StoryRaceReward:
			case RewardType.GrindRaceReward:
				return "ID_UI_REWARDS_RACE_REWARD_TITLE";
			case RewardType.Milestone:
				return "ID_UI_REWARDS_MILESTONE_TITLE";
			case RewardType.LadderMilestone:
				return "ID_UI_REWARDS_LADDER_MILESTONE_TITLE";
			case RewardType.Mission:
				return "ID_UI_REWARDS_MISSIONS_TITLE";
			case RewardType.CrewMission:
				return "ID_UI_REWARDS_CREW_MISSIONS_TITLE";
			case RewardType.EventPoints:
				return "ID_UI_REWARDS_CREW_BATTLE_TITLE";
			}
			
			return string.Empty;
		}
	}

	/// <summary>
	/// Null for reward types not listed, which makes RewardTypeSetup hide every background
	/// container.
	/// </summary>
	private GameObject ContextualBGContainer
	{
		get
		{
			switch (mInitInfo.RewardType)
			{
			case RewardType.LevelUp:
				return LevelUpBGContainer;
			case RewardType.SalvageCar:
				return SalvageCarBGContainer;
			case RewardType.SalvageParts:
				return SalvagePartsBGContainer;
			case RewardType.Gacha:
				return GachaBGContainer;
			case RewardType.StoryRaceReward:
				return StoryBGContainer;
			case RewardType.GrindRaceReward:
				return GrindBGContainer;
			case RewardType.EventPoints:
				return EventPointBGContainer;
			}
			
			return null;
		}
	}

	//removes redeemers that can't be shown on this screen, and any lists left empty
	void FilterInvalidRedeemers()
	{
		// Both loops run backwards because they remove entries while iterating. A null inner list
		// is skipped and left in place.
		for (int i = mRedeemerItems.Count - 1; i >= 0; i--)
		{
			List<RedeemerItem> reds = mRedeemerItems[i];
			if (reds != null)
			{
				for (int j = reds.Count - 1; j >= 0; j--)
				{
					RedeemerItem redeemer = reds[j];
					switch (redeemer.Type)
					{
					case "inv":
						// A hurry item is kept only if the game store knows its id.
						if (redeemer.Data.StartsWith("hurry"))
						{
							GameStoreItem item = Hub.Instance.GameStoreManager.GetItem(redeemer.Data);
							if (item == null)
							{
								reds.Remove(redeemer);
								Debug.Log("Hurry item without a game store item! {0}", redeemer.ToString());
							}
						}
						else if (redeemer.Data.StartsWith("vu_"))
						{
							// The visual upgrade id is the redeemer data with every "_item"
							// substring removed.
							string id = redeemer.Data.Replace("_item", string.Empty);
							CarDB.VisualUpgradeMetaData vu = CarDB.GetVisualUpgradeMetaData(id);
							if (vu == null)
							{
								reds.Remove(redeemer);
								Debug.Log("Invalid VU redeemer! {0}", redeemer.ToString());
							}
						}
						else
						{
							// Any other inventory redeemer is kept only if the upgrade manager can
							// turn it into part data.
							InventoryRedeemerTranslator.InventoryRedeemerItemData partData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(redeemer);
							if (partData == null)
							{
								reds.Remove(redeemer);
								Debug.Log("Can't parse the inventory redeemer as a part! {0}", redeemer.ToString());
							}
						}
						break;
					case "res":
						switch (redeemer.Data)
						{
						// Only these three currencies are kept; any other resource data is
						// removed.
						case "hc":
						case "sc":
						case "up":
							// do nothing all these are valid
							break;
						default:
							reds.Remove(redeemer);
							Debug.Log("SecondaryReward doens't support redeemer {0}", redeemer.ToString());
							break;
						}
						break;
					// Gacha tokens without a matching box are removed.
					case "gs":
						GachaBox box = Hub.Instance.GachaManager.GetBoxForToken(redeemer.Data);
						if (box == null)
						{
							Debug.LogWarning("No box found for {0}. Filtering out from the reward screen!", redeemer.ToString());
							reds.Remove(redeemer);
						}
						break;
					case "car":
						CarDB.CarMetaData carData = CarRedeemerTranslator.GetCarMetaData(redeemer);
						if (carData == null)
						{
							Debug.LogWarning("Invalid car redeemer {0}", redeemer.ToString());
							reds.Remove(redeemer);
						}
						break;
					// Car and vucar redeemers are kept only if their metadata resolves.
					case "vucar":
						CarDB.CarMetaData vuCarData = CarRedeemerTranslator.GetVuCarMetaData(redeemer);
						if (vuCarData == null)
						{
							Debug.LogWarning("Invalid car redeemer {0}", redeemer.ToString());
							reds.Remove(redeemer);
						}
						break;
					// Event redeemers are kept without any check.
					case "subevt":
						break;
					// Any other redeemer type is removed.
					default:
						Debug.Log("Unsupported redeemer! Filtering from results {0}", redeemer.ToString());
                        reds.Remove(redeemer);
						break;
					}
				}

				// An inner list emptied by filtering is removed, so every remaining page has at
				// least one redeemer.
				if (reds.Count == 0)
				{
					mRedeemerItems.Remove(reds);
				}
			}
		}
	}

	/// <summary>
	/// Sets up the window.
	/// </summary>
	protected override void SetupWindow()
	{
		// The card lists are created before validation, so they already exist even if the window
		// closes early below.
		base.SetupWindow();

		mPartCards = new List<RewardCardBase>();
		mGachaCards = new List<RewardCardBase>();
		mCurrencyCards = new List<CurrencyRewardCard>();
		mCarCards = new List<RewardCardBase>();
		mHurryCards = new List<RewardCardBase>();
		mEventCards = new List<RewardCardBase>();
		mVUCards = new List<RewardCardBase>();

		// Setup and validate our init data
		if (windowInfo.initData != null && windowInfo.initData.data != null)
		{
			object data = windowInfo.initData.data;
			mInitInfo = data as InitInfo;

			// The error dialog closes this window through its callback.
			if (mInitInfo == null || mInitInfo.Redeemers == null || mInitInfo.Redeemers.Count == 0)
			{				
				WindowManager.Instance.ShowError("ID_UI_REWARDS_NO_INITINFO", SafeAction.Wrap<WindowManager.WindowInfo>(this, (delegateWindowInfo) =>
				{
					base.CloseWindow();
				}));

				return;
			}

			mRedeemerItems = mInitInfo.Redeemers;
			// If filtering leaves nothing, the window closes without showing an error.
			FilterInvalidRedeemers();
			if (mRedeemerItems.Count == 0)
			{
				Debug.Log("All rewards were filtered out. Closing SecondaryRewardPopup");
				base.CloseWindow();
				return;
			}

			mCurrencyBar = Util.FindComponent<RewardCurrencyBar>(gameObject);
			var grid = Util.GetObjectExactMatch(gameObject, "Reward_Grid");
			mGrid = Util.FindComponent<AlignUIElements>(grid);
			// When UseCurrencyValues is set, the bar shows the supplied values as given. Otherwise
			// live totals are read here, and SetupCards sets the bar after subtracting the page's
			// rewards.
			if (mInitInfo.UseCurrencyValues == true)
			{
				mCachedHC = mInitInfo.HC;
				mCachedSC = mInitInfo.SC;
				mCachedUP = mInitInfo.UP;
				mCurrencyBar.SetData(mCachedHC, mCachedSC, mCachedUP);
			}
			else
			{
				mCachedHC = Hub.Instance.ResourcesManager.GetAmount("hc");
				mCachedSC = Hub.Instance.ResourcesManager.GetAmount("sc");
				mCachedUP = Hub.Instance.ResourcesManager.GetAmount("up");
			}
		}
		else
		{
			WindowManager.Instance.ShowError("ID_UI_REWARDS_NO_INITINFO", SafeAction.Wrap<WindowManager.WindowInfo>(this, (delegateWindowInfo) =>
			{
				base.CloseWindow();
			}));

			return;
		}

		GameObject rewardReasonLabel = Util.GetObjectExactMatch(gameObject, "RewardReasonLabel");
		if (rewardReasonLabel != null)
		{
			// The label is filled first and hidden when there is no description.
			EB.UIUtils.SetLabelContents(rewardReasonLabel, "RewardReasonLabel", mInitInfo.DescriptionID, true);
			if (string.IsNullOrEmpty(mInitInfo.DescriptionID))
			{
				NGUITools.SetActive(rewardReasonLabel, false);
			}
		}

		// Texture Background
		GameObject backgroundTexture = Util.GetObjectExactMatch(gameObject, "BackgroundTexture");
		if (backgroundTexture != null)
		{
			// Each background is shown only for its own BackgroundType, so None hides both.
			NGUITools.SetActive(backgroundTexture, mInitInfo.BackgroundType == BackgroundType.Texture);
		}

		// Fader Background
		GameObject backgroundFader = Util.GetObjectExactMatch(gameObject, "BackgroundFader");
		if (backgroundFader != null)
		{
			NGUITools.SetActive(backgroundFader, mInitInfo.BackgroundType == BackgroundType.Fader);
		}

		EB.UIUtils.SetLabelContents(gameObject, "TitleLabel", ContextualPopupTitle, true);
		// The bottom of the window with buttons etc.
		GameObject actionContainer = Util.GetObjectExactMatch(gameObject, "ActionContainer");
		if (actionContainer != null)
		{
			// The bottom action area is shown only with the texture background.
			NGUITools.SetActive(actionContainer, mInitInfo.BackgroundType == BackgroundType.Texture);
		}
		
		GameObject inputCatcher = Util.GetObjectExactMatch(gameObject, "InputCatcher");
		UIEventListener listener = UIEventListener.Get(inputCatcher);
		// Every tap on the input catcher goes through ClickHandler, which also filters out taps
		// made too early.
		listener.onClick = (go) => { ClickHandler(); };

		// Modifer-based transitions for bottom of the window
		mCarsButton = Util.GetObjectExactMatch(gameObject, "Cars");
		mGachaButton = Util.GetObjectExactMatch(gameObject, "Gacha");
		mPartsButton = Util.GetObjectExactMatch(gameObject, "Parts");
		mHurryButton = Util.GetObjectExactMatch(gameObject, "Hurry");
		mVUButton = Util.GetObjectExactMatch(gameObject, "VUs");

		// All category buttons start hidden. DoInventoryTransition shows one and hides it again
		// when its category ends.
		NGUITools.SetActive(mCarsButton, false);
		NGUITools.SetActive(mGachaButton, false);
		NGUITools.SetActive(mPartsButton, false);
		NGUITools.SetActive(mHurryButton, false);
		NGUITools.SetActive(mVUButton, false);

		RewardTypeSetup();

		// Main window transitions
		GameObject aniTransObj = Util.GetObjectExactMatch(gameObject, "AniTransition");
		if (aniTransObj != null)
		{
			mTransition = Util.FindComponent<UITransition>(aniTransObj);
			if (mTransition != null)
			{
				// The custom intro and outro are installed only when a UITransition exists;
				// otherwise the base window transitions apply.
				introTransition = new EB.Action<WindowManager.WindowInfo, EB.Action>(this.IntroTransition);
				outroTransition = new EB.Action<WindowManager.WindowInfo, EB.Action>(this.OutroTransition);
			}
		}

		_scrollBarContainer = Util.GetObjectExactMatch(gameObject, "ScrollContainer");
		if (_scrollBarContainer != null)
		{
			// Hidden until SetupCards knows whether the grid needs horizontal scrolling.
			NGUITools.SetActive(_scrollBarContainer, false);
		}

		//show standard mission points animation
		MissionPointHelper.Instance.SetParams(MissionPointPosition, MissionPointDelay, gameObject);
		MissionPointHelper.Instance.PlayMissionPoints();
	}
	
	/// <summary>
	/// Runs the contextual intro and the main window intro at the same time. Each callback sets its
	/// own flag and calls completionCallback only if the other half has already finished, so the
	/// callback runs once, after both.
	/// </summary>
	void IntroTransition(WindowManager.WindowInfo windowInfo, EB.Action completionCallback)
	{
		mWindowInComplete = false;
		mContextualInComplete = false;

		// A missing transition for this reward type counts as already complete.
		var t = mTransition.GetTransition(ContextualIntroTransition);
		if (t != null)
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in", AudioEmitter.PlayMode.Forced);
			mTransition.PlayTransitionByName(ContextualIntroTransition, SafeAction.Wrap(this, () =>
			{
				mContextualInComplete = true;
				if (mWindowInComplete && completionCallback != null)
				{
					completionCallback();
				}
			}));
		}
		else
		{
			mContextualInComplete = true;
		}
			
		mTransition.TransitionIn(SafeAction.Wrap(this, () =>
		{
			mWindowInComplete = true;
			if (mContextualInComplete && completionCallback != null)
			{
				completionCallback();
			}
		}));
	}

	void OutroTransition(WindowManager.WindowInfo windowInfo, EB.Action completionCallback)
	{
		// Slides the window out. The grid has already been hidden in OnOutroTransitionBegin.
		mTransition.TransitionOut(completionCallback);
	}

	protected override void OnIntroTransitionComplete()
	{
		base.OnIntroTransitionComplete();
		if (mTransition != null)
		{			
			// Plays the reveal sound and the effect transition once the intro has finished.
			UIAudioManager.Instance.PlayAudio("ff7_ui_reward_reveal", AudioEmitter.PlayMode.Forced);
			mTransition.PlayTransitionByName(kEffectTransition);
		}
	}

	protected override void OnOutroTransitionBegin()
	{
		base.OnOutroTransitionBegin ();
		// The grid is hidden before the outro starts; SetupCards turns it back on.
		NGUITools.SetActive(mGrid.gameObject, false);
	}

	private void RewardTypeSetup()
	{
		if (mInitInfo != null)
		{
			GameObject bgContainers = Util.GetObjectExactMatch(gameObject, "BGContainers");
			if (bgContainers != null)
			{
				for (int i = 0; i < bgContainers.transform.childCount; i++)
				{
					Transform bgContainerTransform = bgContainers.transform.GetChild(i);
					if (bgContainerTransform != null)
					{
						// Activates only the child that is the contextual container; all others
						// are deactivated.
						bool showContainer = (ContextualBGContainer == null) ? false : (bgContainerTransform.gameObject == ContextualBGContainer);
						NGUITools.SetActive(bgContainerTransform.gameObject, showContainer);
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the page at mRedeemerListIndex and advances the index. It does nothing once every
	/// page has been shown.
	/// </summary>
	public void SetupCards()
	{
		// reset our grid
		if (mGrid != null)
		{
			NGUITools.SetActive(mGrid.gameObject, true);
		}

		if (mRedeemerListIndex < mRedeemerItems.Count)
		{
			List<RedeemerItem> reds = mRedeemerItems[mRedeemerListIndex];

			// create summary cards based upon the redeemers
			mResourceCardInfo = new CurrencyRewardCard.ItemInfo[kResourceSize];
			
			for (int i = 0; i < reds.Count; i++)
			{
				RedeemerItem item = reds[i];
				Debug.Log ("Processing RedeemerItem {0}", item.ToString());
				// Only redeemers whose action is "redeem" or empty produce cards.
				if (item.Action == "redeem" || string.IsNullOrEmpty(item.Action))
				{
					switch(item.Type)
					{
					case "inv":
						ProcessInventoryRedeemer(item);
						break;
					case "res":
						ProcessResourceRedeemer(item);
						break;
					case "gs":
						ProcessGachaRedeemer(item);
						break;
					case "vucar":
					case "car":
						ProcessCarRedeemer(item);
						break;
					case "repairallcars":
						// do nothing - not a visible redeemer.
						break;
					case "subevt":
						ProcessEventRedeemer(item);
						break;
					default:
						Debug.LogError("Unsupported redeemer item type! Was {0}", item.Type);
						break;
					}
				}
			}

			// Creates one currency card per currency whose summed quantity is above zero, after
			// all other cards of the page. For example, hc redeemers of 50 and 30 give one hc card
			// of 80.
			for (int i = 0; i < kResourceSize; i++)
			{
				if (mResourceCardInfo[i] != null && mResourceCardInfo[i].Quantity > 0)
				{
					CurrencyRewardCard rewardCard = CreateChild<CurrencyRewardCard>(CurrencyCardPrefab);
					mCurrencyCards.Add(rewardCard);
					rewardCard.SetData(mResourceCardInfo[i]);
					rewardCard.PlayRevealTransition(CardRevealed);
				}
			}

			// By now ProcessResourceRedeemer has subtracted this page's currency from the cached
			// totals.
			if (mInitInfo.UseCurrencyValues == false)
			{
				mCurrencyBar.SetData(mCachedHC, mCachedSC, mCachedUP);
			}
			
			mRedeemerListIndex += 1;

			// Repositioning waits a frame so the new children are laid out first. The scroll
			// container is shown only if the content is wider than the view.
			Coroutines.NextFrame(SafeAction.Wrap(this, () =>
			{				
				mGrid.Reposition();
				UIScrollView scrollView = Util.FindComponent<UIScrollView>(gameObject);
				if (scrollView != null)
				{
					scrollView.UpdateScrollbars(true);
					if (_scrollBarContainer != null)
					{
						NGUITools.SetActive(_scrollBarContainer, scrollView.shouldMoveHorizontally);
					}
				}
			}));
		}
	}

	/// <summary>
	/// Creates one card per unit of quantity, so a quantity of zero or less creates none.
	/// </summary>
	void ProcessEventRedeemer(RedeemerItem item)
	{
		if (EventCardPrefab != null)
		{
			for (int i = 0; i < item.Quantity; i++)
			{
				EventPointRewardCard eventRewardCard = CreateChild<EventPointRewardCard>(EventCardPrefab);
				mEventCards.Add(eventRewardCard);
				eventRewardCard.SetData(item, string.Empty);
				eventRewardCard.PlayRevealTransition(CardRevealed);
			}
		}
	}

	/// <summary>
	/// Handles both car and vucar redeemers with the same prefab.
	/// </summary>
	void ProcessCarRedeemer (RedeemerItem item)
	{
		CarRewardCard carRewardCard = CreateChild<CarRewardCard>(CarCardPrefab);
		mCarCards.Add(carRewardCard);
		carRewardCard.SetData(item);
		carRewardCard.PlayRevealTransition(CardRevealed);
	}

	void ProcessGachaRedeemer(RedeemerItem item)
	{
		GachaBox box = Hub.Instance.GachaManager.GetBoxForToken(item.Data);
		if (box != null)
		{
			// Flags a new gacha token unless this popup is itself a gacha reward.
			Profile.Instance.HasNewGachaToken = mInitInfo.RewardType != RewardType.Gacha;
			GachaRewardCard gachaRewardCard = CreateChild<GachaRewardCard>(GachaCardPrefab);
			if (gachaRewardCard.gameObject != null)
			{
				Vector3 position = gachaRewardCard.gameObject.transform.localPosition;
				Vector3 scale = gachaRewardCard.gameObject.transform.localScale;
				// The gacha card is scaled to 0.7 and moved to a local y of 40, keeping its x and
				// z.
				scale.x = 0.7f;
				scale.y = 0.7f;
				position.y = 40f;
				gachaRewardCard.gameObject.transform.localPosition = position;
				gachaRewardCard.gameObject.transform.localScale = scale;
			}
			mGachaCards.Add(gachaRewardCard);
			gachaRewardCard.SetData(box, item.Quantity);
			gachaRewardCard.PlayRevealTransition(CardRevealed);
		}
		else
		{
			Debug.LogError("Couldn't find box for token {0}.", item.ToString());
		}
	}

	/// <summary>
	/// Sums the quantity into the currency's slot and, in the default mode, subtracts it from the
	/// cached total. With 500 hc on hand and a 100 hc reward, the bar starts at 400.
	/// </summary>
	void ProcessResourceRedeemer(RedeemerItem item)
	{
		int index = -1;
		switch (item.Data)
		{
		case "hc":
			index = kHCIndex;
			if (mInitInfo.UseCurrencyValues == false)
			{
				mCachedHC -= item.Quantity;
			}
			break;
		case "sc":
			index = kSCIndex;
			if (mInitInfo.UseCurrencyValues == false)
			{
				mCachedSC -= item.Quantity;
			}
			break;
		case "up":
			index = kUPIndex;
			if (mInitInfo.UseCurrencyValues == false)
			{
				mCachedUP -= item.Quantity;
			}
			break;
		// maxcars is recognized and ignored: its index stays -1, so no card is made.
		case "maxcars":
			// We don't display anything for maxcars
			break;
		default:
			Debug.LogError("Invalid resource data type! Was {0}", item.Data);
			break;
		}

		if (index >= 0)
		{
			// The first redeemer of a currency provides the card's redeemer; later ones only add
			// to its quantity.
			if (mResourceCardInfo[index] == null)
			{
				mResourceCardInfo[index] = new CurrencyRewardCard.ItemInfo();
				mResourceCardInfo[index].Redeemer = item;
			}

			mResourceCardInfo[index].Quantity += item.Quantity;
		}
	}

	/// <summary>
	/// Processes the inventory redeemer.
	/// </summary>
	/// <param name='item'>
	/// Item.
	/// </param>
	public void ProcessInventoryRedeemer(RedeemerItem item)
	{
		// Checks the same prefixes in the same order as FilterInvalidRedeemers, so every redeemer
		// that passed the filter reaches a branch here.
		if (item.Data.StartsWith("hurry"))
		{
			HurryItemRewardCard hurryCard = CreateChild<HurryItemRewardCard>(HurryCardPrefab);
			mHurryCards.Add(hurryCard);
			hurryCard.SetData(item);
			hurryCard.PlayRevealTransition(CardRevealed);
		}
		else if (item.Data.StartsWith("vu_"))
		{
			// Visual upgrade cards are skipped if the prefab is unset or has no VURewardCard
			// component.
			if (VUCardPrefab != null)
			{
				VURewardCard card = CreateChild<VURewardCard>(VUCardPrefab);
				if (card != null)
				{
					mVUCards.Add(card);
					card.SetData(item);
					card.PlayRevealTransition(CardRevealed);
				}
			}
		}
		else
		{
			InventoryRedeemerTranslator.InventoryRedeemerItemData partData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(item);

			if (partData != null)
			{
				Inventory.CardItem partCard = CreateChild<Inventory.CardItem>(RewardCardPrefab);
				mPartCards.Add(partCard);
				
				Inventory.CardItem.ItemData data = new Inventory.CardItem.ItemData();
				data.Category = partData.Category;
				data.CarClass = partData.CarClass;
				data.Rank = partData.Rank;
				// The reward quantity is shown on the card, while the inventory count, tree stages
				// and other extras are hidden.
				data.Count = item.Quantity;
				data.HideItemCount = true;
				data.HideTreeStages = true;
				data.HideClassSprite = false;
				data.DisplayRewardQuantity = true;
				
				partCard.SetData(data);
				partCard.PlayRevealTransition(CardRevealed);
			}
		}
	}

	/// <summary>
	/// Instantiates the prefab under the grid, registers its widget container with the grid so
	/// Reposition places it, and counts one pending reveal. Every caller passes CardRevealed to
	/// PlayRevealTransition, which balances that count.
	/// </summary>
	T CreateChild<T>(GameObject prefab) where T : Component
	{
		GameObject obj = NGUITools.AddChild(mGrid.gameObject, prefab);
		T component = Util.FindComponent<T>(obj);
		
		AlignUIElements.AlignedObject rewardCard = new AlignUIElements.AlignedObject();		
		rewardCard.widgetHolder = Util.FindComponent<EBGWidgetContainer>(obj);
		mGrid.alignedObjects.Add(rewardCard);
		
		mCardsNeedingReveal += 1;
		
		return component;
	}

	#region Card Render Transition Handling
	/// <summary>
	/// Starts the card flow for a page once per page, only when the main transition is idle and
	/// every card has been revealed.
	/// </summary>
	void ClickHandler()
	{
		//this is called for spam protection too, so cards could be still animating. Wait for mCardsNeedingReveal==0 then we are good to proceed.
		if (!mStartedCardTransition && !mTransition.IsPlaying && mCardsNeedingReveal == 0)
		{			
			mStartedCardTransition = true;
			StartCardTransitions();
		}
	}

	void CardRevealed()
	{
		mCardsNeedingReveal -= 1;
	}

	/// <summary>
	/// Clears the per-page flags so StartCardTransitions walks every category again on the next
	/// page.
	/// </summary>
	void ResetTransitionState()
	{
		mStartedCardTransition = false;
		mDidCurrencyTransition = false;
		mDidGachaTransition = false;
		mDidPartsTransition = false;
		mDidCarTransition = false;
		mDidHurryTransition = false;
		mDidEventPointsTransition = false;
		mDidVUTransition = false;
	}

	/// <summary>
	/// Acts only when no card animations are running. It moves on to the next page if one remains.
	/// Otherwise it closes the window, first sliding out the inventory buttons or, failing that,
	/// the currency container.
	/// </summary>
	void CheckTransitions()
	{
		if (mActiveCardTransitions <= 0 && mTransition != null)
		{
			if (mRedeemerItems != null && mRedeemerListIndex < mRedeemerItems.Count)
			{
				ResetTransitionState();
				// Playing the effect transition again begins the next page.
				mTransition.PlayTransitionByName(kEffectTransition);
			}
			else if (mInventoryContainerIn == true)
			{				
				PlayButtonTransitionOut(SafeAction.Wrap(this, () => 
				{
					base.CloseWindow();
				}));
			}
			else if (mCurrencyContainerIn == true)
			{
				PlayCurrencyTransitionOut(SafeAction.Wrap(this, () => 
				{
					base.CloseWindow();
				}));
			}
			else
			{
				base.CloseWindow();
			}
		}
	}

	/// <summary>
	/// Starts the first category that is not done and still has cards, in this order: currency,
	/// cars, gacha, hurry, parts, visual upgrades, event points. The last card callback of that
	/// category calls this method again, and once nothing is left it goes on to CheckTransitions.
	/// </summary>
	void StartCardTransitions()
	{
		// HC,SC,UP - currency 
		if (mDidCurrencyTransition == false && mCurrencyCards.Count > 0)
		{
			DoCurrencyTransition();
		}
		else if (mDidCarTransition == false && mCarCards.Count > 0)
		{
			mDidCarTransition = true;
			DoInventoryTransition(mCarCards, mCarsButton, "ff7_ui_reward_car");
		}
		else if (mDidGachaTransition == false && mGachaCards.Count > 0)
		{
			mDidGachaTransition = true;
			DoInventoryTransition(mGachaCards, mGachaButton, "ff7_ui_reward_gacha_spin");
		}
		else if (mDidHurryTransition == false && mHurryCards.Count > 0)
		{
			mDidHurryTransition = true;
			DoInventoryTransition(mHurryCards, mHurryButton, "ff7_ui_reward_hurry_card");
		}
		else if (mDidPartsTransition == false && mPartCards.Count > 0)
		{
			mDidPartsTransition = true;
			DoInventoryTransition(mPartCards, mPartsButton, "ff7_ui_reward_upgrade_part");
		}
		else if (mDidVUTransition == false && mVUCards.Count > 0)
		{
			mDidVUTransition = true;
			DoInventoryTransition(mVUCards, mVUButton, "ff7_ui_reward_upgrade_part");
		}
		else if (mDidEventPointsTransition == false && mEventCards.Count > 0)
		{
			mDidEventPointsTransition = true;
			DoInventoryTransition(mEventCards, null, string.Empty, false);
		}
		else
		{
			CheckTransitions();
		}
	}

	void DoCurrencyTransition()
	{
		// Marks currency done before any animation, so a re-entry from StartCardTransitions moves
		// on to the next category.
		mDidCurrencyTransition = true;	
		UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in", AudioEmitter.PlayMode.Forced);
		PlayCurrencyTransitionIn(SafeAction.Wrap(this, () => 
		{
			// After the currency container has slid in, each card flies to the bar. When it lands,
			// its amount is added to the bar, and its received title and sound play.
			mActiveCardTransitions = 0;
			for (int i = mCurrencyCards.Count - 1; i >= 0; i--)
			{
				CurrencyRewardCard card = mCurrencyCards[i];
				mActiveCardTransitions++;

				card.PlayMoveTransition(SafeAction.Wrap(this, () => 
				{
					mCurrencyCards.Remove(card);
					mActiveCardTransitions--;
					GameObject.Destroy(card.gameObject);

					// Show the corresponding transition in the currency bar
					string receivedTitleItemName = string.Empty;
					string audioCue = string.Empty;
					switch (card.CurrencyType)
					{
					case "hc":
						receivedTitleItemName = kHCReceived;
						audioCue = "ff7_ui_reward_hard_currency";
						break;
					case "sc":
						receivedTitleItemName = kSCReceived;
						audioCue = "ff7_ui_reward_coin";
						break;
					case "up":
						receivedTitleItemName = kUPReceived;
						audioCue = "ff7_ui_reward_upgrade_points";
						break;
					default:
						break;
					}
					
					// The bar adds the landed amount on top of the cached starting value set in
					// SetupCards.
					mCurrencyBar.AddCurrency(card.Quantity, card.CurrencyType);
					UITransition.Transition t = mTransition.GetTransition(receivedTitleItemName);
					if (!string.IsNullOrEmpty(audioCue))
					{
						UIAudioManager.Instance.PlayAudio(audioCue, AudioEmitter.PlayMode.Forced);
					}

					if (t != null)
					{
						// A received title that is already playing is not restarted, and its card
						// does not continue the chain.
						if (!t.IsPlaying)
						{
							mTransition.PlayTransitionByName(receivedTitleItemName, SafeAction.Wrap(this, () =>
							{	
								// Only when no card is still moving does the container slide out
								// and the chain continue, after the title finishes.
								if (CardsTransitioning == false)
								{
									UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_out", AudioEmitter.PlayMode.Forced);
									PlayCurrencyTransitionOut(SafeAction.Wrap(this, () => 
									{	
										StartCardTransitions();
									}));
								}
							}));
						}
					}
					else
					{
						// When the currency has no received title, the container slides out as
						// soon as the last card lands.
						if (CardsTransitioning == false)
						{
							PlayCurrencyTransitionOut(SafeAction.Wrap(this, () => 
							{	
								StartCardTransitions();
							}));
						}
					}
				}));
			}
		}));
	}

	/// <summary>
	/// Callers pass only non-empty lists; with an empty list no card callback would run to continue
	/// the chain. With the button container, the button is shown, the buttons slide in and the
	/// cards fly. After the last card lands, Item Received plays, the buttons slide out and the
	/// button is hidden before the next category starts.
	/// </summary>
	void DoInventoryTransition<T>(List<T> cardList, GameObject button, string audioCue, bool useButtonContainer = true) where T : RewardCardBase
	{
		if (useButtonContainer == true)
		{
			NGUITools.SetActive(button, true);

			UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in", AudioEmitter.PlayMode.Forced);
			PlayButtonTransitionIn(SafeAction.Wrap(this, () => 
			{
				mActiveCardTransitions = 0;
				for (int i = cardList.Count - 1; i >= 0; i--)
				{
					T card = cardList[i];
					mActiveCardTransitions++;

					UIAudioManager.Instance.PlayAudio("ff7_ui_icon_fly_up", AudioEmitter.PlayMode.Forced);

					card.PlayMoveTransition(SafeAction.Wrap(this, () =>
					{
						mActiveCardTransitions--;
						cardList.Remove(card);
						GameObject.Destroy(card.gameObject);

						if (!string.IsNullOrEmpty(audioCue))
						{
							UIAudioManager.Instance.PlayAudio(audioCue, AudioEmitter.PlayMode.Forced);
						}

						if (CardsTransitioning == false)
						{
							mTransition.PlayTransitionByName(kItemReceived, SafeAction.Wrap(this, () =>
							{	
								UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_out", AudioEmitter.PlayMode.Forced);
								PlayButtonTransitionOut(SafeAction.Wrap(this, () => 
								{	
									NGUITools.SetActive(button, false);
									StartCardTransitions();
								}));
							}));
						}
					}));
				}
			}));
		}
		else
		{
			// Without the button container, the cards fly and the next category starts as soon as
			// the last one lands.
			mActiveCardTransitions = 0;
			for (int i = cardList.Count - 1; i >= 0; i--)
			{
				T card = cardList[i];
				mActiveCardTransitions++;

				UIAudioManager.Instance.PlayAudio("ff7_ui_icon_fly_up", AudioEmitter.PlayMode.Forced);

				card.PlayMoveTransition(SafeAction.Wrap(this, () =>
				{
					mActiveCardTransitions--;
					cardList.Remove(card);
					GameObject.Destroy(card.gameObject);

					if (!string.IsNullOrEmpty(audioCue))
					{
						UIAudioManager.Instance.PlayAudio(audioCue, AudioEmitter.PlayMode.Forced);
					}

					if (CardsTransitioning == false)
					{						
						StartCardTransitions();
					}
				}));
			}
		}
	}

	/// <summary>
	/// The Play*Transition helpers update the container flags only when their animation has
	/// finished, and then call the optional callback.
	/// </summary>
	void PlayButtonTransitionOut(EB.Action onFinished)
	{
		mTransition.PlayTransitionByName(kButtonsDown, SafeAction.Wrap(this, () => 
		{	
			mInventoryContainerIn = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}));
	}
	
	void PlayButtonTransitionIn(EB.Action onFinished)
	{
		mTransition.PlayTransitionByName(kButtonsUp, SafeAction.Wrap(this, () => 
		{	
			mInventoryContainerIn = true;
			if (onFinished != null)
			{
				onFinished();
			}
		}));
	}

	void PlayCurrencyTransitionIn(EB.Action onFinished)
	{
		mTransition.PlayTransitionByName(kCurrencyIn, SafeAction.Wrap(this, () => 
		{
			mCurrencyContainerIn = true;
			if (onFinished != null)
			{
				onFinished();
			}
		}));
	}
	
	void PlayCurrencyTransitionOut(EB.Action onFinished)
	{
		mTransition.PlayTransitionByName(kCurrencyOut, SafeAction.Wrap(this, () => 
		{
			mCurrencyContainerIn = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}));
	}

	#endregion Card Render Transition Handling

	#region InitInfo
	/// <summary>
	/// Data passed to the popup through windowInfo.initData.data. Without Redeemers, or with an
	/// empty Redeemers list, SetupWindow shows an error and closes.
	/// </summary>
	public class InitInfo
	{
		public List<List<RedeemerItem>> Redeemers;
		public RewardType RewardType;
		public string DescriptionID;
		public BackgroundType BackgroundType;

		public long HC = 0;
		public long SC = 0;
		public long UP = 0;
		/// <summary>
		/// When false, HC, SC and UP are ignored and totals are read from ResourcesManager instead.
		/// </summary>
		public bool UseCurrencyValues;
		
		// Constructors
		public InitInfo(List<List<RedeemerItem>> redeemers, RewardType rewardType, string descriptionID = "", BackgroundType backgroundType = BackgroundType.Texture, long hc = 0, long sc = 0, long up = 0, bool useCurrency = false)
		{
			RewardType = rewardType;
			BackgroundType = backgroundType;
			UseCurrencyValues = useCurrency;
			Redeemers = redeemers;
			DescriptionID = descriptionID;
			
			HC = hc;
			SC = sc;
			UP = up;
		}
	}

	/// <summary>
	/// Selects the intro transition, title and background container. Types without an entry in
	/// those switches get no contextual intro or background.
	/// </summary>
	public enum RewardType
	{
		SalvageCar,
		SalvageParts,
		LevelUp,
		Gacha,
		StoryRaceReward,
		GrindRaceReward,
		EventPoints,
		Milestone,
		Mission,
		CrewMission,
		LadderMilestone
	}

	/// <summary>
	/// None shows neither background and also hides the action container, which is shown only for
	/// Texture.
	/// </summary>
	public enum BackgroundType
	{
		None,
		Texture,
		Fader
	}
	#endregion InitInfo
}
