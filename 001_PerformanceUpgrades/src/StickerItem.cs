using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sequence;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// Component attached to each Sticker item in the StickerMenu_Screen
/// </summary>
public class StickerItem : MonoBehaviour
{
	/// <summary>
	/// Class to group data
	/// </summary>
	public class ItemData
	{
		public RedeemerItem redeemer;
		public bool owned;
		public bool newSticker;
		public float animationDelay;
		public bool alreadyAnimated;
	}

	/// <summary>
	/// Cached reference to the car texture in the sticker
	/// </summary>
	private UIScalingTextureRef _carTexture;
	
	/// <summary>
	/// A cached reference to the active sticker parent GameObject
	/// </summary>
	private GameObject _ActiveSticker;
	/// <summary>
	/// A cached reference to the inactive sticker parent GameObject
	/// </summary>
	private GameObject _DeactiveSticker;
	/// <summary>
	/// The cached reference to the NEW banner
	/// </summary>
	private GameObject _newBanner;
	/// <summary>
	/// The cached reference to the default object to show that cases the texture is null (hidden cars)
	/// </summary>
	private GameObject _hiddenTexture;
	/// <summary>
	/// The data of the current model
	/// </summary>
	public ItemData itemData;
	/// <summary>
	/// Callback called when this object is clicked
	/// </summary>
	public EB.Action onClickCallback;
	/// <summary>
	/// Callback called when the stamp animatino is over
	/// </summary>
	public EB.Action doneAnimation;
	/// <summary>
	/// Has the References been cached yet?
	/// </summary>
	private bool _referencesCached = false;
	private bool _isEnabled = true;

	// Use this for initialization
	void Start()
	{
		CacheReferences();
	}
	/// <summary>
	/// Sets the sticker active or inactive and sets the car texture color.
	/// If the car is owned and it is new, play the stamp animation
	/// </summary>
	public void SetData(ItemData data)
	{
		itemData = data;

		// Data given before Start is only stored here; CacheReferences applies it once the
		// references exist.
		if(_referencesCached && data != null)
		{
			NGUITools.SetActive(_DeactiveSticker, true);
			NGUITools.SetActive(_ActiveSticker, false);
			
			// Starts from the greyed, inactive look so a delayed stamp reveals the owned state
			// only when it plays.
			SetCarColor(true);
			
			// Now do the logic to show the stamp if the owner is true and the new boolean is true.
			if (itemData.owned && itemData.newSticker)
			{
				// alreadyAnimated lives on the shared ItemData, so the stamp plays once per data
				// object even if the tile is rebound.
				if (!itemData.alreadyAnimated)
				{
					// play the animation delayed
					StartCoroutine (PlayTransition(itemData.animationDelay));
					// set already animated to true
					itemData.alreadyAnimated = true;
				}
				else
				{
					NGUITools.SetActive(_DeactiveSticker, false);
					NGUITools.SetActive(_ActiveSticker, true);
					SetCarColor();
					
					// display new banner
					NGUITools.SetActive(_newBanner, itemData.newSticker);
				}
			}
			else if (itemData.owned)
			{
				// Display color picture and new banner
				NGUITools.SetActive(_DeactiveSticker, false);
				NGUITools.SetActive(_ActiveSticker, true);
				SetCarColor();
				
				NGUITools.SetActive(_newBanner, itemData.newSticker);
			}
			else
			{
				// Display greyed-out picture and no new banner
				NGUITools.SetActive(_DeactiveSticker, true);
				NGUITools.SetActive(_ActiveSticker, false);
				SetCarColor();
				NGUITools.SetActive(_newBanner, false);
			}


			// Hidden cars show the placeholder image in place of the car texture. No metadata
			// leaves both objects unchanged.
			CarDB.CarMetaData metaData = CarDB.GetCarMetaData(itemData.redeemer.Data);
			if(metaData!=null)
			{					
				_hiddenTexture.SetActive(metaData.isHidden);
				_carTexture.gameObject.SetActive(!metaData.isHidden);
			}
			
		}
	}

	/// <summary>
	/// Is this item all set for display
	/// </summary>
	public bool IsItemReady()
	{
		return (itemData != null && _carTexture != null && _carTexture.IsReady());
	}
	
	/// <summary>
	/// Cache references to GameObjects without using the Hierarchy search.
	/// </summary>
	void CacheReferences()
	{
		_carTexture = Util.FindComponent<UIScalingTextureRef>(gameObject, "CarTexture");
		_ActiveSticker = Util.GetObjectExactMatch(this.gameObject, "ActiveSticker");
		_DeactiveSticker = Util.GetObjectExactMatch(this.gameObject, "DeactiveSticker");
		_newBanner = Util.GetObjectExactMatch(gameObject, "NewBanner");
		_hiddenTexture = Util.GetObjectExactMatch(gameObject, "HiddenTexture");

		UIEventListener.Get(this.gameObject).onClick += OnItemClicked;
		
		_referencesCached = true;
		
		// Attempt to set data that has already been applied via 'SetData'.
		if (itemData != null)
		{
			SetData(itemData);
		}
	}

