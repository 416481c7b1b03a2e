using UnityEngine;
using System;
using System.Collections.Generic;
using EB;
using EB.Sparx;

/// <summary>
/// Class for SimRaceResults_Screen, a window that displays the results of a Sim Race
/// </summary>
public class SimRaceResults_Screen : Window 
{
	/// <summary>
	/// Position of upgrade points on screen
	/// </summary>
	public Vector3 MissionPointPosition = new Vector3( 0.0f , -230.0f, 0.0f);
	
	/// <summary>
	/// Delay in displaying upgrade points on screen
	/// </summary>
	public float MissionPointDelay = 2.2f;
	/// <summary>
	/// Label colours for the active reward column and for the others; DisplayReward picks the
	/// active colour when activeColumn is 0.
	/// </summary>
	public Color ActiveRewardColor;
	public Color InactiveRewardColor;
	
	private GameObject _playerInfoContainer;		// Player data container
	private GameObject _opponentInfoContainer;	// Opponent data
	
	private SimRaceOpponentInfo _simOpponentInfo;	// Opponent data thats being used
	private SimRacePlayerInfo _simPlayerInfo;		// Player data thats being used
	private RaceDB.RaceData _raceData;				// Info about the race thats being simulated
	private SimRace_Screen.ResultsInfo _initInfo;	// Info about the results, such as if the player won or lost
	private UITransition _transition;
	private RaceSelect_PrizeProgress _challengePrize = null;
	private bool _clicked = false;
	
	/// <summary>
	/// Displays one rewards column
	/// </summary>
	/// <param name="currentColumn">Column to display rewards on</param>
	/// <param name="reward0">Data for the 1st reward type</param>
	/// <param name="reward1">Data for the 2nd reward type</param>
	/// <param name="spriteName">Name of the reward sprite</param>
	/// <param name="multiplier">Multiplier text</param>
	/// <param name="activeColumn">Flag that states if this is an active position</param>
	private void DisplayReward( GameObject currentColumn, string reward0, string reward1, string spriteName, float multiplier, int activeColumn=0)
	{
		currentColumn.SetActive(true);
		
		currentColumn.SetLabelContents("Label0", reward0);
		currentColumn.SetLabelContents("Label1", reward1);
		
		UILabel challengeLabel = currentColumn.FindComponentUnder<UILabel>("Label0");
		challengeLabel.text = reward0;
		// Every current caller leaves activeColumn at its default of 0, so all columns get
		// ActiveRewardColor.
		challengeLabel.color = ( activeColumn == 0 ) ? ActiveRewardColor : InactiveRewardColor;
		
		if(!string.IsNullOrEmpty(spriteName))
		{
			var rewardSprite = currentColumn.FindComponent<UISprite>();
			rewardSprite.spriteName = spriteName;
			rewardSprite.MakePixelPerfect();
		}	

		
		var multiplierParent = currentColumn.GetObjectExactMatch("Multiplier");
		
		// The multiplier badge is shown only for values above 1.
		if (multiplier > 1.0f)
		{
			multiplierParent.SetActive(true);
			string multiplierText = EB.Localizer.Format( "ID_UI_RESULTS_MULTIPLIER", multiplier);
			multiplierParent.SetLabelContents("MultiplierLabel", multiplierText);
		}
		else
		{
			multiplierParent.SetActive(false);
		}
	}
	
