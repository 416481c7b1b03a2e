/*
 * Base overlay for one performance upgrade on an owned car. It shows the car's current PI, the PI
 * after the upgrade, and the upgrade's stage title, with an info icon that opens a tooltip. It is
 * opened with an InitInfo in the window's init data. SetupWindow resolves the car record, metadata
 * and upgrade attributes from the car id, and UpdateData repeats this for new data while the
 * window stays open. Both paths call SetupPIText before SetupUpgradeTitle, because the title step
 * uses references that SetupPIText makes sure are cached.
 */
using System.Collections.Generic;
using EB;

namespace PerformanceUpgrades
{
	public class PerformanceUpgradeBase_Overlay : Window
	{
		/// <summary>
		/// Read back from a window's closing data by GetCloseType.
		/// </summary>
		public class CloseInfo
		{
			public CloseType CloseType;
		}
		
		public enum CloseType
		{
			Default,
			RefreshData,
		}
		
		public class InitInfo
		{
			public PerformanceUpgradeManager.UPGRADE_CATEGORY UpgradeCategory;
			public UpgradePartData UpgradePartData;
			public CarUpgradeState CarUpgradeState;
			public MechanicsManager.MechanicInfo Mechanic;
		}

		public InitInfo initInfo;
		public OwnedCarsManager.CarRecord CarRecord;
		public CarDB.CarMetaData CarMetaData;
		public UpgradeAttributeData UpgradeAttributeData;
		
		private AlignUIElements _piAligner;
		
		private UnityEngine.GameObject _modifiedPIContainer;
		
		private UnityEngine.GameObject _infoAlignContainer;
		private UnityEngine.GameObject _infoIconContainer;
		private AlignUIElements _infoAlign;

		private UILabel _piModifiedValLabel;
		private UILabel _piOriginalValLabel;
		private UILabel _upgradeNameLabel;
		private List<UnityEngine.GameObject> _modifiedPIItems;
		
		private bool _cachedReferences;

		/// <summary>
		/// A null argument keeps the previous car fields, hides the modified PI items and clears
		/// the title.
		/// </summary>
		public void UpdateData(InitInfo data)
		{
			initInfo = data;
			
			if(initInfo != null)
			{
				CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
				CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
				UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;
			}
			
			SetupPIText();
			SetupUpgradeTitle();
		}
		
		/// <summary>
		/// Returns Default when the window info, its closing data or a CloseInfo payload is
		/// missing.
		/// </summary>
		public static CloseType GetCloseType(WindowManager.WindowInfo winInfo)
		{
			CloseType closeType = CloseType.Default;
			if(winInfo != null && winInfo.closingData != null)
			{
				CloseInfo closeInfo = winInfo.closingData.data as CloseInfo;
				if(closeInfo != null)
				{
					closeType = closeInfo.CloseType;
				}
			}
			
			return closeType;
		}
		
		protected override void SetupWindow()
		{
			base.SetupWindow();
			
			if(windowInfo.initData != null && windowInfo.initData.data != null)
				initInfo = windowInfo.initData.data as InitInfo;
			
			// Missing init data, or data of a type other than InitInfo, closes the overlay at
			// once.
			if(initInfo == null)
			{
				EB.Debug.LogError("{0} > No valid data passed in to open this overlay! Closing ...", GetType().Name);
				CloseWindow();
				return;
			}
			
			CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
			CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
			UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;
			
			CacheReferences();
			SetupPIText();
			SetupUpgradeTitle();
		}
		
		private void CacheReferences()
		{
			// The flag stops the lookups, and especially the onClick subscription, from repeating;
			// each extra subscription would open one more tooltip per click.
			if(_cachedReferences)
				return;
			
			_piAligner = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "PIAligner");
			
			_infoAlignContainer = EB.Util.GetObjectExactMatch(gameObject, "InfoAlign");
			_infoIconContainer = EB.Util.GetObjectExactMatch(_infoAlignContainer, "InfoIcon");
			_infoAlign = EB.Util.FindComponent<AlignUIElements>(_infoAlignContainer);
			
