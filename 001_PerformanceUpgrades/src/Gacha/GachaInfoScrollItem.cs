/*
 * One row of the gacha prize info list. ItemData parses a prize's comma-separated data into car
 * metadata and a quality text key. Its CompareTo orders two rows by the chosen header column, with
 * the result's sign flipped for a descending sort. SetData fills the labels, thumbnail,
 * manufacturer icon and class sprite, and applies frame art chosen by car type. Clicks on the
 * InputHandler child and controller CONFIRM both go to onClickCallback. Every other input returns
 * false so a parent handler can take it.
 */
namespace Gacha
{
	using System;
	using UnityEngine;
	
	public class GachaInfoScrollItem : MonoBehaviour, ControllerInputHandler
	{
		// -------------------------------------------------------------------
		// PUBLIC TYPES
		
		GameObject ControllerInputHandler.gameObject { get { return this.gameObject; } }
		
		public class ItemData {
			public string typeTxt;
			public string modelTxt;
			public CarDB.CAR_CLASS carClass;
			public int pi;
			public string thumbPath;
			public string carId;
			public CarDB.CarMetaData carMetadata;

			public ItemData(string data) {
				string[] parts = data.Split(',');
				if (parts.Length > 0) {
					string carPrefab = CarDB.AddCarNamePrefix(parts[0]);
					// carId is set before the lookup, so a car missing from the database keeps its
					// id. Every other field stays at its default: null strings, a pi of 0 and the
					// default class.
					carId = carPrefab;
					CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(carPrefab);
					if (carMetaData == null)
					{
						EB.Debug.LogError("GachaInfoScrollItem: Could not find car in database: '{0}'", carPrefab);
						return;
					}
					carClass = carMetaData.CarClass;
					pi = carMetaData.pi;
					modelTxt = carMetaData.friendlyName;
					thumbPath = carMetaData.thumbnailBasePath;
					// Static upgrade data is looked up by the raw first field, while the metadata
					// lookup uses the prefixed name.
					PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData staticData = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetStaticCarData(parts[0]);
					// Example: a quality whose name is "Gold" gives the key
					// "ID_UI_PERF_CAR_QUALITY_GOLD".
					typeTxt = "ID_UI_PERF_CAR_QUALITY_" + staticData.carQuality.ToString().ToUpper();
					carMetadata = carMetaData;
				}
			}

			public int CompareTo(ItemData other, GachaInfoHeaderInputHandler.HeaderType headerType, GachaInfoHeaderInputHandler.SortDirection direction) 
			{
				// The sign multiplies each raw comparison. For pi values 500 and 600, an ascending
				// sort gives -1, so this row comes first, and a descending sort gives 1.
				int directionFlip = direction == GachaInfoHeaderInputHandler.SortDirection.Ascending ? 1 : -1;
				
				switch (headerType) 
				{
				case GachaInfoHeaderInputHandler.HeaderType.Class:
					// Class is compared by the enum's underlying value.
					return directionFlip * this.carClass.CompareTo(other.carClass);
				case GachaInfoHeaderInputHandler.HeaderType.Make:
					if (carMetadata != null && carMetadata.logoSpritePath != null
					   && other.carMetadata != null && other.carMetadata.logoSpritePath != null)
					{
						// Make is ordered by a culture-sensitive string comparison of the logo
						// sprite paths.
						return directionFlip * this.carMetadata.logoSpritePath.CompareTo(other.carMetadata.logoSpritePath);
					}
					else
					{
						EB.Debug.LogError("Got null value for headerType: " + GachaInfoHeaderInputHandler.HeaderType.Make.ToString());
					}
					// When either row lacks metadata or a logo path, the two rows compare as
					// equal.
					return 0;
				case GachaInfoHeaderInputHandler.HeaderType.Model:
					if (this.modelTxt != null)
					{
						// Only this side is checked for null. A null on the other side compares as
						// smaller, because any string compares greater than null.
						return directionFlip * this.modelTxt.CompareTo(other.modelTxt);
					}
					else
					{
						EB.Debug.LogError("Got null value for headerType: " + GachaInfoHeaderInputHandler.HeaderType.Model.ToString());
					}
					return 0;
				case GachaInfoHeaderInputHandler.HeaderType.PI:
					return directionFlip * this.pi.CompareTo(other.pi);
				case GachaInfoHeaderInputHandler.HeaderType.Type:
					if (this.typeTxt != null)
					{
						// Type sorts by the quality text key, not by the translated text.
						return directionFlip * this.typeTxt.CompareTo(other.typeTxt);
					}
					else
					{
						EB.Debug.LogError("Got null value for headerType: " + GachaInfoHeaderInputHandler.HeaderType.Type.ToString());
					}
					return 0;
				default:
					EB.Debug.LogError("Unhandled sort type in comparator: '{0}'", headerType);
					break;
				}
				return 0;
			}
		}
		
		// -------------------------------------------------------------------
		// PUBLIC METHODS
		
		public EB.Action onClickCallback;

		public void SetFocus(bool isFocused) {
			if (highlight != null) {
				highlight.SetActive(isFocused);
			}
		}
		
