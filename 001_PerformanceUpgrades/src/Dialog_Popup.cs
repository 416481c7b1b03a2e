using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs a sequence of character dialog lines over a dimmed background; each click on the background
/// advances one line. The window closes itself when the list ends, or at setup when there is
/// nothing to show.
/// </summary>
public class Dialog_Popup : Window
{
	public enum DIALOG_SHOW_TYPE
	{
		PRE_RACE		= 0,	
		POST_RACE		= 1,	
		MISC            = 2,    
	}

	public GameObject DialogLeftPrefab;
	public GameObject DialogRightPrefab;

	private DialogConfig _config;

/// <summary>
/// Used to hold information for the entire dialog
/// </summary>
	public class DialogConfig 
	{
		public RaceDB.RaceData.DialogData dialogData;
		public DIALOG_SHOW_TYPE DialogShowType;
		public RaceDB.RaceData CurrentRaceData;

		/// <summary>
		/// If this dialog is one that happens for online reasons, show the
		/// dialog with the same ID as this string
		/// </summary>
		public string miscDialogID = string.Empty;
        public bool isDebug = true;
	}

	/// <summary>
	/// Set of data that represents one portion of a dialog
	/// </summary>
	public class DialogItem
	{
		/// <summary>
		/// Keys missing from the data fall back to defaults: display option SUF, side LEFT, height
		/// SHORT, show type GP.
		/// </summary>
		public DialogItem( object data, Dictionary<string,string> textureMapping )
		{
			// Determine if we're using the HD atlas
			bool useHD = UIResolutionManager.Instance != null ? (UIResolutionManager.Instance.CurrentResolution == UIResolutionManager.Resolution.HD) : false;

			DialogID = EB.Dot.String("dialogID",data,string.Empty);
			DisplayOptions = EB.Dot.Enum<DialogDisplayOptions>("dispOptions",data,DialogDisplayOptions.SUF);
			CharacterName = EB.Dot.String("characterName",data,string.Empty);
			MapName = EB.Dot.String("mapName",data,string.Empty);
			DialogText = EB.Localizer.GetString(EB.Dot.String("dialog",data,string.Empty));
			Height = EB.Dot.Enum<CharacterHeight>("height",data,CharacterHeight.SHORT);
			Side = EB.Dot.Enum<DialogSide>("side",data,DialogSide.LEFT);
			ShowPopup = EB.Dot.String("showPopup",data,string.Empty);
			DialogType = EB.Dot.Enum<DialogShowType>("showType",data,DialogShowType.GP); 

			if (!string.IsNullOrEmpty(CharacterName) && textureMapping != null && textureMapping.ContainsKey(CharacterName))
			{
				// Mapping "X" to "char_x" gives "Bundles/UITextures/Dialog/char_x_HD" on the HD
				// resolution and "..._SD" otherwise.
				CharacterTexture = "Bundles/UITextures/Dialog/" +  textureMapping[CharacterName] + (useHD ? "_HD" : "_SD");
			}
			else
			{
				// Unknown or empty character names still get a portrait, so CharacterTexture is
				// never empty.
				CharacterTexture = "Bundles/UITextures/Dialog/dialog_character_man" + (useHD ? "_HD" : "_SD");
			}

			if (!string.IsNullOrEmpty(MapName) && textureMapping != null && textureMapping.ContainsKey(MapName))
			{
				MapTexture = "Bundles/UITextures/RaceSelect/" +  textureMapping[MapName] + (useHD ? "_HD" : "_SD");
			}
			else
			{
				// An empty MapTexture means no map picture, and PreloadMapTextures skips it.
				MapTexture = string.Empty;
			}
		}

		/// <summary>
		/// Dialog ID
		/// </summary>
		public string DialogID { get; private set; }

		/// <summary>
		/// Parameters for whether to show the dialog or not
		/// </summary>
		public DialogDisplayOptions DisplayOptions { get; private set; }

		/// <summary>
		/// Character picture that will be displayed
		/// </summary>
		public string CharacterTexture { get; private set; }

		/// <summary>
		/// Map picture that will be displayed
		/// </summary>
		public string MapTexture { get; private set; }
		