			_piOriginalValLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "PIOriginalValLabel");
			_piModifiedValLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "PIModifiedValLabel");

			_upgradeNameLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "UpgradeNameLabel");
			
			_modifiedPIItems = new List<UnityEngine.GameObject>();
			_modifiedPIItems.Add(EB.Util.GetObjectExactMatch(gameObject, "Arrow"));
			_modifiedPIItems.Add(EB.Util.GetObjectExactMatch(gameObject, "PIModifiedIcon"));
			_modifiedPIItems.Add(EB.Util.GetObjectExactMatch(gameObject, "PIModifiedValLabel"));

			UIEventListener inputHandler = EB.Util.FindComponentUnder<UIEventListener>(gameObject, "InfoInputHandler");
			inputHandler.onClick += InfoInputHandler;
			
			_cachedReferences = true;
		}
		
		private void SetupPIText()
		{
			// Called here because UpdateData reaches this method without its own CacheReferences
			// step.
			CacheReferences();
			
			int currentPi = CarRecord.pi;
			_piOriginalValLabel.text = currentPi.ToString();
			
			if(initInfo != null && initInfo.UpgradePartData != null && initInfo.UpgradePartData.PIIncrease > 0)
			{
				// The upgraded value is shown when the part adds PI and either is not at the next
				// stage or can progress to it. For example, PI 500 with an increase of 25 shows
				// 525. In every other case the arrow, icon and modified label are hidden.
				if(!initInfo.UpgradePartData.AtNextStage || initInfo.UpgradePartData.CanProgressToNextStage)
				{
					foreach(UnityEngine.GameObject go in _modifiedPIItems)
					{
						go.SetActive(true);
					}
					
					int upgradedPi = currentPi + initInfo.UpgradePartData.PIIncrease;
					_piModifiedValLabel.text = upgradedPi.ToString();
				}
				else
				{
					foreach(UnityEngine.GameObject go in _modifiedPIItems)
					{
						go.SetActive(false);
					}
				}
			}
			else
			{
				foreach(UnityEngine.GameObject go in _modifiedPIItems)
				{
					go.SetActive(false);
				}
			}
			
			// Realigns after the toggling so the row layout matches which items are visible.
			_piAligner.Reposition();
		}
		
		private void InfoInputHandler(UnityEngine.GameObject go)
		{
			if(initInfo != null && initInfo.UpgradePartData != null)
			{
				// Keys are built from the category's enum name, with "_DESC_FULL" added for the
				// description. The window opens directly rather than through Generic_ToolTip.Show,
				// so an existing tooltip is not closed first.
				string titleStr = "ID_UI_UPGRADE_CATEGORY_" + initInfo.UpgradeCategory.ToString();
				string descStr = titleStr + "_DESC_FULL";
				
				ToolTip.ToolTipInfo tooltipinfo = new ToolTip.ToolTipInfo();
				tooltipinfo.LabelContents = new List<string>(); 
				tooltipinfo.LabelContents.Add (titleStr);
				tooltipinfo.LabelContents.Add (descStr);
				tooltipinfo.parentObject = _infoIconContainer;
				tooltipinfo.closeMethod = ToolTip.CloseMethod.SCREEN_CLICK;
				tooltipinfo.relativePosition = ToolTip.RelativePosition.VERTICAL;
		
				WindowManager.WindowInitInfo tooltipInitInfo = new WindowManager.WindowInitInfo();
				tooltipInitInfo.data = tooltipinfo;
				WindowManager.Instance.Open(FastWindowLayer.Tooltip, "Generic_ToolTip", tooltipInitInfo);
			}
		}
		
		private void SetupUpgradeTitle()
		{
			if(initInfo != null && initInfo.UpgradePartData != null)
			{
				int titleStage = (int)initInfo.UpgradePartData.CurrentStage; // 0 if stock
				
				// Shows the stage the upgrade leads to. CurrentStage 0 that can progress gives 1,
				// formatted into the "_STAGE" key. Stage 0 that cannot progress uses the "_STOCK"
				// key, and stage 2 that cannot progress stays 2.
				if(initInfo.UpgradePartData.CanProgressToNextStage)
				{
					titleStage++;
				}
				
				if(titleStage == 0)
				{
					_upgradeNameLabel.text = "ID_UI_UPGRADE_CATEGORY_" + initInfo.UpgradeCategory.ToString() + "_STOCK";
				}
				else
				{
					string titleStr = "ID_UI_UPGRADE_CATEGORY_" + initInfo.UpgradeCategory.ToString() + "_STAGE";
					_upgradeNameLabel.text = EB.Localizer.Format(titleStr, titleStage);
				}
				
				_infoAlignContainer.SetActive(true);
				_infoAlign.Reposition();
			}
			else
			{
				// Without part data, the title is blanked and the info icon row is hidden.
				_upgradeNameLabel.text = string.Empty;
				_infoAlignContainer.SetActive(false);
			}
		}
	}
}