		public bool HandleInput(FocusManager.UIInput input) {
			
			// Only handle the 'select' input; Other inputs can propogate up - and in fact we use that intentionally
			// to move up/down the rows when pressing up/down.
			if ((input == FocusManager.UIInput.CONFIRM)) {
				OnClick(this.gameObject);
				
				return true;
			}
			
			return false;
		}
		
		public bool IsEnabled() {
			return isEnabled;
		}
		
		public void SetEnabled(bool isEnabled) {
			this.isEnabled = isEnabled;
		}
		
		public void SetData(ItemData data) {
			
			if (data != null) {
				
				// Setting Texts
				EB.UIUtils.SetLabelContents(this.gameObject, "ModelLabel", data.modelTxt);
				// PI is shown as its plain integer text, which is 0 for a car missing from the
				// database.
				EB.UIUtils.SetLabelContents(this.gameObject, "PILabel", data.pi.ToString());
				EB.UIUtils.SetLabelContents(this.gameObject, "TypeLabel", data.typeTxt);
								
				// Setting Texture
				UIScalingTextureRef thumbTexture = EB.Util.FindComponentUnder<UIScalingTextureRef>(this.gameObject, "Thumbnail");
				thumbTexture.baseTexturePath = data.thumbPath;
				
				// Setting manufacturer icon
				CarManufacturerIcon manIcon = EB.Util.FindComponent<CarManufacturerIcon>(this.gameObject);
				if (manIcon != null) {
					manIcon.SetCarMetadata(data.carMetadata);
				}
								
				// Setting Class sprite icon
				UISprite classIcon = EB.Util.FindComponent<UISprite>(this.gameObject, "ClassIcon");
				string carClassName = CarDB.GetCarClassName(data.carClass);
				// The sprite name is "Class" followed by the class name, so a class named "A"
				// selects "ClassA".
				classIcon.spriteName = "Class" + carClassName;

				// get style data and set spites.
				if(data.carMetadata != null && string.IsNullOrEmpty(data.carMetadata.carType) == false)
				{
					// The car type string is converted to a CAR_TYPE value before the frame art is
					// chosen.
					SetupArtForCarType(EB.Util.GetEnumValueFromString<CarDB.CAR_TYPE>(data.carMetadata.carType));
				}
			}
		}
		
		// -------------------------------------------------------------------
		// PRIVATE METHODS
		
		private void Awake() {
			GameObject inputHandler = EB.Util.GetObjectExactMatch(this.gameObject, "InputHandler");
			// Clicks are taken from the child named InputHandler, not from the row's root object.
			UIEventListener.Get(inputHandler).onClick += OnClick;
			
			_normalFrameSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "NormalFrame");
			_goldFrame = EB.Util.GetObjectExactMatch(gameObject, "GoldFrame");
			_tile = EB.Util.FindComponentUnder<UISprite>(gameObject, "Tile");
			_innerPanel = EB.Util.FindComponentUnder<UISprite>(gameObject, "InnerPanel");
			// This is the same TypeLabel that SetData fills with typeTxt, so its colour tracks the
			// car type.
			_vehicleQualityLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "TypeLabel");
		}
		
		private void OnClick(GameObject go) {
			if (onClickCallback != null) {
				onClickCallback();
			}
		}

		private void SetupArtForCarType(CarDB.CAR_TYPE carType)
		{
			// Every branch sets all five art elements, so a later call fully replaces the art from
			// an earlier one. HERO shows the gold frame with an invisible centre, PERFORMANCE uses
			// a brushed-metal tile, and every other type hides both the tile and the gold frame.
			switch(carType)
			{
				case CarDB.CAR_TYPE.HERO:
					_normalFrameSprite.spriteName = "Card_BG_Stage_2";
					_normalFrameSprite.centerType = UIBasicSprite.AdvancedType.Invisible;
					_goldFrame.SetActive(true);
					_tile.spriteName = "gold_texture";
					_tile.gameObject.SetActive(true);
					_innerPanel.spriteName = "Gold_innerframe";
					_vehicleQualityLabel.color = new Color(0.043137256f,0.84313726f,1f);
					break;
				case CarDB.CAR_TYPE.PERFORMANCE:
					_normalFrameSprite.spriteName = "Card_BG_Stage_2";
					_normalFrameSprite.centerType = UIBasicSprite.AdvancedType.Sliced;
					_goldFrame.SetActive(false);
					_tile.spriteName = "brushed_metal_tiled";
					_tile.gameObject.SetActive(true);
					_innerPanel.spriteName = "silver_innerframe";
					_vehicleQualityLabel.color = new Color(0.85882354f,1f,0);
					break;
				default:
					_normalFrameSprite.spriteName = "Card_BG_Stage_0";
					_normalFrameSprite.centerType = UIBasicSprite.AdvancedType.Sliced;
					_goldFrame.SetActive(false);
					_tile.gameObject.SetActive(false);
					_innerPanel.spriteName = "UI_frame_dark_inner_shadow";
					_vehicleQualityLabel.color = new Color(0.53333336f,0.53333336f,0.53333336f);
					break;
			}
		}

		// -------------------------------------------------------------------
		// PRIVATE MEMBERS

		private GameObject _goldFrame;
		private UISprite _normalFrameSprite;
		private UISprite _tile;
		private UISprite _innerPanel;
		private UILabel _vehicleQualityLabel;

		private GameObject highlight;
		
		private bool isEnabled = true;
	}
}
