/*
 * Race loading screen showing one location widget and either a loading string or a random tip.
 * Show consumes the manager's extra data, which can name the city and the loading string, and
 * builds the widget from it. Without a city, the widget derives its location from race data.
 * ShowLocation reveals the widget once its texture is ready. Hide with destroy on an active object
 * waits for every loading event and fires the track-loading-complete event before setting
 * _readyToRemove and hiding.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaceLoading_Context : LoadingScreen_Context
{
	public GameObject LocationWidgetPrefab;

    [HideInInspector]
    public string LocationDescriptionText;

    private GameObject _locationWidgetHolder;
    private Location_Widget _locationWidget;
    private UILabel _tipLabel;
    private UITransition _transition;
    private Hashtable _extraData;

    public override void SetupContext()
    {
        CacheReferences();

        base.SetupContext();
    }

    private void CacheReferences()
    {
        _locationWidgetHolder = EB.Util.GetObjectExactMatch(gameObject,"LocationWidgetHolder") as GameObject;
		_tipLabel = EB.Util.GetObjectExactMatch(gameObject, "Label_Tip").GetComponent<UILabel>();
		_transition = EB.Util.FindComponent<UITransition>(gameObject);
    }

    public override void Show()
    {
        // Consuming here clears the manager's copy, so the data applies to this one showing.
        _extraData = LoadingScreenManager.Instance.ConsumeExtraData();

        UIRoot root = EB.Util.FindComponentUpwards<UIRoot>(gameObject);
        Camera camera = EB.Util.FindComponentUpwards<Camera>(gameObject);

        float height = 0;
        float width = 0;
        if (root != null)
        {
            height = root.manualHeight;
            width = camera.aspect * height;
        }

        _readyToRemove = false;

        // The tip starts hidden. GetLocationText, called during Init below, re-enables it only
        // when no loading string is found.
        NGUITools.SetActive(_tipLabel.gameObject, false);


        GameObject widget = NGUITools.AddChild(_locationWidgetHolder, LocationWidgetPrefab);
        _locationWidget = widget.GetComponent<Location_Widget>();
        string raceCity = EB.Dot.String("city", _extraData, string.Empty);
        if (!string.IsNullOrEmpty(raceCity))
        {
            Location_Widget.Location loc = Location_Widget.GetLocationByRaceString(raceCity);
            // A height of 0 keeps the widget's prefab texture height, and index 0 keeps it at the
            // top.
            _locationWidget.Init(loc, width, 0, 0, true, GetLocationText());
        }
        else
        {
            _locationWidget.Init(width, 0, 0, true, GetLocationText());
        }

        base.Show();

        if (_transition != null)
        {
            _transition.PlayTransitionByName("Intro", null);
        }
        // Started by name so that Hide can stop it with StopCoroutine by name.
        StartCoroutine("ShowLocation");
    }

    public override void Hide (bool destroy = true)
    {
        StopCoroutine("ShowLocation");

        if (destroy && _locationWidget != null)
        {
            UnityEngine.Object.Destroy(_locationWidget.gameObject);
            _locationWidget = null;
        }

        if (!destroy)
        {
            base.Hide(destroy);
        }
        else
        {
            // An inactive object cannot run coroutines, so it is hidden and made removable at
            // once.
            if (gameObject.activeInHierarchy && gameObject.activeSelf)
            {
                StartCoroutine(HideOnLoadingEvents());
            }
            else
            {
                _readyToRemove = true;
                base.Hide(true);
            }
        }
    }

    IEnumerator HideOnLoadingEvents()
    {
        // With no registered events the loop does not wait at all.
        while (LoadingScreenManager.Instance.TotalLoadingEvents > 0 &&
                LoadingScreenManager.Instance.TotalCompletedLoadingEvents < LoadingScreenManager.Instance.TotalLoadingEvents)
            yield return new WaitForEndOfFrame();

        EB.Sequence.Component.Activate(gameObject, "OnTrackLoadingComplete", typeof(SequenceEvent_GameEvent));

        // The two end-of-frame waits let listeners of the sequence event react before the screen
        // becomes removable.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        _readyToRemove = true;
        base.Hide(true);
    }

	
	/// <summary>
	/// Order of preference: the LoadingString from extra data, then the next story race's
	/// LoadingString parameter. When the race has none, a random tip is shown and a single space is
	/// returned as the description.
	/// </summary>
	private string GetLocationText() 
	{
        if (_extraData != null)
        {
            string city = EB.Dot.String("LoadingString", _extraData, string.Empty);
            if (!string.IsNullOrEmpty(city))
            {
                return city;
            }
        }
		// Get race data
		var nextRaceIdList = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);
		if(nextRaceIdList.Count > 0)
		{
			var raceDataList = RaceDB.GetRaceData(nextRaceIdList[0]);
            if (raceDataList.RaceParameters.HasRaceParam("LoadingString")) 
            {
                return raceDataList.RaceParameters.GetRaceParam<string>("LoadingString");
            }		
            else
            {
                SetupTips();
            }
		}
        return " ";
		
	}

    private void SetupTips()
    {
        string tipText = LoadingTipDB.GetRandomLocalizedTip();

        if (_tipLabel != null)
        {
            _tipLabel.text = tipText;
            NGUITools.SetActive(_tipLabel.gameObject, true);
        }
    }

    IEnumerator ShowLocation()
    {
        // Waits for the widget's texture. It gives up if the screen becomes removable first, and
        // ends quietly if the widget is destroyed meanwhile.
        while (_locationWidget != null && !_locationWidget.ReadyToShow)
        {
            if (_readyToRemove)
                yield break;

            yield return null;
        }

        if (_locationWidget != null)
        {
            _locationWidget.Show();
        }

    }

}