	/// <summary>
	/// Displays the player rewards.
	/// </summary>
	private void DisplayRewards()
	{		
		// get rewards scroll container
		GameObject alignObj = gameObject.GetObjectExactMatch("RewardsHorizontalAlign");
		if (alignObj == null) 
		{
			EB.Debug.LogError("Couldn't find RewardsHorizontalAlign");
			return;
		}
		
		//result text is done here
		GameObject titleObj = alignObj.GetObjectExactMatch(@"RewardsTitleColumn");
		if( titleObj != null )
		{
			titleObj.SetLabelContents("Label1", "ID_UI_RESULTS_REWARDS_REGULAR");
			titleObj.SetLabelContents("Label2", "ID_UI_RESULTS_REWARDS_VIP");
		}
		
		// Get Column containers
		var reward_columns = alignObj.GetSortedChildren("RewardsColumn");
		int curRewardColumn = 0;
		
		// All multipliers stay at 1.0, so the rewards are shown unscaled and no multiplier badge
		// appears.
		float multiplierXP = 1.0f, multiplierMU = 1.0f, multiplierSC = 1.0f, multiplierHC = 1.0f;
		RaceDBSparxAPI.RaceRewards rewards = _initInfo.raceRewards;
		// With no rewards or no columns, the preset columns are left as they are and mission
		// points are not played.
		if (rewards == null || reward_columns.Count == 0)
			return;
		VisualUpgrades.StyleBonusManager.StyleBonusLevelInfo styleMultiplierInfo = null;
		
		OwnedCarsManager.CarRecord activeRecord = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
		if (activeRecord != null)
		{
			styleMultiplierInfo = VisualUpgrades.StyleBonusManager.Instance.GetActiveStyleBonus(activeRecord);
		}
		
		// Rewardsfor Player Can be multiplied by different source (Crew XP)
		float xpReward = rewards.xp;
		// Columns are filled in a fixed order (XP, upgrade points, soft currency, hard currency),
		// and rewards that are zero are skipped; for example, if only XP and soft currency are
		// non-zero, they take columns 0 and 1.
		if (xpReward > 0)
		{
			string vipXPText = string.Empty;
			// The VIP style bonus text is shown only on a win and only when the active car has a
			// style bonus.
			if (styleMultiplierInfo != null && _initInfo.won)
			{
				vipXPText = styleMultiplierInfo.LocalizePrize("xp");
			}
			// This indexes past the end of the list if there are fewer columns than positive
			// rewards.
			DisplayReward(reward_columns[curRewardColumn],xpReward.ToString(), vipXPText, "Icon_XP", multiplierXP);
			curRewardColumn ++;
		}
		
		float upgradePointsReward = rewards.upgradePoints;
		upgradePointsReward *= multiplierMU;
		if (upgradePointsReward > 0)
		{
			string vipUPText = string.Empty;
			if (styleMultiplierInfo != null && _initInfo.won)
			{
				vipUPText = styleMultiplierInfo.LocalizePrize("up");
			}
			DisplayReward(reward_columns[curRewardColumn],upgradePointsReward.ToString(), vipUPText, "Icon_Upgrade_Mid", multiplierMU);
			curRewardColumn ++;
		}
		
		float softCurrencyReward = rewards.softCurrency;
		softCurrencyReward *= multiplierSC;
		if (softCurrencyReward > 0)
		{
			string vipSCText = string.Empty;
			if (styleMultiplierInfo != null && _initInfo.won)
			{
				vipSCText = styleMultiplierInfo.LocalizePrize("sc");
			}
			
			DisplayReward(reward_columns[curRewardColumn],softCurrencyReward.ToString(), vipSCText, "Icon_SC_Mid", multiplierSC);
			curRewardColumn ++;
		}
		
		float hardCurrencyReward = rewards.hardCurrency;
		hardCurrencyReward *= multiplierHC;
		if (hardCurrencyReward > 0)
		{
			string vipHCText = string.Empty;
			if (styleMultiplierInfo != null && _initInfo.won)
			{
				vipHCText = styleMultiplierInfo.LocalizePrize("hc");
			}
			DisplayReward(reward_columns[curRewardColumn],hardCurrencyReward.ToString(),vipHCText, "Icon_HC_Mid", multiplierHC);
			curRewardColumn ++;
		}
		
		// Deactivate any remaining columns setup in frontend
		for( int i = curRewardColumn; i < reward_columns.Count ; i++ ) 
		{
			reward_columns[i].SetActive( false );
		}
		
		if( MissionPointHelper.Instance != null)
		{
			MissionPointHelper.Instance.SetParams(MissionPointPosition, MissionPointDelay, gameObject);
			MissionPointHelper.Instance.PlayMissionPoints();
		}
	}
	
	/// <summary>
	/// Teardown 
	/// </summary>
	protected override void TeardownWindow()
	{
		base.TeardownWindow();
	}
	// This will be called after every window finishes opening.
	protected override void WindowReady()
	{	
		base.WindowReady();
		// SetupWindow already hid the blocker; this hides it again with a fade once the window is
		// ready.
		FullScreenBlocker.Hide(0.15f);
	}
	
