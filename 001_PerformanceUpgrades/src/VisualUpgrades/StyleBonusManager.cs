using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using EB;
using UnityEngine;

using EB.Sparx;

using VisualUpgrades;

namespace VisualUpgrades
{
	/// <summary>
	/// Manages the StyleBonus system, which is consumes the Points from Visual Upgrades applied to a car to derive rewards.
	/// 
	/// The Bonus awarded depends on the car class of the car being worked on.
	/// </summary>
	public class StyleBonusManager : SubSystem
	{
		/// <summary>
		/// A value may be null when the server omitted that class; it is filled from login data and
		/// on "refresh".
		/// </summary>
		private Dictionary<CarDB.CAR_CLASS, StyleBonusLevelInfo[]> _styleBonuses = new Dictionary<CarDB.CAR_CLASS, StyleBonusLevelInfo[]>();

		public static StyleBonusManager Instance { get; private set; }

		public StyleBonusManager()
		{
		}

		/// <summary>
		/// Rebuilt on each connect from the "levelrewards_levels" table in the login data.
		/// </summary>
		public override void Connect()
		{
			_styleBonuses.Clear();

			//response from login
			Hashtable rewardsData = EB.Dot.Object("levelrewards_levels", Hub.LoginManager.LoginData, EB.Dot.EmptyObject);
			HandleServerData(rewardsData);

			State = SubSystemState.Connected;
		}

		public override void Disconnect(bool isLogout)
		{
			_styleBonuses.Clear();

			State = SubSystemState.Disconnected;
		}

		public override void Initialize(Config config)
		{
			Instance = this;
		}

		public override void Async(string message, object payload)
		{
			switch(message)
			{
				case "refresh":
					// A payload that is not a Hashtable becomes null, which is logged, and the
					// existing data is kept.
					HandleServerData(payload as Hashtable);
					break;
			}
		}

		// Get the number of StyleBonus points derived from a given CarRecord
		// @param record The CarRecord to derive the StyleBonus for
		// @return The number of StyleBonus points currently
		public int GetStylePointTotal(OwnedCarsManager.CarRecord record)
		{
			// Can't do much without a valid record
			if(record == null || record.recipe == null) return 0;

			// Iterate over the list of visual parts the user the car
			CarDB.VISUAL_UPGRADE_CATEGORY[] categories = EB.Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>();
			float pointTotal = 0;
			// Sums the fractional bonus of each category's part, then floors once, so parts worth
			// 0.4, 0.4 and 0.4 give 1 rather than 0.
			for(int index = 0; index < categories.Length; ++index)
			{
				CarDB.VISUAL_UPGRADE_CATEGORY category = categories[index];

				// Get the VU assigned to the car in the current category
				int VU = record.recipe.GetVisualUpgradeHash(category);
				
				// Add any associated StyleBonus points for the VU to the total
				CarDB.VisualUpgradeMetaData vuentry = CarDB.GetVisualUpgradeMetaData(VU);
				// Categories whose part has no metadata add nothing.
				if (vuentry != null)
					pointTotal += vuentry.visualUpgradeStyleBonus;
			}

			// Convert to an int, rounding down
			return (int)Mathf.FloorToInt(pointTotal);
		}

		// Pulls the active StyleBonus level. Basically which Level has been acheieved, based on ammassed StyleBonus points
		// @param record The CarRecord to derive the StyleBonus for
		// @retun The active StyleBonusLevelInfo record
		public StyleBonusLevelInfo GetActiveStyleBonus(OwnedCarsManager.CarRecord record)
		{
			if(record == null || record.recipe == null) return null;

			// Convert the record to a StyleBonus total
			int xp = GetStylePointTotal(record);

			// Again need the class to determine the progression tree to test against
			CarDB.CAR_CLASS carClass = record.recipe.CarClass;
			StyleBonusLevelInfo[] bonusLevelList;

			// get the current highest level achieved for the points
			StyleBonusLevelInfo level = null;
			// Picks the highest LevelNum whose requirement is met, so list order does not matter.
			// Returns null if no level qualifies or the class has no data.
			if(_styleBonuses.TryGetValue(carClass, out bonusLevelList) && bonusLevelList != null)
			{
				for(int index = 0; index < bonusLevelList.Length; ++index)
				{
					StyleBonusLevelInfo each = bonusLevelList[index]; 
					if(each.RequiredStyle <= xp)
					{
						if(level == null || level.LevelNum < each.LevelNum)
						{
							level = each;
						}
					}
				}
			}
			else
			{
				EB.Debug.LogError("Missing style bonus data for car class: '{0}'", carClass.ToString());
			}
			return level;
		}

		/// <summary>
		/// Returns null for a class with no data.
		/// </summary>
		public StyleBonusLevelInfo[] GetAllStyleBonuses(CarDB.CAR_CLASS carClass)
		{
			StyleBonusLevelInfo[] value;
			_styleBonuses.TryGetValue(carClass, out value);
			return value;
		}

		#region Private

