/*
 * Paths move between _live, which holds textures in use with a use count, and _dead, which holds
 * released textures in release order. LoadTexture revives a dead entry or loads through EB.Assets.
 * ReleaseTexture moves a texture to _dead when its count reaches zero, then trims _dead from the
 * front. Evictions and ClearPool unload by path through EB.Assets.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares textures loaded by path: each LoadTexture counts a use, each ReleaseTexture gives one
/// back. A texture nobody uses goes to the dead pool, from which a new load takes it back; the
/// dead pool keeps at most kDeadTexturePoolSize bytes, the oldest going first.
/// </summary>
public class TexturePoolManager : MonoBehaviour
{
    /// <summary>
    /// This is 8 MiB, measured against Size's estimate rather than real memory.
    /// </summary>
    public const long kDeadTexturePoolSize = 8 * 1024 * 1024;

    private class PooledTexture
    {
        public Texture2D Texture;
        /// <summary>
        /// LoadTexture calls not yet matched by ReleaseTexture; the entry leaves _live when this
        /// reaches zero.
        /// </summary>
        public int Uses;
    }

    private readonly Dictionary<string, PooledTexture> _live = new Dictionary<string, PooledTexture>();
    /// <summary>
    /// Kept oldest release first, so Evict(0) drops the texture released longest ago.
    /// </summary>
    private readonly List<KeyValuePair<string, Texture2D>> _dead = new List<KeyValuePair<string, Texture2D>>();

    public static TexturePoolManager Instance { get; private set; }

    public bool DisplayPoolSize { get; set; }

    public long TexturePoolMemoryUsed
    {
        get
        {
            long bytes = DeadTexturePoolMemoryUsed;
            foreach (PooledTexture pooled in _live.Values)
            {
                bytes += Size(pooled.Texture);
            }
            return bytes;
        }
    }

    public long DeadTexturePoolMemoryUsed
    {
        get
        {
            long bytes = 0;
            foreach (KeyValuePair<string, Texture2D> dead in _dead)
            {
                bytes += Size(dead.Value);
            }
            return bytes;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void LoadTexture(string path, MonoBehaviour owner, EB.Action<Texture2D> callback)
    {
        PooledTexture pooled;
        if (!_live.TryGetValue(path, out pooled))
        {
            pooled = new PooledTexture();
            // A recently released texture is taken back instead of being loaded again.
            int dead = _dead.FindIndex(entry => entry.Key == path);
            if (dead >= 0)
            {
                pooled.Texture = _dead[dead].Value;
                _dead.RemoveAt(dead);
            }
            else
            {
                pooled.Texture = EB.Assets.Load<Texture2D>(path);
            }
            _live[path] = pooled;
        }
        // Counted even when the texture is null, so every load still needs its matching release.
        pooled.Uses++;
        if (callback != null)
        {
            callback(pooled.Texture);
        }
    }

    public void ReleaseTexture(string path)
    {
        PooledTexture pooled;
        if (path == null || !_live.TryGetValue(path, out pooled))
        {
            return;
        }
        pooled.Uses--;
        if (pooled.Uses > 0)
        {
            return;
        }
        _live.Remove(path);
        // A null texture is simply forgotten, not pooled.
        if (pooled.Texture != null)
        {
            _dead.Add(new KeyValuePair<string, Texture2D>(path, pooled.Texture));
        }
        // Example: 7 MiB dead plus a released 1024x1024 texture (4 MiB) makes 11 MiB, which is
        // over 8 MiB, so the oldest entries go until at most 8 MiB remain; a lone texture over the
        // limit is evicted as well.
        while (_dead.Count > 0 && DeadTexturePoolMemoryUsed > kDeadTexturePoolSize)
        {
            Evict(0);
        }
    }

    /// <summary>
    /// Unloads every texture in the dead pool.
    /// </summary>
    public void ForceEvict()
    {
        while (_dead.Count > 0)
        {
            Evict(0);
        }
    }

    /// <summary>
    /// Forgets every texture, the used ones too unless onlyDead.
    /// </summary>
    public void ClearPool(bool onlyDead)
    {
        ForceEvict();
        if (!onlyDead)
        {
            foreach (string path in _live.Keys)
            {
                EB.Assets.Unload(path);
            }
            _live.Clear();
        }
    }

    private void Evict(int index)
    {
        EB.Assets.Unload(_dead[index].Key);
        _dead.RemoveAt(index);
    }

    private static long Size(Texture2D texture)
    {
        // Four bytes a pixel, ignoring format and mipmaps: 512x512 gives 1,048,576.
        return texture == null ? 0 : (long)texture.width * texture.height * 4;
    }
}
