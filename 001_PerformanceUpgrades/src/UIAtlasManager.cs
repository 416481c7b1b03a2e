using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The managed atlases being tracked with whether each is loaded, and moving sprites from one atlas
/// to another.
/// </summary>
public class UIAtlasManager
{
    public class ManagedAtlasData
    {
        public enum State
        {
            Unloaded,
            Loaded
        }

        public UIManagedAtlas Atlas;
        public State AtlasState;
    }

    static UIAtlasManager _instance;

    readonly List<ManagedAtlasData> _tracked = new List<ManagedAtlasData>();

    public static UIAtlasManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UIAtlasManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The tracking data of the atlas, or null when it is not tracked.
    /// </summary>
    public ManagedAtlasData GetTrackedAtlas(UIManagedAtlas atlas)
    {
        return _tracked.Find(d => d.Atlas == atlas);
    }

    /// <summary>
    /// The tracking data of the atlas at the resource path, loaded and tracked on first ask; null when
    /// there is no such atlas.
    /// </summary>
    public ManagedAtlasData GetTrackedAtlas(string path)
    {
        UIManagedAtlas atlas = EB.Assets.Load<UIManagedAtlas>(path);
        if (atlas == null)
        {
            return null;
        }
        ManagedAtlasData data = GetTrackedAtlas(atlas);
        if (data == null)
        {
            data = new ManagedAtlasData { Atlas = atlas, AtlasState = ManagedAtlasData.State.Loaded };
            _tracked.Add(data);
        }
        return data;
    }

    public List<ManagedAtlasData> GetTrackedAtlases()
    {
        return new List<ManagedAtlasData>(_tracked);
    }

    /// <summary>
    /// The sprites at or under the object that draw from the atlas (directly or through its replacement).
    /// </summary>
    public static UISprite[] FindSpritesReferencingAtlas(GameObject root, UIAtlas atlas)
    {
        List<UISprite> found = new List<UISprite>();
        foreach (UISprite sprite in root.GetComponentsInChildren<UISprite>(true))
        {
            if (sprite.atlas != null && (sprite.atlas == atlas || sprite.atlas.replacement == atlas))
            {
                found.Add(sprite);
            }
        }
        return found.ToArray();
    }

    /// <summary>
    /// Sizes the sprites to their sprite in the atlas they now use.
    /// </summary>
    public static void UpdateSpritesForAtlasChange(UISprite[] sprites)
    {
        foreach (UISprite sprite in sprites)
        {
            sprite.MakePixelPerfect();
        }
    }
}
