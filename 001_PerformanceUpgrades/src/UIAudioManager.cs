using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Provides interface for use of centralised UI sounds.
/// </summary>
public class UIAudioManager : MonoBehaviour
{
    /// <summary>
    /// One shared emitter plays all UI sounds, so starting a new event replaces the one assigned
    /// before.
    /// </summary>
    AudioEmitter _uiAudioEmitter;

    /// <summary>
    /// Store the audio banks here keyed by string name.
    /// </summary>
    Dictionary<string, UIAudioBank> _audioBanks = new Dictionary<string, UIAudioBank>();

    // singleton instance
    public static UIAudioManager Instance { get; private set; }

    /// <summary>
    /// Load an audio bank by the given resource path name.
    /// </summary>
    public UIAudioBank LoadBank(string audioBankPath)
    {
        // Report has an empty body, so these trace messages never print.
        Report(string.Format("LoadBank > '{0}'", audioBankPath));
        // A second load of the same path warns and returns null rather than the cached bank, so
        // callers must not treat null as a failed load only.
        if (_audioBanks.ContainsKey(audioBankPath) == true)
        {
            EB.Debug.LogWarning("UIAudioManager > LoadBank > Already loaded '{0}'", audioBankPath);
            return null;
        }
        UIAudioBank audioBank = EB.Assets.Load<UIAudioBank>(audioBankPath);
        // A failed load leaves nothing cached, so the same path can be retried.
        if (audioBank != null)
        {
            _audioBanks[audioBankPath] = audioBank;
        }
        return audioBank;
    }

    /// <summary>
    /// Unload an audio bank by the given resource path name.
    /// </summary>
    public void UnloadBank(string audioBankPath)
    {
        Report(string.Format("UnloadBank > '{0}'", audioBankPath));
        UIAudioBank uIAudioBank = null;
        _audioBanks.TryGetValue(audioBankPath, out uIAudioBank);
        if (uIAudioBank != null)
        {
            // Unloads through the asset system before dropping the cache entry; unknown paths are
            // ignored.
            EB.Assets.Unload(uIAudioBank);
            uIAudioBank = null;
            _audioBanks.Remove(audioBankPath);
        }
    }

    /// <summary>
    /// Get the list of all the currently loaded UIAudioBanks.
    /// </summary>
    public List<UIAudioBank> GetLoadedBanks()
    {
        List<UIAudioBank> loadedAudioBanks = new List<UIAudioBank>();
        foreach (KeyValuePair<string, UIAudioBank> keyValuePair in _audioBanks)
        {
            loadedAudioBanks.Add(keyValuePair.Value);
        }
        return loadedAudioBanks;
    }

    /// <summary>
    /// Play a UI audio event.
    /// </summary>
    public void PlayAudio(string eventName, AudioEmitter.PlayMode playMode = AudioEmitter.PlayMode.Publish)
    {
        AudioEvent sound = FindAudioEvent(eventName);
        PlayInternal(sound, playMode);
    }

    /// <summary>
    /// Stop a UI audio event.
    /// </summary>
    public void StopAudio(string eventName)
    {
        AudioEvent sound = FindAudioEvent(eventName);
        // Stops only if this event is still the one on the shared emitter; if another sound
        // replaced it, nothing happens.
        if (sound != null && _uiAudioEmitter != null && _uiAudioEmitter.m_AudioEvent == sound)
        {
            // this is our audio event on the emitter; stop it.
            _uiAudioEmitter.Stop();
        }
    }

    /// <summary>
    /// Is the UI audio event currently playing.
    /// </summary>
    public bool IsAudioPlaying(string eventName)
    {
        AudioEvent sound = FindAudioEvent(eventName);
        if (sound != null && _uiAudioEmitter != null)
        {
            return _uiAudioEmitter.GetIsPlaying(sound);
        }
        return false;
    }

    public override string ToString()
    {
        int audioEventCount = 0;
        StringBuilder bankNameBuffer = new StringBuilder();
        foreach (KeyValuePair<string, UIAudioBank> keyValuePair in _audioBanks)
        {
            if (keyValuePair.Value != null)
            {
                // Counts list entries, including null ones skipped by the bank's dictionary.
                audioEventCount += keyValuePair.Value.UIAudioEventsList.Count;
                if (bankNameBuffer.Length > 0)
                {
                    bankNameBuffer.Append(", ");
                }
                bankNameBuffer.AppendFormat("'{0}'", keyValuePair.Value.name);
            }
        }
        return string.Format("[UIAudioManager: {0} banks loaded with {1} audio events. Banks: {2}]",
            _audioBanks.Count, audioEventCount, bankNameBuffer.ToString());
    }

    /// <summary>
    /// Find a cached UI AudioEvent.
    /// </summary>
    AudioEvent FindAudioEvent(string eventName)
    {
        AudioEvent uiAudioMatch = null;
        // Dictionary order decides which bank wins when several hold the same event name.
        foreach (KeyValuePair<string, UIAudioBank> keyValuePair in _audioBanks)
        {
            UIAudioBank uiAudioBank = keyValuePair.Value;
            if (uiAudioBank != null)
            {
                uiAudioMatch = uiAudioBank.GetAudioEvent(eventName);
                if (uiAudioMatch != null)
                {
                    Report(string.Format("FindAudioEvent > '{0}' found in bank '{1}'", eventName, uiAudioBank.name));
                    break;
                }
            }
        }
        if (uiAudioMatch == null)
        {
            // A miss in every bank only warns; the callers then do nothing.
            EB.Debug.LogWarning("{0} > {1} > '{2}' not found.", GetType().Name, "FindAudioEvent", eventName);
        }
        return uiAudioMatch;
    }

    /// <summary>
    /// Play the given AudioEvent.
    /// </summary>
    void PlayInternal(AudioEvent audioEvent, AudioEmitter.PlayMode playMode = AudioEmitter.PlayMode.Publish)
    {
        if (audioEvent != null && _uiAudioEmitter != null)
        {
            _uiAudioEmitter.m_AudioEvent = audioEvent;
            _uiAudioEmitter.m_PlayMode = playMode;
            _uiAudioEmitter.Play();
        }
    }

    void Awake()
    {
        // A second instance keeps running without an emitter, so its calls play nothing.
        if (Instance != null)
        {
            EB.Debug.LogError("Second instance of singleton '{0}'!", GetType().Name);
            return;
        }
        else
        {
            Instance = this;
        }

        _uiAudioEmitter = gameObject.AddComponent<AudioEmitter>();
        // The emitter is driven only by these calls, not by NGUI click messages.
        _uiAudioEmitter.IgnoreOnClickMessages = true;
    }

    void Report(string msg)
    {
    }
}