	protected override void SetupWindow()
	{
		base.SetupWindow();
		FullScreenBlocker.Hide();
		
		// Extract the data
		if(windowInfo.initData == null || windowInfo.initData.data == null)
		{
			// Without results data, the screen goes straight back to race selection.
			ReturntoFE();
			return;
		}
		
		_initInfo = windowInfo.initData.data as SimRace_Screen.ResultsInfo;
		if(_initInfo == null || _initInfo.data == null)
		{
			EB.Debug.LogError("No race data provided - returning to FE");
			ReturntoFE();
			return;
		}
		_raceData = _initInfo.data;
		
		
		_transition = gameObject.FindComponent<UITransition>();
		
		//	Containers
		_playerInfoContainer = EB.Util.GetObjectExactMatch(gameObject, "PlayerInfo");
		_opponentInfoContainer = EB.Util.GetObjectExactMatch(gameObject, "OpponentInfo");	
		
		_simOpponentInfo = _opponentInfoContainer.FindComponent<SimRaceOpponentInfo>();
		_simPlayerInfo = _playerInfoContainer.FindComponent<SimRacePlayerInfo>();
		SimRaceUtils.SetPlayerData(_simPlayerInfo);
		// Setup players
		SimRaceUtils.SetupOpponentData(_simOpponentInfo, _raceData, _initInfo.OpponentInfo );
			
		// Exactly one side is marked as the winner.
		_simPlayerInfo.SetWonRace( _initInfo.won );
		_simOpponentInfo.SetWonRace( !_initInfo.won );
		
		// enable win/loss results
		GameObject lose = EB.Util.GetObjectExactMatch(gameObject,"LoseLabel");
		if( lose != null )
			NGUITools.SetActive(lose, !_initInfo.won); 
		
		GameObject win = EB.Util.GetObjectExactMatch(gameObject,"WinLabel");
		if( win != null )
			NGUITools.SetActive(win, _initInfo.won); 	
		
		// Gacha Challenge Prize
		GameObject challengePrize = EB.Util.GetObjectExactMatch( gameObject, "ChallengePrizeContainer");
		if (challengePrize != null)
		{
			// The prize container is shown only for grind races.
			bool isGrind = ( _raceData.RaceCategory == RaceDB.RACE_CATEGORY.GRIND );
			NGUITools.SetActive( challengePrize, isGrind );
			if( isGrind )
			{
				_challengePrize = challengePrize.FindComponent<RaceSelect_PrizeProgress>();
				if( _challengePrize != null )
				{
					// The token count is read before the spin, so the prize display can animate
					// from that starting value.
					Profile.Instance.PlayedChallengeTransition = !_initInfo.won;
					int initTokenCount = Hub.Instance.GachaManager.GetTokenCount(_raceData.GachaTokenReward);
					_challengePrize.Init( initTokenCount, _initInfo.won, false );
				}
			}
		}
		
		// Rewards
		DisplayRewards();
	
		//this centralizes handling and makes enabling input easier, etc...
		var fullScreenInput = gameObject.GetObjectExactMatch("FullScreenInput");
		// This throws if FullScreenInput has no BoxCollider, so the else branch below only runs if
		// the component lookup itself returns something whose gameObject is null.
		GameObject fullScreenCollider = fullScreenInput.FindComponent<BoxCollider>().gameObject;
		if (fullScreenCollider != null)
		{
			UIEventListener.Get(fullScreenCollider).onClick = delegate(GameObject go)
			{
				ClickHandler();
			};
		}
		else
		{
			//Close window if no button available
			ReturntoFE();
		}
	}
	