		/// <summary>
		/// Map name for where this dialog takes place
		/// </summary>
		public string MapName { get; private set; }

		/// <summary>
		/// Name of the character for this dialog
		/// </summary>
		public string CharacterName { get; private set; }

		/// <summary>
		/// Dialog text
		/// </summary>
		public string DialogText { get; private set; }

		/// <summary>
		/// Loading in the Dialog section or in the GP section
		/// </summary>
		public DialogShowType DialogType{ get; private set; }

		/// <summary>
		/// Load up a standard popup when this dialog section is finished
		/// </summary>
		public string ShowPopup { get; private set; }

		/// <summary>
		/// Height for the character - TALL or SHORT
		/// </summary>
		public CharacterHeight Height { get; private set; }

		/// <summary>
		/// Side that this character will go on
		/// </summary>
		public DialogSide Side { get; set; }

		/// <summary>
		/// Parse dialog lines to swap certain values out. Normally parse with player name
		/// </summary>
		public void ParseDialogVars()
		{
			// The loop casts each index to DialogVars, so the enum values must stay contiguous
			// from 0.
			for( int index = 0; index < System.Enum.GetValues(typeof(DialogVars)).Length; index++)
			{
				// For example, "{PLAYERNAME}" in the text is replaced by the local short user
				// name.
				string var = "{" + ((DialogVars)index).ToString() + "}";
				DialogText = DialogText.Replace(var,CheckDialogParseVar((DialogVars)index));
			}
		}

		/// <summary>
		/// Swap in the actual values for the different types of parse vars
		/// </summary>
		/// <returns>The dialog parse var.</returns>
		/// <param name="varName">Variable name.</param>
		private string CheckDialogParseVar(DialogVars varName)
		{
			switch(varName)
			{
			case DialogVars.PLAYERNAME:
				return Setup.Instance.GetLocalUserNameShort();
			}

			// Any token without a case here is replaced by an empty string.
			EB.Debug.LogWarning("Invalid Dialog var type {0}",varName.ToString());
			return string.Empty;
		}

		public enum DialogDisplayOptions 
		{
 			SUF		= 0,	// Show if first play
			WSO		= 1,	// Win on second place 	
			LSO		= 2,	// Lose, but 2nd
			LPSO	= 3,    // Lose, but 2nd, previous race
			LSG		= 4,	// Lose, show if less than gold
			SNN     = 5,    // Show If No username
            AWS     = 6,
		}
		
		public enum DialogSide
		{
			LEFT,
			RIGHT
		}
		
		public enum CharacterHeight
		{
			SHORT,
			TALL
		}

		public enum DialogShowType
		{
			FE 	= 0,
			GP	= 1
		}

		public enum DialogVars
		{
			PLAYERNAME	// Inserts the user's name
		}
	}

	private Queue<DialogCharacter> _dialogCharacterList = new Queue<DialogCharacter>();

	private List<DialogItem> _dialogList = new List<DialogItem>();

	private Dictionary<string,Texture2D> _textureList = new Dictionary<string,Texture2D>();

	private DialogItem.DialogSide curSide = DialogItem.DialogSide.LEFT;
	private DialogItem.DialogSide prevSide; 

	private DialogItem _currentDialogItem;
	private DialogItem.DialogSide _currentShowingSide = DialogItem.DialogSide.LEFT;

	private string _raceID;
	private bool _currentRaceCompleted = false;
	private int _currentListItemIndex = 0;
	private bool _advanceItem = true;
	private string _miscDialogID = string.Empty;

	private RaceDB.RaceData.DialogData _dialogData;
	private RaceDB.RaceData _raceData;
	private DIALOG_SHOW_TYPE _dialogShowType;

	private bool _characterTexturesLoaded = false;
	private bool _mapTexturesLoaded = false;

	private GameObject CharLeftHolder;
	private GameObject CharRightHolder;

