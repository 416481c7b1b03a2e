/*
 * Builds and animates the race HUD's "versus" intro, which shows a card for the local player and,
 * for drag, drift and street races, one for the opponent. InitializeVSGroup picks which card
 * branch to show from the race category and fills in names, crew tags, rank or emblem, car label,
 * class icon and quality banner. It stores the chosen cards and the car class names in fields that
 * SetupProfile, the PlayTrack sound methods and the banner code read later, so it must run before
 * them. ShowVSGroup chains the user, VS and opponent in-animations and then starts
 * ToggleVSGroupInfo's endless swap between the profile and car views. HideVSGroup pauses whatever
 * is playing and runs the out-animations. A drift-corner warning handler is also kept here.
 */
using UnityEngine;
using System;
using EB.Sparx;

public partial class HudUI : Window 
{
	/// <summary>
	/// True only while a countdown is active and not paused; either flag alone gives false.
	/// </summary>
	public bool CountdownRunning
	{
		get { return _countdown && !PauseCountdown; }
	}

	/// <summary>
	/// Fills the player half of the VS panel and then, for drag, drift, street and
	/// street-to-getaway races, the opponent half. Every early return leaves the remaining UI as it
	/// was. The card fields and the two intro sound IDs set here are read later by SetupProfile,
	/// the opponent title code and PlayTrack_UserIn/OpponentIn.
	/// </summary>
	void InitializeVSGroup()
	{
		// Get handles for the different branches
		GameObject _userTransitionGroup 	= EB.Util.GetObjectExactMatch(this.gameObject, "UserTransitionGroup");

		// Without the user transition group nothing is set up, not even the card fields below.
		if (_userTransitionGroup == null)
			return;

		//user
		GameObject playerCrewInfo 	= EB.Util.GetObjectExactMatch( _userTransitionGroup, "CrewUserDetail");
		GameObject playerProfileInfo 	= EB.Util.GetObjectExactMatch(	_userTransitionGroup, "RankUserDetail");
		GameObject userStoryInfo 	= EB.Util.GetObjectExactMatch( _userTransitionGroup, "StoryUserDetail");
		GameObject userStoryCarInfo = EB.Util.GetObjectExactMatch( _userTransitionGroup, "StoryCarUserDetail");

		// These fields are assigned before the null checks, so they hold whatever was found even
		// if the method returns at the next check.
		_userProfileCard = userStoryInfo;
		_userCarCard = userStoryCarInfo;

		// The story car card is not part of this check, and a missing RaceData stops both halves
		// of the setup.
		if( playerCrewInfo == null || 
			playerProfileInfo == null || 
			userStoryInfo == null || 
			RaceManager.Instance.RaceData == null )
			return;

		GameObject playerCard = null;
		GameObject playerCarCard = null;
		string clanTag = string.Empty;

		// The crew tag gets a trailing dot so it reads as a prefix, e.g. tag "ABC" becomes "ABC.";
		// with no current alliance it stays empty.
		AlliancesDB clansDB = EB.Sparx.Hub.Instance.AlliancesManager.DB;
		if(clansDB != null)
		{
			Alliance crew = clansDB.currentAlliance;
			if(crew != null)
			{
				clanTag = crew.tag + ".";
			}
		}

		//store if story info is used
		bool isStoryInfoInUse = false;

		// Decide which branch to show, and set
		// the player card and opponent card GameObjects...
		switch(RaceManager.Instance.RaceData.RaceCategory)
		{
			// Crew battles show the crew card with the player's alliance emblem. The car label is
			// still written to the story car card even though it is hidden here.
			case RaceDB.RACE_CATEGORY.CREW_BATTLE:
			{
				playerCrewInfo.SetActive(true);
				playerProfileInfo.SetActive(false);
				userStoryInfo.SetActive(false);
				userStoryCarInfo.SetActive(false);

				playerCard = playerCrewInfo;
				playerCarCard = userStoryCarInfo;

				//try and retrieve the current alliance
				if( (EB.Sparx.Hub.Instance == null) || (EB.Sparx.Hub.Instance.AlliancesManager == null))
				{
					if(EB.Sparx.Hub.Instance == null)
					{
						EB.Debug.LogWarning("EB.Sparx.Hub.Instance is NULL, this is bad.");
					}
					else if(EB.Sparx.Hub.Instance.AlliancesManager == null)
					{
						EB.Debug.LogWarning("EB.Sparx.Hub.Instance.AlliancesManager is NULL, this is bad.");
					}
				}
				else 
				{					
					if(clansDB != null)
					{
						Alliance crew = clansDB.currentAlliance;
						if(crew != null)
						{
							AllianceCardItem.ItemData itemData = new AllianceCardItem.ItemData();
							itemData.alliance = crew;
							AllianceEmblemHelper.Recipe allianceEmblemRecipe = new AllianceEmblemHelper.Recipe(itemData.alliance.data);
							// The division comes from a freshly built ItemData that has only its
							// alliance set, and InitializeEmblem tints the border only when this
							// value is 0 or more.
							int division = itemData.division;
							InitializeEmblem( allianceEmblemRecipe, division, playerCard );
						}
					}
				}
			}
			break;
			// These categories show the story card with the racer icon instead of the rank
			// container. Setting isStoryInfoInUse makes the car label below include the power
			// index.
			case RaceDB.RACE_CATEGORY.STORY:
			case RaceDB.RACE_CATEGORY.GRIND:
			case RaceDB.RACE_CATEGORY.LADDER:
			case RaceDB.RACE_CATEGORY.DAILY:
			{				
				isStoryInfoInUse = true;

				playerCrewInfo.SetActive(false);
				playerProfileInfo.SetActive(false);
				userStoryInfo.SetActive(true);
				userStoryCarInfo.SetActive(true);

				playerCard = userStoryInfo;
				playerCarCard = userStoryCarInfo;

				GameObject container = EB.Util.GetObjectExactMatch( playerCard, "RankContainer");
				GameObject icon = EB.Util.GetObjectExactMatch( playerCard, "RacerIcon");
				container.SetActive(false);
				icon.SetActive(true);

				if( (EB.Sparx.Hub.Instance == null) || (EB.Sparx.Hub.Instance.AlliancesManager == null))
				{
					if(EB.Sparx.Hub.Instance == null)
					{
						EB.Debug.LogWarning("EB.Sparx.Hub.Instance is NULL, this is bad.");
					}
					else if(EB.Sparx.Hub.Instance.AlliancesManager == null)
					{
						EB.Debug.LogWarning("EB.Sparx.Hub.Instance.AlliancesManager is NULL, this is bad.");
					}
				}
			}
			break;

			// Same layout as the story categories: racer icon visible, rank container hidden, and
			// the power index added to the car label.
			case RaceDB.RACE_CATEGORY.RANDOM_GRIND:
			{				
				isStoryInfoInUse = true;

				playerCrewInfo.SetActive(false);
				playerProfileInfo.SetActive(false);
				userStoryInfo.SetActive(true);
				userStoryCarInfo.SetActive(true);
				
				playerCard = userStoryInfo;
				playerCarCard = userStoryCarInfo;
				
				GameObject container = EB.Util.GetObjectExactMatch( playerCard, "RankContainer");
				GameObject icon = EB.Util.GetObjectExactMatch( playerCard, "RacerIcon");
				container.SetActive(false);
				icon.SetActive(true);
				
				if( (EB.Sparx.Hub.Instance == null) || (EB.Sparx.Hub.Instance.AlliancesManager == null))
				{
					if(EB.Sparx.Hub.Instance == null)
					{
						EB.Debug.LogWarning("EB.Sparx.Hub.Instance is NULL, this is bad.");
					}
					else if(EB.Sparx.Hub.Instance.AlliancesManager == null)
					{
						EB.Debug.LogWarning("EB.Sparx.Hub.Instance.AlliancesManager is NULL, this is bad.");
					}
				}
			}
			break;

			// PVP shows the rank container instead of the racer icon, with either an elite rank
			// and the elite star or a milestone number and the normal star.
			case RaceDB.RACE_CATEGORY.PVP:
			{
				isStoryInfoInUse = true;

				playerCrewInfo.SetActive(false);
				playerProfileInfo.SetActive(false);
				userStoryInfo.SetActive(true);
				userStoryCarInfo.SetActive(true);
				
				playerCard = userStoryInfo;
				playerCarCard = userStoryCarInfo;
				
				GameObject rankIcon = EB.Util.GetObjectExactMatch(playerCard, "RankIcon");
				GameObject container = EB.Util.GetObjectExactMatch( playerCard, "RankContainer");
				GameObject icon = EB.Util.GetObjectExactMatch( playerCard, "RacerIcon");
				string starStr = "Bundles/UITextures/RaceSelect/rank_star";
				container.SetActive(true);
				icon.SetActive(false);
				

				// The local player's elite state and rank are read from the ranked opponent
				// record, so a null Opponent always takes the milestone branch.
				if( RankedRacesManager.Instance.Opponent != null 
					&& RankedRacesManager.Instance.Opponent.playerElite )
				{
					int playerRank = RankedRacesManager.Instance.Opponent.playerRank;
					string rankString = string.Empty;
					// A rank of -1 leaves the label empty while still switching to the elite star.
					if(playerRank != -1)
					{
						rankString = playerRank.ToString();
					}

					EB.UIUtils.SetLabelContents(playerCard, "RankLabel", rankString, true);

					starStr = "Bundles/UITextures/RaceSelect/elite_star";
				}
				else
				{
					// The milestone is clamped to at least 1, so a current milestone of 0 is shown
					// as "1".
					int milestone = Mathf.Max( RankedRacesManager.Instance.GetCurrentMilestone(), 1);
					EB.UIUtils.SetLabelContents(playerCard, "RankLabel", milestone.ToString(), true);
				}

				if(rankIcon != null)
				{
					EB.UIUtils.SetTextureRef(rankIcon, starStr);
				}
			}
			break;
		}

		// The name label is set and the profile fetched only when a local user is logged in.
		// Otherwise the card keeps its previous name and SetupProfile never runs.
		if(EB.Sparx.Hub.Instance.LoginManager != null 
		   && EB.Sparx.Hub.Instance.LoginManager.LocalUser != null)
		{
			//set the user's name
			string namePrefix = "[D7E300]" + clanTag + "[-]";
			// The crew tag is wrapped in a colour tag and its closing "[-]", e.g.
			// "[D7E300]ABC.[-]" followed by the short user name. With no tag the empty colour pair
			// still precedes the name.
			string racerLabel = namePrefix + Setup.Instance.GetLocalUserNameShort();

			EB.UIUtils.SetLabelContents(playerCard, "RacerLabel", racerLabel, true);

			// The profile request is asynchronous and wrapped as a blocking UI action, and
			// SetupProfile fills in the title when it completes.
			EB.Sparx.Hub.Instance.UserProfileManager.GetProfile( EB.Sparx.Hub.Instance.LoginManager.LocalUserId, false, 
			                                                    BlockingUiAction.Wrap<string, UserProfile>( this, FastBlockerFlag.ServerTransaction, SetupProfile ) );
		}
		
		// The car label starts as the grey-coloured friendly name; a null PlayerCarMetaData leaves
		// it empty apart from anything appended below.
		string carLabelStr = string.Empty;
		if(RaceManager.Instance.PlayerCarMetaData != null)
		{
			carLabelStr = "[9B9B9B]" + RaceManager.Instance.PlayerCarMetaData.friendlyName;
		}
		
		// isStoryInfoInUse is set by the story, grind, ladder, daily, random grind and PVP
		// branches, so crew battles never get the power index.
		if(isStoryInfoInUse && OwnedCarsManager.Instance != null) // Only show car power index in story content
		{
			OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if(carRecord!=null) 
			{
				string pi = carRecord.pi.ToString();
				// Example: friendly name "Coupe" and pi 450 give "[9B9B9B]Coupe [D7E300]" plus the
				// glyph, then "450[-]".
				carLabelStr += " [D7E300]\uE107" + pi + "[-]";
			}
		}

		EB.UIUtils.SetLabelContents( playerCarCard, "CarLabel", carLabelStr , true );

		// This lookup and the one above both use Profile.Instance.ActiveCarId. A missing
		// OwnedCarsManager.Instance or record leaves meta null.
		OwnedCarsManager.CarRecord carRecordData = OwnedCarsManager.Instance != null ? OwnedCarsManager.Instance.GetCar( Profile.Instance.ActiveCarId ) : null;
		CarDB.CarMetaData meta = carRecordData != null ? CarDB.GetCarMetaData( carRecordData.recipe.hash ) : null;

		//add the car class icon
		UISprite playerClass 	= EB.Util.GetObjectExactMatch( _userTransitionGroup, "CarClassIcon").GetComponent<UISprite>();
		// A null meta leaves the class name empty here.
		string playerCarClass = meta != null ? CarDB.GetCarClassName(meta.CarClass) : string.Empty;
		// The class name doubles as the suffix of the user intro sound played by PlayTrack_UserIn,
		// and with an empty name the sprite becomes just "Class".
		this._introUserSoundID = playerCarClass;
		playerClass.spriteName = "Class" + playerCarClass;
		AlignUIElements playerClassAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "UserAlignGroup");
		// The sprite is resized to its new image before the align group repositions, so the layout
		// uses the updated size.
		playerClass.MakePixelPerfect();
		playerClassAlign.Reposition();

