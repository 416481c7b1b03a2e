/*
 * Keeps a label showing the current amount of one resource held by the shared resources manager.
 * Awake picks the resource name from currencyType, and Start draws the current amount and
 * subscribes to resource-change events. OnDestroy unsubscribes again. Each refresh writes the
 * label only when the amount differs from the last value shown, then realigns the attached layout
 * and flags the panel.
 */
using UnityEngine;

/// <summary>
/// We are using this class to handle the display of 
/// the in-mission game currency. It will listen to any 
/// changes in currency, regardless of how much change 
/// has occurred.
/// </summary>
public class CurrencyDisplay : MonoBehaviour
{
	public UILabel displayLabel;
	public CurrencyType currencyType;
	public AlignUIElements alignment;
	
	private UIPanel mainPanel;
	
	/// <summary>
	/// Starts at -1 so that the first refresh differs for any real amount, including 0, and writes
	/// the label.
	/// </summary>
	long lastValue = -1;
	string _trackedResourceName;
	
	void Awake()
	{
		mainPanel = EB.Util.FindComponentUpwards<UIPanel>(displayLabel.gameObject);
		
		switch (currencyType)
		{
			case CurrencyType.Hard:
				_trackedResourceName = "hc";
				break;
		
			case CurrencyType.Soft:
				_trackedResourceName = "sc";
				break;
			
			case CurrencyType.UpgradePoints:
				_trackedResourceName = "up";
				break;
		
			default:
				// For an unhandled type the tracked name stays null, and refreshes look up that
				// null name.
				EB.Debug.LogError("Missing implementation for currency type: '{0}'", currencyType);
				break;	
		}
	}
	
	void Start()
	{
		if (EB.Sparx.Hub.Instance == null)
			return;
		
		// Passing null takes the forced path, which reads the amount directly instead of from an
		// event.
		RefreshCurrency(null);
		EB.Sparx.ResourcesManager rm = EB.Sparx.Hub.Instance.ResourcesManager;
		rm.OnResourceChange += RefreshCurrency;
	}
	
	void OnDestroy()
	{
		if (EB.Sparx.Hub.Instance == null)
			return;
		
		EB.Sparx.ResourcesManager rm = EB.Sparx.Hub.Instance.ResourcesManager;
		rm.OnResourceChange -= RefreshCurrency;
	}
	
	
	public void ForceRefresh()
	{
		RefreshCurrency(null);
	}
	
	public enum CurrencyType
	{
		Soft,
		Hard,
		UpgradePoints,
	}

	public bool isManual;
	void RefreshCurrency(EB.Sparx.ResourcesStatus status)
	{
		// While isManual is set, neither change events nor ForceRefresh touch the label.
		if (isManual)
			return;
		
		if (EB.Sparx.Hub.Instance == null)
			return;
		
		long newValue;
		
		if (status == null) // it means we need to update forcibly
		{
			newValue = EB.Sparx.Hub.Instance.ResourcesManager.GetAmount(_trackedResourceName);
		}
		else
		{
			EB.Sparx.ResourcesType resourceType =
				status.Types.Find(item => item.Name == _trackedResourceName);
			
			// A change event that doesn't list this resource keeps lastValue, so the check below
			// leaves the label unchanged.
			if (resourceType == null)
				newValue = lastValue;
			else
				newValue = resourceType.Amount;
		}

		if (newValue != lastValue)
		{
			lastValue = newValue;
			
			displayLabel.text = newValue.ToString();
			
			if (alignment != null)
				alignment.Reposition();
			
			if (mainPanel != null)
				mainPanel.singleFrameUpdate = true;
		}
	}
}