	protected override void InitializeEndPointCalls()
	{
		// A missing or wrong-typed init payload closes the window before anything is loaded.
		_config = ( windowInfo.initData != null ? windowInfo.initData.data as DialogConfig : null );

		if (_config != null)
		{
			_dialogShowType = _config.DialogShowType;
			_dialogData = _config.dialogData;
			_miscDialogID = _config.miscDialogID;

			Dictionary<string,string> dialogNameToTextureMapping = _config.CurrentRaceData.TextureMapping;

			// Post-race dialogs describe the race just finished; the others describe the race
			// about to start.
			_raceID = (_dialogShowType == DIALOG_SHOW_TYPE.POST_RACE ? Profile.Instance.JustFinishedRaceId : Profile.Instance.CurrentRaceId);
			_raceData = _config.CurrentRaceData;
			

			if (_dialogData != null && _dialogData.Dialogs != null)
			{
				foreach(Hashtable dialogItem in _dialogData.Dialogs)
				{
					DialogItem newItem = new DialogItem( dialogItem,  dialogNameToTextureMapping );
					_dialogList.Add(newItem);
				}
			}
			else
			{
				EB.Debug.LogError("Dialog popup opened with no dialog to show" );
				Destory();
				return;
			}
		}
		else
		{
			EB.Debug.LogError("Dialog popup opened with no dialog to show" );
			Destory();
			return;
		}

		// OnEndPointCallsReady is reported only after texture preloading, so the intro does not
		// begin with unloaded portraits.
		StartCoroutine(PreloadDependencies());
	}

	protected override void SetupWindow()
	{
		base.SetupWindow();
		CacheReferences();
		SwapManagedAtlas();

		curSide = DialogItem.DialogSide.LEFT;

		GameObject BG = EB.Util.GetObjectExactMatch(this.gameObject, "BG");
		UIEventListener.Get(BG).onClick = (go) => 
        {
			AdvanceDialog();
        };
	}

	private void SwapManagedAtlas()
	{
		string atlasName = string.Format("Streamed{0}UiAtlasPrefab", UIResolutionManager.Instance.CurrentResolution.ToString());

		UISprite sprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "ArrowWhite");
		UIManagedAtlas currentAtlas = sprite.atlas.replacement as UIManagedAtlas;

		EB.Debug.Log("currentAtlas:" + currentAtlas.name);

		UIManagedAtlas newAtlas = null;

		UIAtlasManager.ManagedAtlasData atlasData = UIAtlasManager.Instance.GetTrackedAtlas(currentAtlas);
		EB.Debug.Log("currentAtlas.AtlasState:" + atlasData.AtlasState);

		if( atlasData.AtlasState == UIAtlasManager.ManagedAtlasData.State.Loaded )
		{
			EB.Debug.Log("swap atlas ...");

			List<UIAtlasManager.ManagedAtlasData> atlasDatas = UIAtlasManager.Instance.GetTrackedAtlases();
			int numTrackedAtlases = atlasDatas.Count;
			EB.Debug.Log("numTrackedAtlases: " + numTrackedAtlases );

			for ( int i = 0; i < numTrackedAtlases; ++i )
			{
				EB.Debug.Log("compare: " + atlasDatas[i].Atlas.name + " to:" + atlasName);
				if ( atlasDatas[i].Atlas.name == atlasName )
				{
					newAtlas = atlasDatas[i].Atlas;
					break;
				}
			}
		}