		private void HandleServerData(Hashtable rewardsData)
		{
			if (rewardsData == null)
			{
				EB.Debug.LogError("Error parsing loginData for StyleBonus (expected hashtable)");
				return;
			}
			
			// Cleared only after the null check, so a bad payload leaves the old table in place.
			_styleBonuses.Clear();
			
			CarDB.CAR_CLASS[] allCarClasses = EB.Util.GetEnumValues<CarDB.CAR_CLASS>();
			foreach(CarDB.CAR_CLASS carClass in allCarClasses)
			{
				// Server keys use the class's enum number, for example "style2" for the value 2.
				string entryName = "style"+((int)carClass);
				ArrayList list = rewardsData[entryName] as ArrayList;
				if(list != null)
				{
					StyleBonusLevelInfo[] levels = new StyleBonusLevelInfo[list.Count];
					for(int index = 0; index < list.Count; ++index)
					{
						levels[index] = new StyleBonusLevelInfo(carClass, list[index] as Hashtable);
					}
					_styleBonuses[carClass] = levels;
				}
				else
				{
					_styleBonuses[carClass] = null;
					EB.Debug.LogError("Error parsing loginData for StyleBonus (class:{0}) entryName:'{1}'", carClass, entryName);
				}
			}
		}

		#endregion

		public class StyleBonusLevelInfo
		{
			public StyleBonusLevelInfo(CarDB.CAR_CLASS carClass, Hashtable data)
			{
				CarClass = carClass;
				// A missing level number or requirement defaults to 1.
				LevelNum = EB.Dot.Integer("level_num", data, 1);
				RequiredStyle = EB.Dot.Integer("required_xp", data, 1);
				ArrayList prizesList = EB.Dot.Array("prizes", data, EB.Dot.EmptyArray);
				Prizes = new Prize[prizesList.Count];
				for(int index = 0; index < prizesList.Count; ++index)
				{
					Prizes[index] = new Prize(prizesList[index] as Hashtable);
				}
			}

			public CarDB.CAR_CLASS CarClass { get; private set; }

			public int LevelNum { get; private set; }
			public int RequiredStyle { get; private set; }
			public Prize[] Prizes { get; private set; }

			/// <summary>
			/// Returns an empty string when no prize matches. Percentage prizes get the percent
			/// format, and every match gets the plus format.
			/// </summary>
			public string LocalizePrize(string prizeName)
			{
				string result = string.Empty;
				for(int index = 0; index < Prizes.Length; ++index)
				{
					Prize prize = Prizes[index];
					if(prize.Name == prizeName)
					{
                        if (prize.Type == StyleBonusLevelInfo.Prize.PrizeType.ResourcePercentage)
                        {
                            result = EB.Localizer.Format("ID_UI_COMMON_PERCENT", prize.Quantity);
                        }
                        else
                        {
                            result = prize.Quantity.ToString();
                        }
                        result = EB.Localizer.Format("ID_UI_COMMON_PLUS", result);
						break;
					}
				}
				return result;
			}

			public override string ToString()
			{
				string prizeText = string.Empty;
				for(int index = 0; index < Prizes.Length; ++index)
				{
					prizeText += Prizes[index].ToString();
				}
				return string.Format("[StyleBonusLevelInfo: CarClass='{0}', LevelNum='{1}', RequiredStyle='{2}', Prizes='{3}']",
                                     CarClass, LevelNum, RequiredStyle, prizeText);
			}

			public class Prize
			{
				public Prize(Hashtable data)
                {
                    // A missing type means "res". Unknown types are logged and treated as flat
                    // resources.
                    string typeStr = EB.Dot.String("t", data, "res");
                    switch(typeStr)
                    {
                        case "res":
                            Type = StyleBonusLevelInfo.Prize.PrizeType.FlatResource;
                            break;
                        case "res_mod":
                            Type = StyleBonusLevelInfo.Prize.PrizeType.ResourcePercentage;
                            break;
                        case "freehurry":
                            Type = PrizeType.ReduceOilChangeTime;
                            break;
                        default:
                            EB.Debug.LogError("Unhandled PrizeType '{0}'", typeStr);
                            Type = StyleBonusLevelInfo.Prize.PrizeType.FlatResource;
                            break;
                    }

                    // Oil-change prizes take their amount from "n"; other prizes use "n" as the
                    // name (default "sc") and "q" as the amount.
                    if (Type == StyleBonusLevelInfo.Prize.PrizeType.ReduceOilChangeTime)
                    {
                        Name = "oilchange";
                        Quantity = EB.Dot.Integer("n", data, 0);
                    } else {
                        Name = EB.Dot.String("n", data, "sc");
                        Quantity = EB.Dot.Integer("q", data, 0);
                    }
				}
                public StyleBonusLevelInfo.Prize.PrizeType Type { get; private set; }
				public int Quantity { get; private set; }
				public string Name { get; private set; }

				public override string ToString()
				{
                    return string.Format("[Prize: Type={0}, Quantity={1}, Name={2}]", Type, Quantity, Name);
				}
				
				public enum PrizeType
				{
					FlatResource,
					ResourcePercentage,
                    ReduceOilChangeTime
				}
			}
		}
	}
}
