/*
 * Location card for loading screens. It resolves a city into a background texture path, a name
 * label ID and a description text ID, then stacks itself by index and plays intro or outro
 * transitions. A city either comes from Init directly or, when no texture path is set yet, from
 * the current race or else the first available story race. ReadyToShow becomes true only after the
 * background texture has loaded, which callers poll before calling Show. Destroy removes the
 * texture object, both when called directly and on OnDestroy.
 */
using UnityEngine;

public class Location_Widget : MonoBehaviour
{
    public enum Location
    {
        TOKYO,
        LOS_ANGELES,
        MIAMI,
        RIO,
		ABUDHABI
    }

    /// <summary>
    /// Inspector-set text IDs used as the description for each location when Init receives no
    /// custom text.
    /// </summary>
    public string TokyoTextId;
    public string LosAngelesTextId;
    public string MiamiTextId;
    public string RioTextId;
	public string AbudhabiTextId;

    private string texturePath = "Bundles/UITextures/Loading/";
    
    private string locationTexturePath;
    private UITextureRef locationTexture;
    private UILabel locationLabel;
    private UILabel descLabel;

    private Location _location;

    private float _height;
    private float _width;
    /// <summary>
    /// Marks the current race location, whose Hide plays the CurrentLocationOutro transition
    /// instead of Outro.
    /// </summary>
    private bool _isRaceLocation;

    private UITransition.Transition _introTransition;
    private UITransition.Transition _outroTransition;
    private UITransition.Transition _locationOutroTransition;

    public bool ReadyToShow
    {
        // False while the texture reference is missing, so a prefab without a LocationBG child
        // never becomes ready.
        get { return (locationTexture != null) ? locationTexture.textureLoaded : false; }
    }

    void Awake()
    {
        CacheReferences();
    }

    /// <summary>
    /// Sets the location and texture path first, so the second overload skips the race lookup.
    /// </summary>
    public void Init(Location loc, float width, float height, int index, bool isCurrentRace, string customDescText = "")
    {
        _location = loc;

        locationTexturePath = GetTextureNameByLocation();

        Init(width, height, index, isCurrentRace, customDescText);
    }

    public void Init(float width, float height, int index, bool isCurrentRace, string customDescText = "")
    {
        _height = height;
        _isRaceLocation = isCurrentRace;
        _width = width;

        // An empty path means no location was given, so it is taken from race data. If that lookup
        // fails, the city falls back to LOS_ANGELES.
        if (string.IsNullOrEmpty(locationTexturePath))
        {
            _location = GetLocationByRaceLocation();

            locationTexturePath = GetTextureNameByLocation();
        }

        // A height of 0 or less leaves the texture's prefab height unchanged.
        if (height > 0)
        {
            locationTexture.height = Mathf.RoundToInt(height);
        }

        locationTexture.baseTexturePath = locationTexturePath;

        // Builds the label ID from the enum name, for example LOS_ANGELES gives
        // "ID_UI_LOADING_LOS_ANGELES_NAME".
        locationLabel.text = "ID_UI_LOADING_" + _location.ToString() + "_NAME";
        descLabel.text = string.IsNullOrEmpty(customDescText) ? GetDescText() : customDescText;

        UITransition transition = EB.Util.FindComponent<UITransition>(gameObject);
        if (transition != null)
        {
            _introTransition = transition.GetTransition("Intro");
            _outroTransition = transition.GetTransition("Outro");
            _locationOutroTransition = transition.GetTransition("CurrentLocationOutro");

            // Resets the intro so the widget starts out in its pre-intro state until Show plays
            // it.
            _introTransition.JumpToStart();
            
            // Widgets stack downward by index, for example a height of 180 at index 2 gives a y of
            // -360. Position is set only when a UITransition exists.
            Vector3 localPos = new Vector3(0,-(height*index),0);

            gameObject.transform.localPosition = localPos;
        }
    }

    public void Show()
    {
        _introTransition.Play(null);
    }

    public void Hide()
    {
		// The current race location uses its own outro, and every other location uses the plain
		// one. A missing transition is skipped.
		if(!_isRaceLocation)
		{
            if (_outroTransition != null)
            {
                _outroTransition.Play(null);
            }
		}
		else
		{
            if (_locationOutroTransition != null)
            {
                _locationOutroTransition.Play(null);
            }
		}
    }