	private void ClickHandler()
	{
		// _clicked makes the exit sequence run once, and a click during a transition is ignored.
		if( !_transition.IsPlaying && !_clicked )
		{
			_clicked = true;
			_transition.PlayTransitionByName( "RewardsTransition-Out", SafeAction.Wrap(this, delegate(){
				CheckChallengePrize(SafeAction.Wrap(this, delegate() 
				{
					if (_initInfo.raceRewards != null && _initInfo.raceRewards.Redeemers.Count > 0)
					{
						List<RedeemerItem> redeemers = _initInfo.raceRewards.Redeemers;
						
						//Check and remove tokens (DE1158)
						if (_raceData != null)
						{
							var gachaTokenReward = _raceData.GachaTokenReward;
							if (!string.IsNullOrEmpty(gachaTokenReward))
							{
								// Gacha tokens are removed from the redeemer list, since the prize
								// spin shows them instead; iterating backwards keeps the indices
								// valid while removing.
								for (var index = redeemers.Count - 1; index >= 0; index--)
								{
									if (redeemers[index].Data == gachaTokenReward)
									{
										redeemers.RemoveAt(index);
									}
								}
							}
						}
						
						if (redeemers.Count > 0)
						{
							// Show a popup of redeemrs if any
							WindowManager.WindowInitInfo popupInitData = new WindowManager.WindowInitInfo();
							List<List<RedeemerItem>> redeemerData = new List<List<RedeemerItem>>();
							// This is the same list object as redeemers, so the popup receives the
							// version with the tokens removed.
							redeemerData.Add( _initInfo.raceRewards.Redeemers );
							SecondaryReward_Popup.InitInfo popupNews = 
								new SecondaryReward_Popup.InitInfo( redeemerData, 
								                                   SecondaryReward_Popup.RewardType.StoryRaceReward, 
								                                   string.Empty, 
								                                   SecondaryReward_Popup.BackgroundType.None );
							popupInitData.data = popupNews;
							WindowManager.Instance.Open ( FastWindowLayer.Popup, "SecondaryReward_Popup", popupInitData, 
							                             SafeAction.Wrap<WindowManager.WindowInfo>( this, (info) => { ReturntoFE();}), false );
						}
						else
						{	
							// Nothing to redeem, back to frontend
							ReturntoFE();
						}
					}
					else
					{	
						// Nothing to redeem, back to frontend
						ReturntoFE();
					}					
				}));	
			}), false);
		}
	}
	
	/// <summary>
	/// The callback is always invoked exactly once: right away, or after the spin finishes.
	/// </summary>
	private void CheckChallengePrize(EB.Action callback)
	{
		if( _challengePrize != null )
		{
			if( _challengePrize.CanDoGachaSpin(_raceData.GachaTokenReward, _raceData.GachaTokenBox) )
			{
				// Grinds are the only mode that rewards gacha tokens currently (extend to players/friends if needed)
				_challengePrize.CheckForGachaSpin(_raceData.GachaTokenReward, _raceData.GachaTokenBox
				                                  ,SafeAction.Wrap(this,delegate (){ if(callback != null) { callback();} }));
			}
			else
			{	
				if(callback != null)
				{
					callback();
				}
			}
		}
		else
		{
			if(callback != null)
			{
				callback();	
			}
		}
	}
	
	public override void OnBackClicked()
	{
		ReturntoFE();
	}

	
	/// <summary>
	/// Fades to black over 0.3 seconds, then replaces this screen with race selection in sim-race
	/// mode; that screen is told to turn off the blocker.
	/// </summary>
	private void ReturntoFE()
	{
		RaceSelect_Screen.InitData initData = new RaceSelect_Screen.InitData();
		initData.SimRace = true;
		initData.TurnOffFullScrBlocker = true;
		WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
		info.data = initData;
		
		FullScreenBlocker.SetColor(Color.black);
		FullScreenBlocker.Show(0.3f,SafeAction.Wrap(this,delegate() 
		{
			WindowManager.Instance.Replace( FastWindowLayer.Screen, "RaceSelect_Screen", info );
		}));
	}
	
	/// <summary>
	/// Applys the changes to the prize wheel piece (gold coins counter jump up)
	/// </summary>
	private void DoPrizeTransition()
	{
		// Complete transition of property piece
		if( _challengePrize != null && _raceData != null )
		{	
			int tokenCount = Hub.Instance.GachaManager.GetTokenCount( _raceData.GachaTokenReward );
			_challengePrize.Refresh( tokenCount ,BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, delegate ()
				{return;})
			);
		}
	}
}