		if( newAtlas != null )
		{
			UISprite[] sprites = UIAtlasManager.FindSpritesReferencingAtlas( this.gameObject, currentAtlas );
			for (int i = 0, imax = sprites.Length; i < imax; ++i)
			{
				UISprite s = sprites[i];
				s.atlas = newAtlas;
			}

			UIAtlasManager.UpdateSpritesForAtlasChange(sprites);
		}
	}

	protected override void OnIntroTransitionBegin()
	{

		GameObject help = EB.Util.GetObjectExactMatch( gameObject, "HelpLabel");
		if( help != null )
		{
			var panel = EB.Util.FindComponent<UIPanel>( help );
			if (panel != null)
			{
				panel.depth = 150; 
			}
		}

		base.OnIntroTransitionBegin ();
	}

	protected override void OnIntroTransitionComplete()
	{
		base.OnIntroTransitionComplete ();

		StartCoroutine ( RunDialog() );
	}

	private void Destory()
	{
		foreach(string texture in _textureList.Keys)
		{
			TexturePoolManager.Instance.ReleaseTexture( texture );
		}

		CloseWindow();
	}
	
	private void CacheReferences()
	{
		CharLeftHolder = EB.Util.GetObjectExactMatch(this.gameObject,"CharacterLeft");
		CharRightHolder = EB.Util.GetObjectExactMatch(this.gameObject,"CharacterRight");
	}
	
	private IEnumerator PreloadDependencies()
	{
		float waitTime = 3.0f;
		
		float time = 0.0f;

		bool completedRaceLoad = false;

		// SafeAction.Wrap ties each callback to this window.
		PreloadCharacterTextures(EB.SafeAction.Wrap( this, delegate { _characterTexturesLoaded=true; } ));
		PreloadMapTextures(EB.SafeAction.Wrap( this, delegate { _mapTexturesLoaded=true; } ));

		// Race completion is read once here, before any dialog runs, so SUF reflects the state
		// when the window opened.
		_currentRaceCompleted = Progression.Instance.IsRaceCompleted(_raceID);

		completedRaceLoad = true;

		// Waits at most 3 seconds. After that the dialog proceeds, and any texture still loading
		// stays null in _textureList.
		while(!_characterTexturesLoaded || !_mapTexturesLoaded || !completedRaceLoad )
		{
			if( time >= waitTime )
			{
				break;
			}
			
			time += EB.Time.deltaTime;
			yield return null;
		}

		base.OnEndPointCallsReady();
	}

	/// <summary>
	/// Decides whether the current item is shown, based on its display option and the race results.
	/// Options without a case here, such as AWS, are always shown.
	/// </summary>
	private bool CheckShowConditions()
	{
		DialogItem.DialogDisplayOptions displayOption = _currentDialogItem.DisplayOptions;
		bool show = true;
		switch(displayOption)
		{
		case DialogItem.DialogDisplayOptions.LSO:
			// LSO shows only for the first loss on this race, and only when the player did not win
			// the latest race.
			if( Progression.Instance.TotalLost(_raceID) == 1)
			{
				if( RaceManager.Instance.HasPlayerWon == false )
				{
					show = true;
				}
				else
				{
					show = false;
				}
			}
			else
			{
				show = false;
			}
			
			break;
			
		case DialogItem.DialogDisplayOptions.LPSO:
			if( Progression.Instance.TotalLost(Profile.Instance.JustFinishedRaceId) == 1)
			{
				// LPSO looks at the race just finished, and only when that race differs from the
				// race this dialog belongs to.
				if( RaceManager.Instance.HasPlayerWon == false && Profile.Instance.JustFinishedRaceId != _raceData.RaceID)
				{
					show = true;
				}
				else
				{
					show = false;
				}
			}
			else
			{
				show = false;
			}
			
			break;
			
		case DialogItem.DialogDisplayOptions.LSG:
			if( Progression.Instance.TotalLost(_raceID) > 1 ) // If first win and second loss, might still have 1 gold so need to check for > and not >=
			{
				if( RaceManager.Instance.HasPlayerWon == false )
				{
					show = true;
				}
				else
				{
					show = false;
				}
			}
			else
			{
				show = false;
			}
			
			break;
			
		case DialogItem.DialogDisplayOptions.SUF:
			if( _currentRaceCompleted == true)
			{
				show = false;
			}
			
			break;
			
		case DialogItem.DialogDisplayOptions.WSO:
			// WSO shows on a win, but only while this race has been won at most once.
			if( Progression.Instance.TotalWon(_raceID) > 1)
			{
				show = false;
			}			
			else
			{
				if( RaceManager.Instance.HasPlayerWon == true )
				{
					show = true;
				}
				else
				{
					show = false;
				}
			}
			break;
		case DialogItem.DialogDisplayOptions.SNN:
			// SNN is hidden once the account has a real name, meaning a name other than the
			// default.
			if( EB.Sparx.Hub.Instance.LoginManager.LocalUser.HasName && EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name != Setup.Instance.DefaultUserName )
				show = false;
			break;
			case DialogItem.DialogDisplayOptions.AWS:
				break;
		}

		// Show misc dialog from string
		if (show && _dialogShowType == DIALOG_SHOW_TYPE.MISC && _miscDialogID != _currentDialogItem.DialogID)
		{
			show = false;
		}
		
		return show;
	}

	// Run entire dialog
	private IEnumerator RunDialog()
	{
		// Clears any click made before the first line appears, so that click does not skip the
		// first line.
		_advanceItem = false;

		do
		{
			// Ends the loop rather than throwing when the index passes the end or hits a null
			// entry.
			if( _currentListItemIndex >= _dialogList.Count ||
			   _dialogList[_currentListItemIndex] == null)
			{

				EB.Debug.LogError("No dialog item at index {0}",_currentListItemIndex);
				break;
			}

			DialogItem newDialogItem = _dialogList[_currentListItemIndex];

			// Check what side this dialog should be on
			CheckChangeSide ( ref newDialogItem );

			_currentDialogItem = newDialogItem;

			// Check display option to see if we want to show this one
			if (!CheckShowConditions())
			{
				_currentListItemIndex++;
				continue;
			}

			ShowCurrentDialog();
			
			_currentShowingSide = _currentDialogItem.Side;
			
			// Blocks until AdvanceDialog is called from a background click.
			while (!_advanceItem)
			{
				yield return null;
			}
			
			_advanceItem = false;

			// The named popup opens after the line has been acknowledged, and the dialog stays
			// paused until the popup calls back.
			if( !string.IsNullOrEmpty ( _currentDialogItem.ShowPopup ) )
			{
				bool popupShowing = true;

				WindowManager.Instance.Open(FastWindowLayer.Popup, _currentDialogItem.ShowPopup, null, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo obj)
				{
					popupShowing=false;
				}), false);

				while(popupShowing)
				{
					
					yield return null;
				}
			}

			_currentListItemIndex++;
		}
		while (_currentListItemIndex < _dialogList.Count);

		// Releases every pooled texture this window requested, then closes.
		Destory();
	}

	// Advance to the next dialog
	private void AdvanceDialog()
	{
		_advanceItem = true;
	}


	// Check what side the dialog should be on
	private void CheckChangeSide( ref DialogItem newDialogItem )
	{
		// A change of speaker flips to the opposite side, so two speakers alternate left and
		// right.
		if( _currentDialogItem != null && newDialogItem.CharacterName != _currentDialogItem.CharacterName ) // Different person, so "Add" a new one for that person. Don't make prior one 'inactive'
		{

			if( _currentDialogItem.Side == DialogItem.DialogSide.LEFT)
			{
				newDialogItem.Side = DialogItem.DialogSide.RIGHT;
			}
			else
			{
				newDialogItem.Side = DialogItem.DialogSide.LEFT;
			}
		}
		else if( _currentDialogItem != null ) // if current dialog item already exists put the new one on the same side
		{
			// The same speaker keeps the side of the previous line, whatever the item's own data
			// says.
			newDialogItem.Side = _currentDialogItem.Side;
		}
	}
	
	// If no current dialog of one, create a new dialog and id it as current dialog.
	// If previous dialog on same side, deactivate it
	private void ShowCurrentDialog()
	{
		// Select the one that we can use
		DialogCharacter dialogObj = GetNextDialogObj(_currentDialogItem.Side);
		// When an active panel is reused and there is more than one panel, the oldest queued panel
		// is pushed to the background.
		if( dialogObj.State == DialogCharacter.DialogState.ACTIVE && _dialogCharacterList.Count > 1 )
		{
			DialogCharacter objToBg = _dialogCharacterList.Peek();

			objToBg.SendToBG();
		}

		dialogObj.ShowNext(_currentDialogItem);
	}
	
	// Get the next open dialog screen and set its index as current.
	private DialogCharacter GetNextDialogObj( DialogItem.DialogSide side)
	{
		// Reuses the first panel on this side that is not in the background; otherwise a new panel
		// is created.
		foreach(DialogCharacter entry in _dialogCharacterList)
		{
			if( entry.Side == side &&  entry.State != DialogCharacter.DialogState.BACKGROUND )
			{
				return entry;
			}
		}
		DialogCharacter dialogObj;
		
		if( side == DialogItem.DialogSide.LEFT )
		{
			dialogObj = NGUITools.AddChild(CharLeftHolder,DialogLeftPrefab).GetComponent<DialogCharacter>();
		}
		else
		{
			dialogObj = NGUITools.AddChild(CharRightHolder,DialogRightPrefab).GetComponent<DialogCharacter>();
		}

		// Before a new panel is queued, the oldest one is removed only if it has finished going to
		// the background.
		if( _dialogCharacterList.Count > 0 )
		{
			HidePreviousDialog();
		}

			dialogObj.InitDialog(_currentDialogItem,_textureList);
			_dialogCharacterList.Enqueue(dialogObj);
			return dialogObj;
	}

	private void HidePreviousDialog()
	{
		// Only the head of the queue is checked, so at most one panel is removed per call.
		DialogCharacter entry = _dialogCharacterList.Peek(); // Need to peak to see if background finished first

		if(entry.State == DialogCharacter.DialogState.BACKGROUND )
		{
			entry = _dialogCharacterList.Dequeue(); // Take it off the list so we don't remove one that's just popped up are still in BG

			entry.HideDialog();
		
		}
	}
	
	// Check if the image for any of the dialogs has already been cached
	private void PreloadCharacterTextures( EB.Action onComplete )
	{
		int texturesLoaded = 0;

		foreach(DialogItem dialogItem in _dialogList)
		{
			 string itemName = dialogItem.CharacterTexture;

			// Using values in the dialog item so we can easily have multiple texture items per entry (different People smiling/frowning?)
			if( itemName != string.Empty && !_textureList.ContainsKey(itemName) )
			{

				// The placeholder is added before the asynchronous load starts. This keeps
				// duplicate paths from loading twice and makes sure Destory releases the path even
				// if the load is still pending.
				_textureList.Add(itemName,default(Texture2D));

				TexturePoolManager.Instance.LoadTexture( itemName, this, delegate(Texture2D obj) 
				{

					if( obj != null)
					{
						_textureList[itemName]=obj;
					}

					// The counter counts every dialog item, including shared or empty paths, so
					// completion fires once all items are accounted for. With an empty list it
					// never fires, and the 3-second timeout covers that case.
					texturesLoaded++;
					
					if(texturesLoaded >= _dialogList.Count)
					{
						if( onComplete != null )
						{
							onComplete();
						}
					}
				});

			}
			else
			{
				texturesLoaded++;

				if(texturesLoaded >= _dialogList.Count)
				{
					if( onComplete != null )
					{
						onComplete();
					}
				}
			}
		}
	}

	// Check if the image for any of the dialogs has already been cached
	private void PreloadMapTextures( EB.Action onComplete )
	{
		int texturesLoaded = 0;
		
		foreach(DialogItem dialogItem in _dialogList)
		{
			string itemName = dialogItem.MapTexture;
			
			// Using values in the dialog item so we can easily have multiple texture items per entry (different People smiling/frowning?)
			if( itemName != string.Empty && !_textureList.ContainsKey(itemName) )
			{
				
				// Character and map paths share _textureList, so a path used by both kinds is
				// loaded only once.
				_textureList.Add(itemName,default(Texture2D));
				
				TexturePoolManager.Instance.LoadTexture( itemName, this, delegate(Texture2D obj) 
				                                        {
					
					if( obj != null)
					{
						_textureList[itemName]=obj;
					}
					
					texturesLoaded++;
					
					if(texturesLoaded >= _dialogList.Count)
					{
						if( onComplete != null )
						{
							onComplete();
						}
					}
				});
				
			}
			else
			{
				texturesLoaded++;
				
				if(texturesLoaded >= _dialogList.Count)
				{
					if( onComplete != null )
					{
						onComplete();
					}
				}
			}
		}
	}
}