		// STOCK is the fallback both when meta is null and when the carType string cannot be
		// parsed, which is only logged.
		CarDB.CAR_TYPE playerCarType = CarDB.CAR_TYPE.STOCK;
		if(meta != null) 
		{
			try
			{
				playerCarType = EB.Util.GetEnumValueFromString<CarDB.CAR_TYPE>(meta.carType);
			}
			catch
			{
				EB.Debug.LogError("Was not able to retrieve carType " + meta.carType);
			}
		}

		// The localization key is built from the upper-cased enum name, e.g. PERF_HERO gives
		// "ID_UI_PERF_CAR_QUALITY_PERF_HERO".
		EB.UIUtils.SetLabelContents(_userCarCard, "VehicleQualityLabel", "ID_UI_PERF_CAR_QUALITY_" + playerCarType.ToString().ToUpper(), true);
		GameObject stockBanner = EB.Util.GetObjectExactMatch( _userCarCard, "StockBanner");
		GameObject performanceBanner = EB.Util.GetObjectExactMatch( _userCarCard, "PerformanceBanner");
		GameObject heroBanner = EB.Util.GetObjectExactMatch( _userCarCard, "HeroBanner");
		
		// Exactly one of the three banners is left active. HERO and PERF_HERO share the hero
		// banner, and USED and any unlisted type fall through to the stock banner.
		switch(playerCarType)
		{
			case CarDB.CAR_TYPE.HERO:
			case CarDB.CAR_TYPE.PERF_HERO:
				stockBanner.SetActive(false);
				performanceBanner.SetActive(false);
				heroBanner.SetActive(true);
				break;
			case CarDB.CAR_TYPE.PERFORMANCE:
				stockBanner.SetActive(false);
				performanceBanner.SetActive(true);
				heroBanner.SetActive(false);
				break;
			case CarDB.CAR_TYPE.STOCK:
			case CarDB.CAR_TYPE.USED:
			default:
				stockBanner.SetActive(true);
				performanceBanner.SetActive(false);
				heroBanner.SetActive(false);
				break;
		}