    private void CacheReferences()
    {
        // Each child is optional, and a missing child leaves its reference null.
        GameObject locationTextureObj = EB.Util.GetObjectExactMatch(gameObject, "LocationBG");
        if (locationTextureObj != null)
        {
            locationTexture = EB.Util.FindComponent<UITextureRef>(locationTextureObj);
        }

        GameObject locationLabelObj = EB.Util.GetObjectExactMatch(gameObject, "LocationLabel");
        if (locationLabelObj != null)
        {
            locationLabel = EB.Util.FindComponent<UILabel>(locationLabelObj);
        }

        GameObject descLabelObj = EB.Util.GetObjectExactMatch(gameObject, "DescLabel");
        if (descLabelObj != null)
        {
            descLabel = EB.Util.FindComponent<UILabel>(descLabelObj);
        }
    }

    void OnDestroy()
    {
        Destroy();
    }

    public void Destroy()
    {
        if (locationTexture != null && locationTexture.gameObject != null)
        {
            Destroy(locationTexture.gameObject); //need the Destroy(UnityEngine.Object), NOT Component to trigger OnDestroy()
        }
        locationTexture = null;
    }

    /// <summary>
    /// Maps a race city string to a location. An unknown string logs an error and returns
    /// LOS_ANGELES.
    /// </summary>
    public static Location GetLocationByRaceString(string cityName)
    {
        switch (cityName)
        {
            case "la":
                return Location.LOS_ANGELES;
            case "miami":
                return Location.MIAMI;
            case "rio":
                return Location.RIO;
            case "tokyo":
                return Location.TOKYO;
		    case "abudhabi":
			    return Location.ABUDHABI;
            default:
                EB.Debug.LogError("Could not find race city");
                return Location.LOS_ANGELES;
        }
    }

    /// <summary>
    /// Builds the texture path from the shared folder prefix and the city name. An unmatched
    /// location gives an empty string.
    /// </summary>
    private string GetTextureNameByLocation()
    {
        string returnName = string.Empty;
        switch (_location)
        {
            case Location.LOS_ANGELES:
                returnName = texturePath + "la";
                break;
            case Location.MIAMI:
                returnName = texturePath + "miami";
                break;
            case Location.RIO:
                returnName = texturePath + "rio";
                break;
            case Location.TOKYO:
                returnName = texturePath + "tokyo";
                break;
		    case Location.ABUDHABI:
			    returnName = texturePath + "abudhabi";
			    break;
            default:
                EB.Debug.LogWarning("Invalid loading screen location {0}", _location);
                break;
        }

        return returnName;
    }

    private Location GetLocationByRaceLocation()
    {
        // Prefers the current race's city. If there is no current race, it uses the first
        // available story race, and an empty result falls to the default case.
        RaceDB.RaceData raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
        string raceLocation = string.Empty;
        if (raceData != null)
        {
            raceLocation = raceData.RaceCity;
        }
        else
        {
            raceLocation = GetRaceLocationFromRaceDB();
        }

        switch (raceLocation)
        {
            case "la":
                return Location.LOS_ANGELES;
            case "miami":
                return Location.MIAMI;
            case "rio":
                return Location.RIO;
            case "tokyo":
                return Location.TOKYO;
		    case "abudhabi":
			    return Location.ABUDHABI;
            default:
                EB.Debug.LogError("Could not find race city");
                return Location.LOS_ANGELES;
        }
    }

    private string GetRaceLocationFromRaceDB()
    {
        var nextRaceIdList = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);
        if (nextRaceIdList.Count > 0)
        {
            var raceData = RaceDB.GetRaceData(nextRaceIdList[0]);
            if (raceData != null)
            {
                return raceData.RaceCity;
            }
        }
        // Returned when no story race is available or its data is missing.
        return string.Empty;
    }

    /// <summary>
    /// Picks the inspector text ID for the location, or an empty string if none matches.
    /// </summary>
    private string GetDescText()
    {
        string returnText = string.Empty;

        switch (_location)
        {
            case Location.LOS_ANGELES:
                returnText = LosAngelesTextId;
                break;
            case Location.MIAMI:
                returnText = MiamiTextId;
                break;
            case Location.RIO:
                returnText = RioTextId;
                break;
            case Location.TOKYO:
                returnText = TokyoTextId;
                break;
		    case Location.ABUDHABI:
			    returnText = AbudhabiTextId;
			    break;
            default:
                EB.Debug.LogWarning("Invalid loading screen location {0}", _location);
                break;
        }

        return returnText;
    }
}