	/// <summary>
	/// Sets the car in color depending on the ownership status of the player
	/// </summary>
	void SetCarColor(bool useGrey = false)
	{
		// Set the texture for the sticker
		if(_carTexture != null)
		{
			// An empty texture name leaves the texture and its material unchanged.
			string textureName = Hub.Instance.RedeemerManager.GetTextureName(itemData.redeemer);
			if(!String.IsNullOrEmpty(textureName))
			{
				_carTexture.baseTexturePath = textureName;


				if (_carTexture.textureLoaded)
				{
					Material desaturateMaterial = new Material(Shader.Find ("FENNEBEX/UI/BlendDesaturate (SoftClip)"));
					// Owned cars in full colour are fully saturated and opaque. Unowned cars, or
					// any call with useGrey, are greyscale at 50% alpha.
					desaturateMaterial.SetFloat("_Saturation", (itemData.owned && !useGrey) ? 1.0f : 0.0f);
					
					float alpha = (itemData.owned && !useGrey) ? 1.0f : 0.5f;
					Color tint = new Color(1.0f, 1.0f, 1.0f, alpha);
					desaturateMaterial.SetColor("_Color", tint);
					
					_carTexture.material = desaturateMaterial;
				}
				else
				{
					// Every call made before loading adds another handler, and each one builds its
					// own material when the texture loads.
					_carTexture.onLoaded += () =>
					{
						Material desaturateMaterial = new Material(Shader.Find ("FENNEBEX/UI/BlendDesaturate (SoftClip)"));
						desaturateMaterial.SetFloat("_Saturation", (itemData.owned && !useGrey) ? 1.0f : 0.0f);
						
						float alpha = (itemData.owned && !useGrey) ? 1.0f : 0.5f;
						Color tint = new Color(1.0f, 1.0f, 1.0f, alpha);
						desaturateMaterial.SetColor("_Color", tint);
						
						_carTexture.material = desaturateMaterial;
					};
				}

			}
		}
	}

	/// <summary>
	/// Play the stamp animation
	/// </summary>
	/// <seealso cref="UITransition"/>
	/// <param name="delay">The animation delay</param>
	/// <returns>Coroutine IEnumerator</returns>
	IEnumerator PlayTransition(float delay)
	{
		yield return new WaitForSeconds (delay);

		// Hide the deactive sticker
		// Show the active sticker
		SetCarColor();
		NGUITools.SetActive(_DeactiveSticker, false);
		NGUITools.SetActive(_ActiveSticker, true);
		
		// Show the new
		NGUITools.SetActive(_newBanner, itemData.newSticker);

		// Play the animation
		UITransition transition = Util.FindComponent<UITransition>(this.gameObject);
		if (transition != null)
		{
			// Rewinds first because the tile may be reused and the stamp may have played before.
			transition.GetTransition("Stamp").JumpToStart(); // make sure we're at the start of the transition. It might have been played before.

			transition.PlayTransitionByName("Stamp", () =>
			{
				if (doneAnimation != null)
					doneAnimation.Invoke();
			});
		}
		else
		{
			if (doneAnimation != null)
				doneAnimation.Invoke();
		}

	}

	public void PlayStampInSound()
	{
		UIAudioManager.Instance.PlayAudio("ff7_ui_gacha_class_reveal_e", AudioEmitter.PlayMode.OneShot);
	}

	/// <summary>
	/// Handle on item click 
	/// </summary>
	/// <param name="go">The GameObject that was clicked</param>
	void OnItemClicked(GameObject go)
	{
		if (itemData != null)
		{
			// Clicking clears the new flag on the shared data, so the banner stays hidden if the
			// data is applied again.
			itemData.newSticker = false;
			NGUITools.SetActive(_newBanner, false);
		}

		if(onClickCallback != null)
		{
			onClickCallback.Invoke();
		}

		UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
	}

	public bool HandleInput(FocusManager.UIInput input)
	{
		if (input == FocusManager.UIInput.A_BUTTON)
		{
			OnItemClicked(this.gameObject);

			return true;
		}
		else
		{
			// Only the A button is handled; all other input is reported as not consumed.
			return false;
		}
	}

	public bool IsEnabled()
	{
		return _isEnabled;
	}
	
	public void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;
	}

	public void SetFocus(bool isFocused)
	{

	}
}
