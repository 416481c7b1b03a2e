/*
 * Static singleton that opens and closes the loading-screen window and counts loading events.
 * ShowLoadingScreen resets the counters and extra data, may change the requested context from
 * chapter progress, and hands the context to the Loading_Screen it finds. Callers register work
 * with AddLoadingEvent and report it with TriggerLoadingEvent, and contexts read both counts to
 * pace their animations. HideLoadingScreen waits for the active context to allow removal unless
 * other reasons still hold the screen open. Extra data is a one-shot key/value table that the race
 * context consumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreenManager : MonoBehaviour
{
    public enum LoadingContext
    {
        FRONTEND,
        FTE,
        BLANK,
        RACE,
        SPLASH
    }

    public static LoadingScreenManager Instance;

    private Loading_Screen _loadingScreen;
    private Hashtable _extraData;
    private int _totalCompletedLoadingEvents = 0;
    private int _totalLoadingEvents = 0;

    public int TotalLoadingEvents { get { return _totalLoadingEvents; } }
    /// <summary>
    /// Non-positive totals are ignored. The running total is returned.
    /// </summary>
    public int AddLoadingEvent(int total) {
        if (total > 0)
        {
            _totalLoadingEvents += total;
        }
        return _totalLoadingEvents; 
    }

    public int TotalCompletedLoadingEvents { get { return _totalCompletedLoadingEvents; } }
    public void TriggerLoadingEvent()
    {
        // Completed never exceeds the total, so extra triggers only forward the event to the
        // screen.
        if (_totalCompletedLoadingEvents + 1 <= _totalLoadingEvents)
        {
            _totalCompletedLoadingEvents++;
        }

        if (_loadingScreen != null)
        {
            _loadingScreen.OnLoadingEvent();
        }
    }

    /// <summary>
    /// Called at the start of every ShowLoadingScreen, so counts from an earlier screen never carry
    /// over.
    /// </summary>
    private void Reset()
    {
        _totalCompletedLoadingEvents = 0;
        _totalLoadingEvents = 0;
        if (_extraData != null)
        {
            _extraData.Clear();
            _extraData = null;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Parses comma-separated entries. "key:value" stores the string value and a bare "key" stores
    /// true. For example, "city:la,LoadingString:X" gives city = "la" and LoadingString = "X".
    /// Entries with more than one colon are dropped. Any previous table is replaced.
    /// </summary>
    public void SetExtraData(string csvData)
    {
        _extraData = new Hashtable();
        string[] kvpsWithoutCommas = csvData.Split(',');
        if (kvpsWithoutCommas != null && kvpsWithoutCommas.Length > 0)
        {
            for (int ix = 0; ix < kvpsWithoutCommas.Length; ix++)
            {
                string[] kvp = kvpsWithoutCommas[ix].Split(':');
                if (kvp != null && kvp.Length == 2)
                {
                    _extraData[kvp[0]] = kvp[1];
                }
                else if (kvp != null && kvp.Length == 1)
                {
                    _extraData[kvp[0]] = true; //for the key needing no value, just set true.
                }
            }
        }
    }

    /// <summary>
    /// Returns a copy and discards the stored table, so each set of extra data is read once. When
    /// the table is empty or missing, the result is null.
    /// </summary>
    public Hashtable ConsumeExtraData()
    {
        Hashtable returnTable = null;
        if (_extraData != null && _extraData.Count > 0)
        {
            returnTable = _extraData.Clone() as Hashtable;
            _extraData.Clear();
            _extraData = null;
        }
        return returnTable;
    }

	public LoadingContext CurrentContext {
		get {
			// Falls back to FRONTEND before any screen has been found.
			return _loadingScreen != null ? _loadingScreen.CurrentContext : LoadingContext.FRONTEND;
		}
	}
	
    public bool IsLoadingScreenOpen()
    {
        return WindowManager.Instance.IsLoadingScreenOpen();
    }

    public WindowManager.WindowInfo ShowLoadingScreen(string reason,
                                                    LoadingContext context = LoadingContext.FRONTEND)
    {
        Reset();
        RaceDB.ChapterData chapterData = RaceDB.GetActiveChaperData();
        // A splash request becomes the FTE context while the active chapter is number 0.
        if (context == LoadingScreenManager.LoadingContext.SPLASH)
        {
            if (chapterData != null && chapterData.ChapterNum == 0)
            {
                context = LoadingContext.FTE;
            }
        }
        else if (context == LoadingScreenManager.LoadingContext.FRONTEND)
        {
            // A front-end request becomes a race screen with the LA location and a custom loading
            // string only in chapter 1, when no loading screen is already open, the reason is not
            // "Disconnect" and the first chapter race has not been completed.
            if (chapterData != null && chapterData.ChapterNum == 1 &&
                IsLoadingScreenOpen() == false &&
                reason != "Disconnect" &&
                Progression.Instance.IsRaceCompleted("chapter_01_a") == false)
            {
                SetExtraData("city:la,LoadingString:ID_UI_LOADING_TWO_WEEKS");
                context = LoadingContext.RACE;
            }
        }
        WindowManager.WindowInfo winInfo = WindowManager.Instance.ShowLoadingScreen(true, reason);
        if (winInfo == null)
        {
            // When the window manager returns no window, nothing else happens and null is
            // returned.
            return null;
        }
        if (_loadingScreen == null)
        {
            // The Loading_Screen component is looked up once and reused for later screens.
            _loadingScreen = EB.Util.FindComponent<Loading_Screen>(winInfo.screenObject);
        }
        _loadingScreen.SetLoadingContext(context, true);
        if (context == LoadingScreenManager.LoadingContext.FTE)
        {
            // The FTE screen replaces the splash, so the splash context is hidden explicitly.
            _loadingScreen.HideContext(LoadingScreenManager.LoadingContext.SPLASH);
        }

        PerformanceManager.Instance.LoadingScreenUp();

        return winInfo;
    }

    public void SwitchLoadingContext(LoadingContext newContext)
    {
        _loadingScreen.SetLoadingContext(newContext, true);
    }

    public void HideLoadingScreen(string reason, EB.Action<WindowManager.WindowInfo> onCloseCallback = null)
    {
        List<string> reasonList = WindowManager.Instance.GetLoadingScreenReasons();
        // With other reasons still registered, the window is released at once without waiting for
        // the context's outro.
        if (reasonList.Count > 1)
        {
            CompleteHideLoadingScreen(reason, onCloseCallback);
            return;
        }

        // Only the last reason triggers the context hide and then waits for CanHideLoadingScreen.
        _loadingScreen.HideContext();
        StartCoroutine(WaitForLoadingScreenComplete(reason, onCloseCallback));
    }

    IEnumerator WaitForLoadingScreenComplete(string reason, EB.Action<WindowManager.WindowInfo> onCloseCallback)
    {
        while (!_loadingScreen.CanHideLoadingScreen())
        {
            yield return null;
        }

        CompleteHideLoadingScreen(reason, onCloseCallback);
    }

    private void CompleteHideLoadingScreen(string reason, EB.Action<WindowManager.WindowInfo> onCloseCallback)
    {
        PerformanceManager.Instance.LoadingScreenDown();
        
        WindowManager.WindowInfo loadingScreenWindowInfo = WindowManager.Instance.ShowLoadingScreen(false, reason);
        
        List<string> reasonList = WindowManager.Instance.GetLoadingScreenReasons();
        // The removed event fires only when no loading reason remains.
        if (reasonList.Count <= 0)
        {
            EB.Sequence.Component.Activate(null, "OnLoadingScreenRemoved", typeof(SequenceEvent_GameEvent));
        }

        if (onCloseCallback != null)
        {
            onCloseCallback(loadingScreenWindowInfo);
        }
    }
}
