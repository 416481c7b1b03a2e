/*
 * Builds a column of location widgets from LocationOrder and reveals them one at a time as
 * LoadingScreenManager reports loading progress. Show creates the widgets only once, then starts
 * ShowLocations. Hide with destroy on an active object runs HideLocations instead of hiding at
 * once. HideLocations plays the outros from the bottom up, waits until every loading event has
 * completed and fires the track-loading-complete sequence event. Only after that does it set
 * _readyToRemove and destroy the widgets, so the screen reports that it cannot be removed until
 * the whole sequence has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FTELoading_Context : LoadingScreen_Context
{
    /// <summary>
    /// Only the sign of this value is checked. At zero or below, each location is shown as soon as
    /// its texture has loaded, whatever the load progress.
    /// </summary>
    public float MaxTimeBetweenLocations;
    /// <summary>
    /// Delay in seconds after the outro of each widget except the first.
    /// </summary>
    public float MinTimeBetweenOutros;
    /// <summary>
    /// Wait in seconds before the first widget's outro and again after it.
    /// </summary>
    public float TimeAfterOutro;

    public GameObject LocationWidgetPrefab;

    public List<Location_Widget.Location> LocationOrder;

    private List<Location_Widget> _locations;
    private GameObject _locationWidgetHolder;
    /// <summary>
    /// Guards widget creation so that only the first Show builds the widgets.
    /// </summary>
    private bool _initialized = false;
    private int _readyLocations = 0;

    public override void SetupContext()
    {
        CacheReferences();
        _locations = new List<Location_Widget>();
        _readyToRemove = false;

        base.SetupContext();
    }

    public override void Show()
    {
        if (!_initialized)
        {
            _initialized = true;

            UIRoot root = EB.Util.FindComponentUpwards<UIRoot>(gameObject);
            Camera camera = EB.Util.FindComponentUpwards<Camera>(gameObject);
            
            float height = 0;
            float width = 0;
            if (root != null) 
            {
                height = root.manualHeight;
                width = camera.aspect * height;
            }

            // Each widget gets an equal share of the UI root height. For example, a manual height
            // of 720 with four locations gives 180 per widget. Without a UIRoot both sizes stay 0.
            float locationHeight = height/LocationOrder.Count;
            
            for (int count = 0; count < LocationOrder.Count; count++)
            {
                GameObject widget = NGUITools.AddChild(_locationWidgetHolder,LocationWidgetPrefab);
                Location_Widget w = EB.Util.FindComponent<Location_Widget>(widget);
                _locations.Add(w);
                // Only the first location is flagged as the current race, which makes its Hide
                // play the current-location outro instead of the plain one.
                w.Init(LocationOrder[count], width, locationHeight,count, (count == 0) ? true : false);
            }

        }
        
        if (!Setup.Instance.FirstLoadingScreenDisplayed)
        {
            Setup.Instance.FirstLoadingScreenDisplayed = true;
        }

        base.Show ();
        // Set after base.Show so the screen cannot be removed until HideLocations has finished.
        _readyToRemove = false;
        StartCoroutine(ShowLocations());
    }

    public override void Hide (bool destroy = true)
    {
        if (destroy && gameObject.activeSelf)
        {
            StartCoroutine(HideLocations());
        }
        else
        {
            HideInternal(destroy);
        }
    }

    private void HideInternal(bool destroy)
    {
        base.Hide (destroy);
        if (destroy)
        {
            if (_locations != null && _locations.Count > 0)
            {
                foreach (Location_Widget l in _locations)
                {
                    UnityEngine.Object.Destroy(l.gameObject);
                }
                _locations.Clear();
            }
        }

    }

    private void CacheReferences()
    {
        _locationWidgetHolder = EB.Util.GetObjectExactMatch(gameObject,"LocationWidgetHolder") as GameObject;
    }

    IEnumerator ShowLocations()
    {
        if(LocationOrder.Count < 1)
        {
            EB.Debug.LogError("No locations to show in location loading screen");
            _readyToRemove = true;
            yield break;
        }

        int currentLocationIndex = 0;
        float deltaTime = MaxTimeBetweenLocations;

        float loadProgress = 0.0f;
        // Location i is revealed once the completed fraction reaches i / count. With four widgets
        // the thresholds are 0, 0.25, 0.5 and 0.75, so the first widget shows as soon as its
        // texture loads.
        float loadProgressThreshhold = (float)currentLocationIndex / _locations.Count;

        while (currentLocationIndex < LocationOrder.Count)
        {
            if(_locations.Count <= currentLocationIndex)
            {
                yield break;
            }

            // While no events are registered, progress keeps its last value, so only the zero
            // threshold can be met.
            if (LoadingScreenManager.Instance.TotalLoadingEvents > 0)
            {
                loadProgress = (float)LoadingScreenManager.Instance.TotalCompletedLoadingEvents / LoadingScreenManager.Instance.TotalLoadingEvents;
            }

            // A widget is shown only after its background texture has loaded, so the sequence
            // waits on that location until it has.
            if (_locations[currentLocationIndex].ReadyToShow)
            {
                if (loadProgress >= loadProgressThreshhold || MaxTimeBetweenLocations <= 0.0f)
                {
                    _locations[currentLocationIndex].Show();
                    currentLocationIndex++;
                    loadProgressThreshhold = (float)currentLocationIndex / _locations.Count;
                    deltaTime = MaxTimeBetweenLocations;
                    // Skips the frame wait, so several locations can be revealed in one frame when
                    // progress has jumped ahead.
                    continue;
                }
            }

            deltaTime -= Time.deltaTime;
            yield return null;
        }
    }
    
    IEnumerator HideLocations()
    {
        int currentlocationIndex = _locations.Count - 1;
        // Outros run from the last widget down and stop before index 0. The first widget is hidden
        // separately, after a TimeAfterOutro delay.
        while (currentlocationIndex > 0)
        {
            _locations[currentlocationIndex].Hide();
            yield return new WaitForSeconds(MinTimeBetweenOutros);
            currentlocationIndex--;
        }

        yield return new WaitForSeconds(TimeAfterOutro);

        if ((_locations != null) &&
            (_locations.Count > 0) &&
            (_locations[0] != null))
        {
            _locations[0].Hide();
            yield return new WaitForSeconds(TimeAfterOutro);
        }

        // Removal waits until every registered loading event has been triggered.
        while (LoadingScreenManager.Instance.TotalCompletedLoadingEvents < LoadingScreenManager.Instance.TotalLoadingEvents)
            yield return new WaitForEndOfFrame();

        EB.Sequence.Component.Activate(gameObject, "OnTrackLoadingComplete", typeof(SequenceEvent_GameEvent));

        // The two end-of-frame waits let listeners of the sequence event react before the screen
        // becomes removable.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        _readyToRemove = true;
        // Destroys the widgets and clears the list through the base hide path.
        HideInternal(true);
    }


}
