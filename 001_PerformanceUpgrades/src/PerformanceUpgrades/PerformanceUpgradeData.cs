/*
 * Builds snapshots from server hashtables for car performance upgrades. CarUpgradeState reads a
 * car's stage and level counts, with defaults for missing keys, and its total attribute data. It
 * also builds one UpgradePartData per UPGRADE_CATEGORY from the "upgradeInfo" table under that
 * category's tag. CarUpgradeTransaction reads the outcome of an upgrade purchase, including the
 * failure details when the purchase did not complete. All properties have private setters, so
 * values change only inside the constructors.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EB.Sparx;

namespace PerformanceUpgrades
{
	public class CarUpgradeState
	{
		public CarUpgradeState(Hashtable data)
		{
			CarId 						= EB.Dot.String("carId", data, string.Empty);
			if(string.IsNullOrEmpty(CarId))
			{
				// The error is only logged, and construction continues with an empty CarId, which
				// is also passed to every UpgradePartData.
				EB.Debug.LogError("CarUpgradeState: Missing carId from server!");
			}
			
			// Missing keys fall back to 12 maximum stages and 75 maximum levels, with both current
			// counts at 0.
			MaxUpgradeStages 			= EB.Dot.Integer("maxUpgradeStages", data, 12);
			CurrentUpgradeStages 		= EB.Dot.Integer("currentUpgradeStages", data, 0);
			MaxUpgradeLevels 			= EB.Dot.Integer("maxUpgradeLevels", data, 75);
			CurrentUpgradeLevels = EB.Dot.Integer("currentUpgradeLevels", data, 0);
			UpgradesData = new Dictionary<PerformanceUpgradeManager.UPGRADE_CATEGORY, UpgradePartData>();
			UpgradeAttributeDataTotal = new UpgradeAttributeData(EB.Dot.Object("currUpgrades", data, EB.Dot.EmptyObject));
			
			Hashtable upgradesInfo = EB.Dot.Object("upgradeInfo", data, EB.Dot.EmptyObject);
			// Every enum value gets an entry, even one absent from "upgradeInfo", which then gets
			// an empty table. So GetUpgradeData returns null only for a value outside the enum.
			foreach(PerformanceUpgradeManager.UPGRADE_CATEGORY category in System.Enum.GetValues(typeof(PerformanceUpgradeManager.UPGRADE_CATEGORY)))
			{
				Hashtable categoryData = EB.Dot.Object(PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS[category], upgradesInfo, EB.Dot.EmptyObject);
				UpgradesData.Add(category, new UpgradePartData(CarId, categoryData, category));
			}
		}
		
		public Dictionary<PerformanceUpgradeManager.UPGRADE_CATEGORY, UpgradePartData> UpgradesData { get; private set; }
		public UpgradeAttributeData UpgradeAttributeDataTotal { get; private set; }

		public EB.SafeInt CurrentUpgradeStages { get; private set; }
		public EB.SafeInt MaxUpgradeStages { get; private set; }
		public EB.SafeInt CurrentUpgradeLevels { get; private set; }
		public EB.SafeInt MaxUpgradeLevels { get; private set; }
		public string CarId { get; private set; }
		
		public UpgradePartData GetUpgradeData(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
		{
			if(UpgradesData.ContainsKey(category))
			{
				return UpgradesData[category];
			}
			else
			{
				return null;
			}
		}
		
		public override string ToString ()
		{
			// Shows only the stage counts, followed by each category's own ToString text in
			// dictionary key order.
			string print = string.Format("[CarUpgradeState: carId={0}, currentUpgradeStages={1}/{2}]\n", CarId, CurrentUpgradeStages, MaxUpgradeStages);
			foreach(PerformanceUpgradeManager.UPGRADE_CATEGORY category in UpgradesData.Keys)
			{
				print += UpgradesData[category].ToString();
			}
			return print;
		}
	}
	
	
	
	
	
	
	public class CarUpgradeTransaction
	{
		public enum TransactionFailureReason
		{
			UNKNOWN							= 0,
			INSUFFICIENT_NON_HARD_CURRENCY	= 1,
			INSUFFICIENT_HARD_CURRENCY		= 2,
			INSUFFICIENT_UPGRADE_POINTS		= 3,
			INSUFFICIENT_USER_LEVEL			= 4,
			UPGRADE_NOT_FOUND				= 5,
			NEEDS_MECHANIC					= 6,
			OVER_MAX_UPGRADE_STAGES			= 7
		}
		
		
		public CarUpgradeTransaction(Hashtable data)
		{
			CarId 					= EB.Dot.String("carId", data, string.Empty);
			string upgradeCategory 	= EB.Dot.String("upgradeCategory", data, string.Empty);
			Category 				= PerformanceUpgradesAPI.GetCategoryFromName(upgradeCategory);
			TransactionComplete 	= EB.Dot.Bool("transactionComplete", data, false);
			// When the transaction completed, FailReason keeps its default of UNKNOWN (0), and
			// this constructor does not assign ResultingCarUpgradeState.
			if(!TransactionComplete)
			{
				FailReason			= (TransactionFailureReason)EB.Dot.Integer("transactionFailureReason", data, 0);
				// Defaults to -1 when the server sends no "hcReplacement".
				HCReplacement 		= EB.Dot.Integer("hcReplacement", data, -1);
				ResultingCarUpgradeState = null;
			}
		}
		
		public string CarId { get; private set; }
		public PerformanceUpgradeManager.UPGRADE_CATEGORY Category { get; private set; }
		public EB.SafeBool TransactionComplete { get; private set; }
		public TransactionFailureReason FailReason { get; private set; }
		public EB.SafeInt HCReplacement { get; private set; } // The amount of hard currency needed to purchase the upgrade if they do not have enough UPs
		public CarUpgradeState ResultingCarUpgradeState { get; private set;}

		public override string ToString ()
		{
			return string.Format ("[CarUpgradeTransaction: CarId={0}, Category={1}, TransactionComplete={2}, FailReason={3}, HCReplacement={4}, ResultingCarUpgradeState=({5})]", 
				CarId, Category, TransactionComplete, FailReason, HCReplacement, ResultingCarUpgradeState);
		}
	}
}
