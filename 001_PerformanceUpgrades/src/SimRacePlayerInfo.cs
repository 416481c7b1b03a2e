using UnityEngine;
using System;
using EB;

// Player panel in simultaneous race
public class SimRacePlayerInfo : MonoBehaviour
{
	public float nosLevel = 0;
	public float arrow = 0.0f;
	public bool NosUsed = false;
	public bool NosFull = false;
	
	private UILabel _nosLabel;
	private UISlider _nosProgressBar;
	private GameObject _nosOnObject;
	private GameObject _nosGlow;
	private UIWidget _NosONWidget;
	
	//-------------------------------------------------------
	// Called on creation before Start, so no other WindowBase can call a function here in Start 
	// At least at this point the correct object is properly cached by a FindObject search across the entire hierarchy
	// This should only be used for initialization that can be done safely without other objects
	// being initialized first.  Generally prefer SetupWindow for anything but extremely early initialization
	// as noted above
	private void Awake()
	{
		// These lookups are done in Awake so the NOS widgets are cached before any SetData or NOS
		// call arrives.
		var obj = gameObject.GetObjectExactMatch("NosUsedLabel");
		_nosLabel = obj.FindComponent<UILabel>();
		_nosLabel.text = string.Empty;
		
		var bar = gameObject.GetObjectExactMatch("NosProgressBar");
		_nosProgressBar = bar.FindComponent<UISlider>();
		_nosProgressBar.value = 0.0f;

		_nosOnObject = gameObject.GetObjectExactMatch("NosON");
		_nosGlow =  gameObject.GetObjectExactMatch("Glow");
		NGUITools.SetActive( _nosGlow, false );
		_NosONWidget = _nosOnObject.FindComponent<UIWidget>();
	}
	
	/// <summary>
	/// carMetadata is used without a null check on the first line, so the later null checks do not
	/// make a null value acceptable.
	/// </summary>
	public void SetData( string playerName, string crewTag, CarDB.Recipe carRecipe, CarDB.CarMetaData carMetadata, int pi, string carId = null )
	{
		// Update Data
		gameObject.SetLabelContents("CarNameLabel", carMetadata.friendlyName);
		gameObject.SetLabelContents("PILabel", pi);
		gameObject.SetLabelContents("CarStateLabel", CarDB.GetCarClassName(carRecipe.CarClass));
		var classSprObject = gameObject.GetObjectExactMatch("CarClassSprite");
		if (classSprObject != null && carMetadata != null)
		{
			var classSprite = classSprObject.FindComponent<UISprite>();
			if (classSprite != null)
			{
				classSprite.spriteName = "Class" + CarDB.GetCarClassName(carMetadata.CarClass);
			}
		}
		if (carMetadata != null)
		{
			gameObject.SetLabelContents("ClassLabel", "ID_UI_CAR_QUALITY_"+carMetadata.carType.ToString().ToUpper());
		}
		
		var carThumb = gameObject.FindComponent<UIScalingTextureRef>();
		// With a carId, the custom or stock thumbnail is resolved by the thumbnail manager;
		// without one, the stock thumbnail path comes from the metadata.
		if (carId != null)
		{
			CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(carThumb, carId);
		}
		else
		{
			carThumb.baseTexturePath = carMetadata.thumbnailBasePath;
		}

		gameObject.SetLabelContents("SimRaceName", playerName);
		gameObject.SetLabelContents("CrewTag", crewTag);
		// Realigns after the name and crew tag change, since their widths vary.
		var alignUIElements = gameObject.FindComponent<AlignUIElements>("NameAlign");
		if (alignUIElements != null)
		{
			alignUIElements.Reposition();
		}
	}
	
	public void SetNosBarPercentage( float percent )
	{
		// Input is clamped, so values outside 0 to 1 fill the bar fully or leave it empty.
		_nosProgressBar.value = Mathf.Clamp01(percent);
	}
	
	public void SetNosLabelText( string text )
	{
		_nosLabel.text = text;
	}
	
	public void ActivateNos()
	{
		NGUITools.SetActive( _nosOnObject, true );
		_NosONWidget.alpha = 1.0f;
		// Shows a localization key; NosUsed records that NOS was used.
		_nosLabel.text = "ID_UI_SIMRACE_NOSUSED";
		NosUsed = true;
	}
	
	public void FillNos()
	{
		NGUITools.SetActive( _nosGlow, true );
		_nosLabel.text = "ID_UI_SIMRACE_NOSFULL";
		NosFull = true;
	}
	
	public void SetWonRace( bool won )
	{
		GameObject wonObj = gameObject.GetObjectExactMatch ("Winner");
		if (wonObj != null)
		{
			NGUITools.SetActive( wonObj, won ); 
		}
	}
}
