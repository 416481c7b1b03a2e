/*
 * Shows a menu with two buttons that lead to the salvage parts and salvage cars screens, and each
 * button carries a count label. SetupWindow turns off the game camera, wires both buttons and
 * fills the labels through RefreshCounts. TeardownWindow turns the camera back on. Each child
 * screen is opened with a callback that calls RefreshCounts again, so the counts are rebuilt from
 * inventory and the owned-car list each time rather than cached.
 */
using UnityEngine;
using EB;

public class SalvageCategories_Screen : Window
{
	// PRIVATE VARIABLES
	private GameObject partsBtn = null;
	private GameObject carsBtn = null;
	
	//-------------------------------------------------------
	public SalvageCategories_Screen()
	{
	}
	
	//-------------------------------------------------------
	protected override void SetupWindow()
	{
		FastUtils.ActivateGameCamera(false);
		
		partsBtn = EB.Util.GetObjectExactMatch(gameObject, "PartsBtn");	// navigate to salvage parts screen
		BoxCollider partsColl = partsBtn.FindComponent<BoxCollider>();
		UIEventListener.Get(partsColl.gameObject).onClick += delegate(GameObject go)
		{
			// Only allow the opening of salvage parts if explicitly enabled
			if ( DebugSettings.EnablePartSalvage )
			{
				// Without DebugSettings.EnablePartSalvage this click does nothing, while the cars
				// button below has no such gate.
				WindowManager.Instance.Open( FastWindowLayer.Screen, "SalvageParts_Screen", null, SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo info) 
				{	
					RefreshCounts();
				}), false);		
			}
		};	

	
		carsBtn = EB.Util.GetObjectExactMatch(gameObject, "CarsBtn");	// navigate to salvage cars screen
		BoxCollider carsColl = carsBtn.FindComponent<BoxCollider>();
		UIEventListener.Get(carsColl.gameObject).onClick += delegate(GameObject go)
		{	
			WindowManager.Instance.Open( FastWindowLayer.Screen, "SalvageCars_Screen", null, SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo info) 
			{	
				RefreshCounts();
			}), false);		
		};	
	
		RefreshCounts();
	
		base.SetupWindow();
	}
	
	//-------------------------------------------------------
	protected override void TeardownWindow()
	{
		// Undoes the ActivateGameCamera(false) call made in SetupWindow.
		FastUtils.ActivateGameCamera(true);	// enable game cam again
	
		base.TeardownWindow();
	}
	
	//-------------------------------------------------------
	private void RefreshCounts()
	{
		// The parts label shows the summed inventory count against a fixed 50, and the cars label
		// shows owned cars against MaxOwnedCars.
		EB.UIUtils.SetLabelContents(	partsBtn,   "PartCountLabel",   EB.Localizer.Format("ID_UI_SALVAGE_COUNTER", GetPartCount(), 50 ),	true);
		EB.UIUtils.SetLabelContents(	carsBtn,    "CarCountLabel",    EB.Localizer.Format("ID_UI_SALVAGE_COUNTER", OwnedCarsManager.Instance.OwnedCars.Count, OwnedCarsManager.Instance.MaxOwnedCars ), true	);
	}
	
	//-------------------------------------------------------
	// Returns the total amount of currently owned salvageable parts
	private int GetPartCount()
	{
		int partCount = 0;
		
		// For all car classes, ranks and part types, count the number owned and add to count
		foreach( CarDB.CAR_CLASS carClass in EB.Util.GetEnumValues<CarDB.CAR_CLASS>() )
		{
			// Ranks 1 to 3 are counted; for example, two classes, three ranks and four categories
			// give 24 inventory lookups, each adding its owned count to the total.
			for( int rank = 1; rank < 4; ++rank)
			{
				foreach( PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeType in EB.Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY>() )
				{
					string partName = FastUtils.GetUpgradePartInventoryName( carClass, rank, upgradeType );
					partCount += EB.Sparx.Hub.Instance.InventoryManager.GetCount( partName );
				}
			}
		}
		
		return partCount;
	}
}
