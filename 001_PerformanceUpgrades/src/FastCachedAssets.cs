using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Loads assets through EB.Assets and keeps them under a cache tag ("plCar" for the player's car,
/// "kfRest" for what a race restart reuses), so a second load of the same path is answered from
/// the cache. The returned coroutine may be yielded on or left to run.
/// </summary>
public static class FastCachedAssets
{
    private const string PLAYER_CAR_TAG = "plCar";
    private const string KEEP_FOR_RESTART_TAG = "kfRest";

    private static readonly Dictionary<string, Dictionary<string, Object>> _cache = new Dictionary<string, Dictionary<string, Object>>();

    public static Coroutine LoadAsync<T>(string path, string cacheTag, EB.Action<T> callback, bool trackUse) where T : Object
    {
        return EB.Coroutines.Run(LoadCoroutine(path, cacheTag, callback, trackUse));
    }

    public static Coroutine LoadAsyncPlayerCarAsset<T>(string path, EB.Action<T> callback, bool trackUse) where T : Object
    {
        return LoadAsync(path, PLAYER_CAR_TAG, callback, trackUse);
    }

    public static Coroutine LoadAsyncKeepForRestartAsset<T>(string path, EB.Action<T> callback, bool trackUse) where T : Object
    {
        return LoadAsync(path, KEEP_FOR_RESTART_TAG, callback, trackUse);
    }

    /// <summary>
    /// Forgets every cached asset; the assets stay loaded.
    /// </summary>
    public static void FlushAll()
    {
        lock (_cache)
        {
            _cache.Clear();
        }
    }

    public static void FlushAllAndUnload()
    {
        FlushAll();
        EB.Assets.FlushAllAndUnload();
    }

    /// <summary>
    /// Every cache tag with the paths cached under it.
    /// </summary>
    public static string GetDataReport()
    {
        StringBuilder report = new StringBuilder("FastCachedAssets:");
        lock (_cache)
        {
            foreach (KeyValuePair<string, Dictionary<string, Object>> tag in _cache)
            {
                report.Append("\n").Append(tag.Key).Append(" (").Append(tag.Value.Count).Append(")");
                foreach (string path in tag.Value.Keys)
                {
                    report.Append("\n  ").Append(path);
                }
            }
        }
        return report.ToString();
    }

    private static IEnumerator LoadCoroutine<T>(string path, string cacheTag, EB.Action<T> callback, bool trackUse) where T : Object
    {
        T cached = Find<T>(path, cacheTag);
        if (cached != null)
        {
            callback(cached);
            yield break;
        }

        T loaded = null;
        yield return EB.Coroutines.Run(EB.Assets.LoadAsync<T>(path, asset => loaded = asset, trackUse));
        if (loaded != null)
        {
            lock (_cache)
            {
                Dictionary<string, Object> tagged;
                if (!_cache.TryGetValue(cacheTag, out tagged))
                {
                    tagged = new Dictionary<string, Object>();
                    _cache[cacheTag] = tagged;
                }
                tagged[path] = loaded;
            }
        }
        callback(loaded);
    }

    private static T Find<T>(string path, string cacheTag) where T : Object
    {
        lock (_cache)
        {
            Dictionary<string, Object> tagged;
            Object asset;
            if (_cache.TryGetValue(cacheTag, out tagged) && tagged.TryGetValue(path, out asset))
            {
                return asset as T;
            }
        }
        return null;
    }
}
