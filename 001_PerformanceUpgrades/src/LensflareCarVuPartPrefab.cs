/*
 * Loads a headlight texture for a lens-flare part and keeps the result in _texture. In edit mode
 * it loads through OfflineTextureLoader. In play mode it loads through TexturePoolManager, and the
 * texture is released back to the pool by Unload, which OnDestroy also calls. Each path reports
 * the texture, or null, through the optional callback.
 */
using UnityEngine;

public class LensflareCarVuPartPrefab : CarVuPartPrefab 
{
    public string _headlightTexturePath = string.Empty;
    public Color _headlightColor = Color.white;
    Texture2D _loadedTexture;
    public Texture2D _texture {get { return _loadedTexture; } }

    /// <summary>
    /// Passing a null or empty path reuses the stored _headlightTexturePath. A different path
    /// releases the previously loaded texture first, but only when one is held.
    /// </summary>
    public void Load(string texturePath, EB.Action<Texture2D> callback)
    {
        if (!string.IsNullOrEmpty(texturePath))
        {
            if (texturePath != _headlightTexturePath && _loadedTexture != null)
            {
                Unload();
            }
            _headlightTexturePath = texturePath;
        }

        if (string.IsNullOrEmpty(_headlightTexturePath))
        {
            // With no path at all, the callback still runs, with null, so callers are not left
            // waiting.
            EB.Debug.LogError("Texture path is not specified for " + gameObject.name);

            if(callback != null)
            {
                callback(null);
            }
            return;
        }

        if (!Application.isPlaying)
        {
            OfflineTextureLoader.LoadTexture(_headlightTexturePath, this, (loadedTexture) =>
            {
                _loadedTexture = loadedTexture;
                if (callback != null)
                {
                    callback(_loadedTexture);
                }
            });
        }
        else if (TexturePoolManager.Instance != null)
        {
            TexturePoolManager.Instance.LoadTexture(_headlightTexturePath, this, (loadedTexture) =>
            {
                _loadedTexture = loadedTexture;
                if (callback != null)
                {
                    callback(_loadedTexture);
                }
            });
        }
        else
        {
            // In play mode without a pool instance, nothing is loaded and the callback receives
            // null.
            if (callback != null)
            {
                callback(null);
            }
        } 
    }

    public void Unload()
    {
        // This releases by the current path and only in play mode. Textures loaded in edit mode
        // are not handed to the pool.
        if (Application.isPlaying && TexturePoolManager.Instance != null && !string.IsNullOrEmpty(_headlightTexturePath))
        {
            TexturePoolManager.Instance.ReleaseTexture(_headlightTexturePath);
        }
    }

    void OnDestroy()
    {
        Unload();
    }
}