		//update the anchors for player text boxes
		UILabel[] uiAlignLabels = playerCard.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < uiAlignLabels.Length; ++i)
		{
			if(uiAlignLabels[i] != null && uiAlignLabels[i].gameObject.activeSelf)
			{
				if(uiAlignLabels[i].gameObject != null)
					uiAlignLabels[i].UpdateAnchors();
			}
		}

		UILabel[] uiCarAlignLabels = playerCarCard.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < uiCarAlignLabels.Length; ++i)
		{
			if(uiCarAlignLabels[i] != null && uiCarAlignLabels[i].gameObject.activeSelf)
			{
				if(uiCarAlignLabels[i].gameObject != null)
					uiCarAlignLabels[i].UpdateAnchors();
			}
		}

		// Second half of code, determine how we should show opponent..
		switch(RaceManager.Instance.RaceData.RaceType)
		{
			// Other race types skip the opponent half entirely, so its cards keep their previous
			// state and the opponent sound ID is not set.
			case RaceDB.RACE_TYPE.DRAG:
			case RaceDB.RACE_TYPE.DRIFT:
			case RaceDB.RACE_TYPE.STREET:
			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
			{
				//opponent //usually the AI				
				GameObject _opponentTransitionGroup = EB.Util.GetObjectExactMatch(this.gameObject, "OpponentTransitionGroup");
				if(_opponentTransitionGroup == null)
					return;
				
				GameObject crewInfo = EB.Util.GetObjectExactMatch( _opponentTransitionGroup, "CrewOpponentDetail");
				GameObject profileInfo = EB.Util.GetObjectExactMatch( _opponentTransitionGroup, "RankOpponentDetail");
				GameObject storyInfo = EB.Util.GetObjectExactMatch( _opponentTransitionGroup, "StoryOpponentDetail");
				GameObject storyCarInfo = EB.Util.GetObjectExactMatch( _opponentTransitionGroup, "StoryCarOpponentDetail");
				// As on the user side, the card fields are stored before the null check that may
				// return.
				_opponentProfileCard = storyInfo;
				_opponentCarCard = storyCarInfo;
				
				if( crewInfo == null 	||
				    profileInfo == null || 
				    storyInfo == null	||
				    RaceManager.Instance.RaceData == null )
					return;
				
				GameObject opponentCard = null;
				GameObject opponentCarCard = null;

				//store if story info is being used, that's important merging the opponent's race and carinfo
				bool isOpponentStoryInfoInUse = false;

				// Decide which branch to show, and set
				// the opponent card GameObjects...
				switch(RaceManager.Instance.RaceData.RaceCategory)
				{
					// If Opponent is null, no crew card is activated and opponentCard stays null.
					// The emblem is drawn only when the opponent record carries a recipe.
					case RaceDB.RACE_CATEGORY.CREW_BATTLE:
					{
						if(RankedRacesManager.Instance.Opponent == null)
						{
							EB.Debug.LogWarning("RankedRacesManager.Instance.Opponent is NULL, this is bad.");
						}
						else
						{						
							crewInfo.SetActive(true);
							profileInfo.SetActive(false);
							storyInfo.SetActive(false);
							storyCarInfo.SetActive(false);
							
							opponentCard = crewInfo;

							//some data points don't need the emblem
							if(RankedRacesManager.Instance.Opponent.emblemRecipe != null)
							{
								AllianceEmblemHelper.Recipe allianceEmblemRecipe = new AllianceEmblemHelper.Recipe(RankedRacesManager.Instance.Opponent.emblemRecipe);
								int opponentDivision = RankedRacesManager.Instance.Opponent.opponentDivision;
								InitializeEmblem( allianceEmblemRecipe, opponentDivision, opponentCard );
							}
						}
					}
					break;
					// Story-style opponents show the racer icon with the "default" opponent
					// texture; isOpponentStoryInfoInUse makes the car label carry the power index.
					case RaceDB.RACE_CATEGORY.STORY:
					case RaceDB.RACE_CATEGORY.GRIND:
					case RaceDB.RACE_CATEGORY.LADDER:
					case RaceDB.RACE_CATEGORY.DAILY:
					{						
						isOpponentStoryInfoInUse = true;

						crewInfo.SetActive(false);
						profileInfo.SetActive(false);
						storyInfo.SetActive(true);
						storyCarInfo.SetActive(true);
						
						opponentCard = storyInfo;
						opponentCarCard = storyCarInfo;
	
						GameObject container = EB.Util.GetObjectExactMatch( opponentCard, "RankContainer");
						GameObject icon = EB.Util.GetObjectExactMatch( opponentCard, "RacerIcon");
						container.SetActive(false);	
						icon.SetActive(true);

						UITextureRef uiIcon = EB.Util.FindComponent<UITextureRef>(opponentCard, "RacerIcon");
						if(uiIcon != null)
						{
							uiIcon.baseTexturePath = OpponentTexture("default");
						}
					}
					break;

					case RaceDB.RACE_CATEGORY.RANDOM_GRIND:
					{						
						isOpponentStoryInfoInUse = true;

						crewInfo.SetActive(false);
						profileInfo.SetActive(false);
						storyInfo.SetActive(true);
						storyCarInfo.SetActive(true);
						
						opponentCard = storyInfo;
						opponentCarCard = storyCarInfo;
						
						GameObject container = EB.Util.GetObjectExactMatch( opponentCard, "RankContainer");
						GameObject icon = EB.Util.GetObjectExactMatch( opponentCard, "RacerIcon");
						container.SetActive(false);	
						icon.SetActive(true);
						
						UITextureRef uiIcon = EB.Util.FindComponent<UITextureRef>(opponentCard, "RacerIcon");
						if(uiIcon != null)
						{
							uiIcon.baseTexturePath = OpponentTexture("default");
						}
					}
					break;

					// PVP shows the story card in every case, but the rank container, rank label
					// and star are filled only when an opponent record exists.
					case RaceDB.RACE_CATEGORY.PVP:
					{
						isOpponentStoryInfoInUse = true;

						crewInfo.SetActive(false);
						profileInfo.SetActive(false);
						storyInfo.SetActive(true);
						storyCarInfo.SetActive(true);
						
						opponentCard = storyInfo;
						opponentCarCard = storyCarInfo;

						if(RankedRacesManager.Instance.Opponent == null)
						{
							EB.Debug.LogWarning("RankedRacesManager.Instance.Opponent is NULL, this is bad.");
						}
						else
						{					
							GameObject rankIcon = EB.Util.GetObjectExactMatch(opponentCard, "RankIcon");
							GameObject container = EB.Util.GetObjectExactMatch( opponentCard, "RankContainer");
							GameObject icon = EB.Util.GetObjectExactMatch( opponentCard, "RacerIcon");
							string starStr = "Bundles/UITextures/RaceSelect/rank_star";
							container.SetActive(true);
							icon.SetActive(false);
							
							if(RankedRacesManager.Instance.Opponent.opponentElite)
							{
								int playerRank = RankedRacesManager.Instance.Opponent.opponentRank;
								string rankString = string.Empty;
								// As for the player, a rank of -1 gives an empty label but the
								// elite star.
								if(playerRank != -1)
								{
									rankString = playerRank.ToString();
								}
								EB.UIUtils.SetLabelContents(opponentCard, "RankLabel", rankString, true);
								
								starStr = "Bundles/UITextures/RaceSelect/elite_star";
							}
							else
							{
								// Non-elite opponents show their level clamped to at least 1.
								int milestone = Mathf.Max( RankedRacesManager.Instance.Opponent.opponentLevel, 1);
								EB.UIUtils.SetLabelContents(opponentCard, "RankLabel", milestone.ToString(), true);
							}

							if(rankIcon != null)
							{
								EB.UIUtils.SetTextureRef(rankIcon, starStr);
							}
						}
					}
					break;
				}

				// Only PVP opponents get a crew tag prefix, and the dot is appended only when the
				// tag is non-empty.
				string opponentClanTag = string.Empty;
				if(RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP)
				{
					opponentClanTag = RankedRacesManager.Instance.Opponent != null ? RankedRacesManager.Instance.Opponent.crewTag : string.Empty;
					if(!string.IsNullOrEmpty(opponentClanTag))
					{
						opponentClanTag = opponentClanTag + ".";
					}
				}

				//set the text for the profile
				string racerName = RaceManager.Instance.OpponentName;
				// Example: tag "XYZ." and name "Rival" give "[D7E300]XYZ.[-]Rival".
				string racerLabel = "[D7E300]" + opponentClanTag + "[-]" + racerName;
				EB.UIUtils.SetLabelContents( opponentCard, "RacerLabel", racerLabel , true );
				
				string titleString = string.Empty;
				
				// The title is written to the stored story opponent card whatever branch is
				// active; with no opponent record the title elements keep their previous
				// visibility.
				if(RankedRacesManager.Instance.Opponent != null)
				{
					if(!string.IsNullOrEmpty(RankedRacesManager.Instance.Opponent.opponentTitle))
					{
						titleString = UserTitleManager.Instance.GetLocalizedTitle(RankedRacesManager.Instance.Opponent.opponentTitle);
						EB.Util.GetObjectExactMatch(_opponentProfileCard, "TitleLabel").SetActive(true);
						EB.Util.GetObjectExactMatch(_opponentProfileCard, "patternLeft").SetActive(true);
						EB.Util.GetObjectExactMatch(_opponentProfileCard, "patternRight").SetActive(true);
						EB.UIUtils.SetLabelContents(_opponentProfileCard, "TitleLabel", "[DEB4F2]" + titleString, true);
					}
					else
					{
						EB.Util.GetObjectExactMatch(_opponentProfileCard, "TitleLabel").SetActive(false);
						EB.Util.GetObjectExactMatch(_opponentProfileCard, "patternLeft").SetActive(false);
						EB.Util.GetObjectExactMatch(_opponentProfileCard, "patternRight").SetActive(false);
					}
				}
				
				AlignUIElements uiAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "OpponentAlignTitle");
				if(uiAlign != null)
				{	
					uiAlign.Reposition();
				}

				//add the car things
				string carMetaDataModel = string.Empty;
				string carTypeStr = string.Empty;
				CarDB.CarMetaData carMeta = null;
			
				// Drift races look up the opponent car by name key, from the PVP opponent's
				// carName or else from RaceData.OpponentCar; other race types use RaceManager's
				// opponent car metadata directly.
				if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
				{
					string carNameKey = string.Empty;
					if(RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP &&
					   RankedRacesManager.Instance.Opponent != null)
					{
						carNameKey = RankedRacesManager.Instance.Opponent.carName;
					}
					else
					{
						carNameKey = RaceManager.Instance.RaceData.OpponentCar;
					}

					if(!string.IsNullOrEmpty(carNameKey))
					{
						carMeta = CarDB.GetCarMetaData(carNameKey);
						if(carMeta != null)
						{
							carMetaDataModel = carMeta.friendlyName;
							carTypeStr = carMeta.carType;
						}
					}
				}
				else if(RaceManager.Instance.OpponentCarMetaData != null)
				{
					carMeta = RaceManager.Instance.OpponentCarMetaData;
					carTypeStr = RaceManager.Instance.OpponentCarMetaData.carType;
					carMetaDataModel = RaceManager.Instance.OpponentCarMetaData.friendlyName;
				}
				
				//add the car class icon
				UISprite opponentClass 	= EB.Util.GetObjectExactMatch(_opponentTransitionGroup, "CarClassIcon").GetComponent<UISprite>();
				// carMeta stays null when a drift race has no car key or no metadata for it, and
				// when a non-drift race has no OpponentCarMetaData; the class name is then left
				// empty.
				string opponentCarClass = carMeta != null ? CarDB.GetCarClassName(carMeta.carClass) : string.Empty;
				// Stored for PlayTrack_OpponentIn, which appends it in lower case to the
				// class-reveal sound name.
				this._introOpponentSoundID = opponentCarClass;
				opponentClass.spriteName = "Class" + opponentCarClass;
				AlignUIElements opponentClassAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "OpponentAlignGroup");
				opponentClass.MakePixelPerfect();
				opponentClassAlign.Reposition();

				GameObject opponentStockBanner = EB.Util.GetObjectExactMatch( _opponentCarCard, "StockBanner");
				GameObject opponentPerformanceBanner = EB.Util.GetObjectExactMatch( _opponentCarCard, "PerformanceBanner");
				GameObject opponentHeroBanner = EB.Util.GetObjectExactMatch( _opponentCarCard, "HeroBanner");
				
				// Only the exact lowercase strings "stock", "hero" and "performance" switch
				// banners. Any other value, including an empty one, leaves all three banners as
				// they were.
				switch(carTypeStr)
				{					
					case "stock":
						opponentStockBanner.SetActive(true);
						opponentPerformanceBanner.SetActive(false);
						opponentHeroBanner.SetActive(false);
						break;
					case "hero":
						opponentStockBanner.SetActive(false);
						opponentPerformanceBanner.SetActive(false);
						opponentHeroBanner.SetActive(true);
						break;
					case "performance":
						opponentStockBanner.SetActive(false);
						opponentPerformanceBanner.SetActive(true);
						opponentHeroBanner.SetActive(false);
						break;
				}
				
				// The power index comes first and the model name second, e.g. "[D7E300]" plus
				// glyph "500" then " [9B9B9B]Coupe". A crew battle gets only the grey model part.
				string carLabel = string.Empty;
				if(isOpponentStoryInfoInUse)
				{
					if(RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP)
					{
						// The PVP branch above only logs a warning when Opponent is null, so the
						// power index is added only when Opponent is present.
						if(RankedRacesManager.Instance.Opponent != null)
							carLabel +=	"[D7E300]\uE107" + RankedRacesManager.Instance.Opponent.carPI.ToString();
					}
					else if(RaceManager.Instance.RaceData != null) // Only show car power index in story, grind, ladder and daily because we can easily get opponent's PI in this modes
						carLabel += "[D7E300]\uE107" + RaceManager.Instance.RaceData.OpponentPI;

				}

				carLabel +=	" [9B9B9B]" + carMetaDataModel;
					
				//set the car text
				EB.UIUtils.SetLabelContents( opponentCarCard, "CarLabel", carLabel , true );
				
				//update the anchors for opponent text boxes
				UILabel[] uiOppAlignLabels = opponentCard != null ? opponentCard.GetComponentsInChildren<UILabel>() : new UILabel[0];
				for(int i = 0; i < uiOppAlignLabels.Length; ++i)
				{
					if(uiOppAlignLabels[i].gameObject.activeSelf && uiOppAlignLabels[i] != null)
					{
						if(uiOppAlignLabels[i].gameObject != null)
							uiOppAlignLabels[i].UpdateAnchors();
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Draws a crew emblem on the parent's CrewShape, Design, Border and Glass textures. Shape,
	/// border and glass images are all picked by the recipe's shapeIndex, and only design uses
	/// designIndex. Shape and design take the recipe colours, the border gets a division colour
	/// only when division is 0 or more, and glass is left untinted.
	/// </summary>
	void InitializeEmblem( AllianceEmblemHelper.Recipe recipe, int division, GameObject parent )
	{
		UITextureRef uiShape = EB.Util.FindComponent<UITextureRef>( parent, "CrewShape" );
		uiShape.baseTexturePath = AllianceEmblemHelper.GetEmblemDesignBaseTexturePath()
			+ AllianceEmblemHelper.GetEmblemSpriteName( AllianceEmblemHelper.ElementType.SHAPE, recipe.shapeIndex );
		uiShape.color = recipe.shapeColor;
		
		UITextureRef uiDesign = EB.Util.FindComponent<UITextureRef>( parent, "Design" );
		uiDesign.baseTexturePath = AllianceEmblemHelper.GetEmblemDesignBaseTexturePath()
			+ AllianceEmblemHelper.GetEmblemSpriteName( AllianceEmblemHelper.ElementType.DESIGN, recipe.designIndex );
		uiDesign.color = recipe.designColor;
		
		UITextureRef uiBorder = EB.Util.FindComponent<UITextureRef>( parent, "Border" );
		uiBorder.baseTexturePath = AllianceEmblemHelper.GetEmblemDesignBaseTexturePath()
			+ AllianceEmblemHelper.GetEmblemSpriteName( AllianceEmblemHelper.ElementType.BORDER, recipe.shapeIndex );
		if( division >= 0 )
		{
			uiBorder.color = UITuning.Instance.GetDivisionColor( UITuning.Instance.CrewEmblemBorderColors, division );
		}
		
		UITextureRef uiGlass = EB.Util.FindComponent<UITextureRef>( parent, "Glass" );
		uiGlass.baseTexturePath = AllianceEmblemHelper.GetEmblemDesignBaseTexturePath()
			+ AllianceEmblemHelper.GetEmblemSpriteName( AllianceEmblemHelper.ElementType.GLASS, recipe.shapeIndex );
	}

	/// <summary>
	/// Plays the user, VS and opponent in-animations one after another, each started from the
	/// previous one's completion callback wrapped in SafeAction for this object. The last one
	/// starts the profile/car toggle loop. Race types outside the four listed show nothing.
	/// </summary>
	void ShowVSGroup()
	{
		switch(RaceManager.Instance.RaceData.RaceType)
		{
			case RaceDB.RACE_TYPE.DRAG:
			case RaceDB.RACE_TYPE.DRIFT:
			case RaceDB.RACE_TYPE.STREET:
			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
			{
				_vsGroup_User_IN.Play(EB.SafeAction.Wrap( this, () =>
				{
					_vsGroup_VS_IN.Play(EB.SafeAction.Wrap( this, () =>
					{			
						_vsGroup_Opponent_IN.Play(EB.SafeAction.Wrap( this, () =>
						{
							ToggleVSGroupInfo();
						}), true );
					}), true );
				}), true );
			}
			break;
		}
	}

	/// <summary>
	/// The transition sound plays first, then any in or toggle animation still running is paused so
	/// it cannot keep going under the out-animations.
	/// </summary>
	void HideVSGroup()
	{
		UIAudioManager.Instance.PlayAudio( "ff7_ui_nitrous_overcharge_fill_GX", AudioEmitter.PlayMode.Trigger );

		if(_vsGroup_User_IN.IsPlaying)
			_vsGroup_User_IN.Pause();

		if(_vsGroup_Opponent_IN.IsPlaying)
			_vsGroup_Opponent_IN.Pause();

		if(_vsGroup_VS_IN.IsPlaying)
			_vsGroup_VS_IN.Pause();

		if(_vsGroup_Toggle_Profile.IsPlaying)
			_vsGroup_Toggle_Profile.Pause();

		if(_vsGroup_Toggle_Car.IsPlaying)
			_vsGroup_Toggle_Car.Pause();

		// User and VS outs play without callbacks; only the opponent out's completion deactivates
		// the whole transition object.
		_vsGroup_User_OUT.Play();
		_vsGroup_VS_OUT.Play();

		_vsGroup_Opponent_OUT.Play( EB.SafeAction.Wrap( this, () =>
		                                            {
			_vsGroupUITransition.gameObject.SetActive(false);
		}), true);
	}

	/// <summary>
	/// Plays the current toggle transition and, on completion, swaps _vsGroup_User_CurrentTran
	/// between the profile and car toggles and calls itself again, so the two views alternate until
	/// HideVSGroup pauses them. If the current transition is neither toggle, the loop stops after
	/// one play.
	/// </summary>
	void ToggleVSGroupInfo()
	{
		_vsGroup_User_CurrentTran.Play( () =>
		{
			UIAudioManager.Instance.PlayAudio( "ff7_ui_nitrous_overcharge_fill_GX", AudioEmitter.PlayMode.Trigger );
			if(_vsGroup_User_CurrentTran == _vsGroup_Toggle_Profile)
			{
				_vsGroup_User_CurrentTran = _vsGroup_Toggle_Car;
				ToggleVSGroupInfo();
			}
			else if(_vsGroup_User_CurrentTran == _vsGroup_Toggle_Car)
			{
				_vsGroup_User_CurrentTran = _vsGroup_Toggle_Profile;
				ToggleVSGroupInfo();
			}
		}, true );
	}

	/// <summary>
	/// Callback for the profile request started in InitializeVSGroup; the error string is not read.
	/// With a null profile, title manager or LocalTitle the title elements keep their state, but
	/// the user title group is still repositioned.
	/// </summary>
	void SetupProfile(string error, UserProfile profile)
	{
		//set the title for the profile
		if(profile != null && UserTitleManager.Instance != null)
		{
			if(UserTitleManager.Instance.LocalTitle != null)
			{
				string titleString = UserTitleManager.Instance.LocalTitle.localized;
				// An empty localized title hides the title label and both pattern pieces together,
				// so the three always share one visibility.
				if(!string.IsNullOrEmpty(titleString))
				{
					EB.Util.GetObjectExactMatch(_userProfileCard, "TitleLabel").SetActive(true);
					EB.Util.GetObjectExactMatch(_userProfileCard, "patternLeft").SetActive(true);
					EB.Util.GetObjectExactMatch(_userProfileCard, "patternRight").SetActive(true);
					EB.UIUtils.SetLabelContents(_userProfileCard, "TitleLabel", "[DEB4F2]" + titleString, true);
				}
				else
				{
					EB.Util.GetObjectExactMatch(_userProfileCard, "TitleLabel").SetActive(false);
					EB.Util.GetObjectExactMatch(_userProfileCard, "patternLeft").SetActive(false);
					EB.Util.GetObjectExactMatch(_userProfileCard, "patternRight").SetActive(false);
				}
			}
		}
		
		AlignUIElements uiAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "UserAlignTitle");
		if(uiAlign != null)
		{	
			uiAlign.Reposition();
		}
	}

	/// <summary>
	/// Plays the class-reveal sound whose name ends in the lower-cased class name stored by
	/// InitializeVSGroup, e.g. class "A" gives a suffix of "a".
	/// </summary>
	public void PlayTrack_UserIn()
	{
		UIAudioManager.Instance.PlayAudio( "ff7_ui_gacha_class_reveal_GX_" + this._introUserSoundID.ToLower(), AudioEmitter.PlayMode.Trigger );
	}

	/// <summary>
	/// Opponent counterpart of PlayTrack_UserIn, using the class name stored in the opponent half
	/// of InitializeVSGroup.
	/// </summary>
	public void PlayTrack_OpponentIn()
	{
		UIAudioManager.Instance.PlayAudio( "ff7_ui_gacha_class_reveal_GX_" + this._introOpponentSoundID.ToLower(), AudioEmitter.PlayMode.Trigger );
	}

	public void PlayTrack_VSIn()
	{
		UIAudioManager.Instance.PlayAudio( "AudioEvent_UI_RaceCountdown_GX", AudioEmitter.PlayMode.Trigger );
	}
	
	public void PlayTrack_Whoosh()
	{
		UIAudioManager.Instance.PlayAudio( "CIN_CameraWhooshy_GX", AudioEmitter.PlayMode.Trigger );
	}

	/// <summary>
	/// Maps the corner angle to one of three arrow types: below 100 gives NINETY, 100 up to below
	/// 200 gives ONE_EIGHTY, and 200 or more gives TWO_SEVENTY. For example, 150 gives ONE_EIGHTY.
	/// </summary>
	private void OnDriftWarnPlayer(float angle, DriftSpline.DIRECTION direction, float progress)
	{
		if(angle < 100)
		{
			SetDriftCornerAngle(DRIFT_CORNER_ARROW_TYPE.NINETY, direction);
		}
		else if(angle < 200)
		{
			SetDriftCornerAngle(DRIFT_CORNER_ARROW_TYPE.ONE_EIGHTY, direction);
		}
		else
		{
			SetDriftCornerAngle(DRIFT_CORNER_ARROW_TYPE.TWO_SEVENTY, direction);
		}

		// Set the panel to update
		SetPanelUpdating(ref _centerPanelManager, 2, true);

		// Trigger the sign to come in
		_driftSign_IN.Play();

		// The progress at warning time is kept as the starting point for the drift warning, and
		// the level is reset to ZERO for each new corner warning.
		_startDriftWarningProgress = progress;

		SetDriftWarningLevel(DRIFT_WARNING_LEVEL.ZERO);
	}
}
