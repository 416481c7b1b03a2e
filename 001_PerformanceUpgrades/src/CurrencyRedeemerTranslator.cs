/*
 * Turns currency redeemers of type res into a store icon path, a label key and a description key,
 * switching each time on the currency code held in item.Data. Unknown codes log an error and yield
 * an empty string.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EB.Sparx;

public class CurrencyRedeemerTranslator : IRedeemerTranslator
{
	private const string kBundlePath = "Bundles/UITextures/StoreIcons/";
	#region IRedeemerTranslator implementation

	public List<IRedeemerDisplayMapping> DisplayMappings
	{
		get
		{
			return new List<IRedeemerDisplayMapping>()
			                      {
					new RedeemerDynamicDisplayMapping(Type: 	"res", Tag: "*", 
					                                  TextureCallback: 	TextureCallback, 
					                                  LabelCallback: 	LabelCallback, 
					                                  DescCallback:		DescriptionCallback,
					                                  OverlayCallback:	null,
					                                  DetailLayoutColor: 	Color.white,
					                                  CompactLayoutColor: Color.white)
			};
		}
	}

	private string TextureCallback(RedeemerItem item, string tag = null)
	{
		string result = string.Empty;
		// Only sc, hc and up have icons. The codes ap, rp, xp and asb log a warning and return an
		// empty path, and any other code, including a null Data, falls to default and logs an
		// error.
		switch (item.Data)
		{
			case "sc":
			result = "Bundles/UITextures/StoreIcons/store_icon_sc_coins";
			break;
			case "hc":
			result = "Bundles/UITextures/StoreIcons/store_icon_hc_gold";
			break;
			case "up":
			result = "Bundles/UITextures/StoreIcons/store_icon_perf_tokens";
			break;
			case "ap":
			case "rp":
			case "xp":
			case "asb":
			EB.Debug.LogWarning("Not supporting ap, rp, xp, asb for textures yet - but all other aspects are - currency type, was {0}", item.Data);
			break;

			
			default:
			EB.Debug.LogError("Unsupported currency type, was {0}", item.Data);
			break;
		}
		return result;
	}
	
	private string LabelCallback(RedeemerItem item)
	{
		string result = string.Empty;
		// There is no label or description case for asb, so it reaches the default branch and logs
		// an error, even though the texture callback only warns for it.
		switch (item.Data)
		{
			case "sc":
			result = "ID_UI_CURRENCY_SOFT";
			break;
			case "hc":
			result = "ID_UI_CURRENCY_HARD";
			break;
			case "up":
			result = "ID_UI_CURRENCY_UPGRADE_POINTS";
			break;
			case "ap":
			result = "ID_UI_CURRENCY_ALLIANCE";
			break;
			case "rp":
			result = "ID_UI_CURRENCY_ONLINE";
			break;
			case "xp":
			result = "ID_UI_CURRENCY_XP";
			break;
			default:
			EB.Debug.LogError("Unsupported currency type, was {0}", item.Data);
			break;
		}
		return result;
	}

	/// <summary>
	/// Description keys follow the label keys with DESCRIPTION_ inserted, so ID_UI_CURRENCY_HARD
	/// pairs with ID_UI_CURRENCY_DESCRIPTION_HARD.
	/// </summary>
	private string DescriptionCallback(RedeemerItem item)
	{
		string result = string.Empty;
		switch (item.Data)
		{
			case "sc":
			result = "ID_UI_CURRENCY_DESCRIPTION_SOFT";
			break;
			case "hc":
			result = "ID_UI_CURRENCY_DESCRIPTION_HARD";
			break;
			case "up":
			result = "ID_UI_CURRENCY_DESCRIPTION_UPGRADE_POINTS";
			break;
			case "ap":
			result = "ID_UI_CURRENCY_DESCRIPTION_ALLIANCE";
			break;
			case "rp":
			result = "ID_UI_CURRENCY_DESCRIPTION_ONLINE";
			break;
			case "xp":
			result = "ID_UI_CURRENCY_DESCRIPTION_XP";
			break;
			default:
			EB.Debug.LogError("Unsupported currency type, was {0}", item.Data);
			break;
		}
		return result;
	}
#endregion
}
