/*
 * Maps three redeemer types to car thumbnails and display names for the redeemer UI.
 * DisplayMappings builds one dynamic mapping per type, and each mapping pairs a texture callback
 * with a label callback. Every callback resolves a CarDB.CarMetaData through one of the three
 * static lookups and returns its thumbnailBasePath or friendlyName, or an empty string when
 * nothing resolves. The lookups differ only in where they read the car key: the attribute form
 * reads it from the Source hashtable, the sticker form also rewrites its prefix, and the inventory
 * form reads the comma-separated Data string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class CarRedeemerTranslator : IRedeemerTranslator
{
#region IRedeemerTranslator implementation
	/// <summary>
	/// A new list is built on every read, so each caller gets fresh mapping objects. All three
	/// mappings use the wildcard tag and white layout colors, with no description or overlay
	/// callback.
	/// </summary>
	public List<IRedeemerDisplayMapping> DisplayMappings
	{
		get
		{
			return new List<IRedeemerDisplayMapping>
			{
				// v2x call "car" attribute redeemers
				new RedeemerDynamicDisplayMapping(
					Type: 		"car", 
					Tag:		"*",
					TextureCallback:	TextureCallback,
					LabelCallback:		LabelCallback,
					DescCallback:		null,
					OverlayCallback:	null,
					DetailLayoutColor:	Color.white,
					CompactLayoutColor:	Color.white,
					Filter:				null
				),
				// v1x call car objects inventory
				new RedeemerDynamicDisplayMapping(
					Type: 		"vucar", 
					Tag:		"*",
					TextureCallback:	VuCarTextureCallback,
					LabelCallback:		VuLabelCallback,
					DescCallback:		null,
					OverlayCallback:	null,
					DetailLayoutColor:	Color.white,
					CompactLayoutColor:	Color.white,
					Filter:				null
				),
				// v2x sticker_cars
				new RedeemerDynamicDisplayMapping(
					Type: 		"stc", 
					Tag:		"*",
					TextureCallback:	StickerCarTextureCallback,
					LabelCallback:		StickerLabelCallback,
					DescCallback:		null,
					OverlayCallback:	null,
					DetailLayoutColor:	Color.white,
					CompactLayoutColor:	Color.white,
					Filter:				null
				)
			};
		}
	}
	
	/// <summary>
	/// All six callbacks share this shape: they start from an empty string, so the UI gets an empty
	/// path or label rather than null when the item or its car is unknown.
	/// </summary>
	protected string TextureCallback(RedeemerItem item, string tag=null)
	{
		string result = string.Empty;
		if(item != null && item.Source != null)
		{
			CarDB.CarMetaData carMetaData = GetCarMetaData(item);
			if(carMetaData != null)
			{
				result = carMetaData.thumbnailBasePath;
			}
		}
		return result;
	}

	protected string VuCarTextureCallback(RedeemerItem item, string tag=null)
	{
		string result = string.Empty;
		if(item != null)
		{
			CarDB.CarMetaData carMetaData = GetVuCarMetaData(item);
			if(carMetaData != null)
			{
				result = carMetaData.thumbnailBasePath;
			}
		}
		return result;
	}

	protected string StickerCarTextureCallback(RedeemerItem item, string tag=null)
	{
		string result = string.Empty;
		if(item != null)
		{
			CarDB.CarMetaData carMetaData = GetStickerCarMetaData(item);
			if(carMetaData != null)
			{
				result = carMetaData.thumbnailBasePath;
			}
		}
		return result;
	}

	protected string VuLabelCallback(RedeemerItem item)
	{
		string result = string.Empty;
		if(item != null)
		{
			CarDB.CarMetaData carMetaData = GetVuCarMetaData(item);
			if(carMetaData != null)
			{
				result = carMetaData.friendlyName;
			}
		}
		return result;
	}

	protected string LabelCallback(RedeemerItem item)
	{	
		string result = string.Empty;
		if(item != null && item.Source != null)
		{
			CarDB.CarMetaData carMetaData = GetCarMetaData(item);
			if(carMetaData != null)
			{
				result = carMetaData.friendlyName;
			}
		}
		return result;
	}

	protected string StickerLabelCallback(RedeemerItem item)
	{
		string result = string.Empty;
		if (item != null && item.Source != null)
		{
			CarDB.CarMetaData carMetaData = GetStickerCarMetaData(item);
			if (carMetaData != null)
			{
				result = carMetaData.friendlyName;
			}
		}
		return result;
	}
#endregion

	/// <summary>
	/// Two key forms are accepted. When Source holds a data object, its name gets the
	/// car_attribute_ prefix, so a name of foo looks up car_attribute_foo. Otherwise the n entry of
	/// Source is used unchanged as the full key.
	/// </summary>
	public static CarDB.CarMetaData GetCarMetaData(RedeemerItem item)
	{
		CarDB.CarMetaData result = null;
		if(item != null && item.Source != null)
		{
			Hashtable data = EB.Dot.Object("data",item.Source, null);
			if(data != null)
			{
				string carType = EB.Dot.String("name", data, string.Empty);
				result = CarDB.GetCarMetaData("car_attribute_" + carType);
			}
			else
			{
				string carType = EB.Dot.String("n", item.Source, string.Empty);
				result = CarDB.GetCarMetaData(carType);
			}
		}
		return result;
	}

	public static CarDB.CarMetaData GetStickerCarMetaData(RedeemerItem item)
	{
		CarDB.CarMetaData result = null;
		if(item != null && item.Source != null)
		{
			Hashtable data = EB.Dot.Object("data",item.Source, null);
			if(data != null)
			{
				string carType = EB.Dot.String("name", data, string.Empty);
				// Replace rewrites every occurrence, so stc_foo becomes car_attribute_foo, which
				// matches the key form GetCarMetaData builds.
				carType = carType.Replace("stc_", "car_attribute_");
				result = CarDB.GetCarMetaData(carType);
			}
			else
			{
				string carType = EB.Dot.String("n", item.Source, string.Empty);
				carType = carType.Replace("stc_", "car_attribute_");
				result = CarDB.GetCarMetaData(carType);
			}
		}
		return result;
	}

	public static CarDB.CarMetaData GetVuCarMetaData(RedeemerItem item)
	{
		CarDB.CarMetaData result = null;
		if(item != null)
		{
			// Data may list several cars separated by commas, but only the first is looked up.
			// Split always returns at least one element, so this first lookup always runs.
			string carType = item.Data;

			string[] cars = carType.Split(',');
			if(cars.Length > 0)
			{
				result = CarDB.GetCarMetaData(cars[0]);
			}

			// When the first listed car is not in CarDB, this falls back to the same data.name
			// plus car_attribute_ key that GetCarMetaData builds.
			if(result == null)
			{
				Hashtable data = EB.Dot.Object("data",item.Source, null);
				if(data != null)
				{
					carType = EB.Dot.String("name", data, string.Empty);
					result = CarDB.GetCarMetaData("car_attribute_" + carType);	
				}

			}
		}
		return result;
	}
}
