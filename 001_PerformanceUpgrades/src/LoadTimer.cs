using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Times the steps of a load (e.g. spawning a car) while DebugSettings.TrackLoadingTimes is on, and
/// logs each step as it is recorded while DebugSettings.DisplayLoadingTimes is on.
/// </summary>
public class LoadTimer
{
    /// <summary>One timed load: how long each step took, in the order recorded.</summary>
    public class RecordedTimes
    {
        public readonly string Id;
        public readonly string Section;
        public readonly string Title;
        public readonly List<KeyValuePair<string, float>> Times = new List<KeyValuePair<string, float>>();

        // When the previous step ended (realtime).
        public float LastTime;

        public RecordedTimes(string id, string section, string title)
        {
            Id = id;
            Section = section;
            Title = title;
            LastTime = Time.realtimeSinceStartup;
        }
    }

    private static readonly LoadTimer _instance = new LoadTimer();

    public static LoadTimer Instance
    {
        get { return _instance; }
    }

    /// <summary>Starts timing a load of the level (track); its steps are timed from now.</summary>
    public RecordedTimes StartNewTimer(string level, string id, string section, string title)
    {
        RecordedTimes timer = new RecordedTimes(id, section, title);
        Log(level, timer, "start");
        return timer;
    }

    /// <summary>Records the step that ends now, timed from the previous one.</summary>
    public void RecordTime(RecordedTimes timer, string level, string step)
    {
        if (!DebugSettings.TrackLoadingTimes)
        {
            return;
        }
        float now = Time.realtimeSinceStartup;
        timer.Times.Add(new KeyValuePair<string, float>(step, now - timer.LastTime));
        timer.LastTime = now;
        Log(level, timer, step + ": " + timer.Times[timer.Times.Count - 1].Value.ToString("0.000") + " s");
    }

    private static void Log(string level, RecordedTimes timer, string text)
    {
        if (DebugSettings.TrackLoadingTimes && DebugSettings.DisplayLoadingTimes)
        {
            EB.Debug.Log("Load times {0} [{1}] {2}: {3}", level, timer.Section, timer.Title, text);
        }
    }
}
