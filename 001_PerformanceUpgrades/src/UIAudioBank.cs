/*
 * Maps audio event names to the AudioEvent assets in the serialized list, building the lookup in
 * Awake or lazily on first query; null entries are skipped, and a later entry with a duplicate
 * name replaces an earlier one.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAudioBank : MonoBehaviour
{
    public List<AudioEvent> UIAudioEventsList;

    [HideInInspector]
    private Dictionary<string, AudioEvent> UIAudioEvents;

    public AudioEvent GetAudioEvent(string eventName)
    {
        if (UIAudioEvents == null)
        {
            GenerateAudioEventDictionary();
        }
        AudioEvent ae = null;
        // Unknown names return null rather than throwing.
        UIAudioEvents.TryGetValue(eventName, out ae);
        return ae;
    }

    void Awake()
    {
        GenerateAudioEventDictionary();
    }

    void GenerateAudioEventDictionary()
    {
        UIAudioEvents = new Dictionary<string, AudioEvent>();
        foreach (AudioEvent audioEvent in UIAudioEventsList)
        {
            if (audioEvent != null)
            {
                UIAudioEvents[audioEvent.name] = audioEvent;
            }
        }
    }
}
