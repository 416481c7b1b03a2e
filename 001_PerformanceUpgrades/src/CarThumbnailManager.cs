/*
 * Keeps custom car thumbnails in memory by car id and writes each one as a PNG file under the
 * persistent data path. SaveThumbnail stores the texture, writes the file, times itself and raises
 * OnThumbnailUpdated. AssignCustomOrStockThumbnail then gives a texture ref that in-memory
 * texture, or else the stock thumbnail path from the owned car's metadata.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Custom car thumbnails (the player's car as built, made by CarThumbnailGenerator): kept per car
/// id and saved as PNG under the persistent data path. A car without one shows its stock
/// thumbnail (its metadata's thumbnail path).
/// </summary>
public class CarThumbnailManager : MonoBehaviour
{
    public class ThumbnailInfo
    {
        public enum State
        {
            Completed,
            LoadFailed,
            Error
        }

        public string carId;
        public Texture2D tex;
        public State state;
    }

    /// <summary>
    /// Seconds the last SaveThumbnail took.
    /// </summary>
    public static float _saveThumbnailTime;

    private static CarThumbnailManager _instance;

    private readonly Dictionary<string, ThumbnailInfo> _thumbnails = new Dictionary<string, ThumbnailInfo>();

    public event EB.Action<string> OnThumbnailUpdated;

    public static CarThumbnailManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Created on first use as its own GameObject, so no scene object is needed.
                _instance = new GameObject("CarThumbnailManager").AddComponent<CarThumbnailManager>();
            }
            return _instance;
        }
    }

    public bool HasThumbnail(string carId)
    {
        ThumbnailInfo info;
        // Null ids are rejected before the lookup, since a Dictionary throws on a null key.
        return carId != null && _thumbnails.TryGetValue(carId, out info) && info.tex != null;
    }

    public void AssignCustomOrStockThumbnail(UIScalingTextureRef textureRef, string carId)
    {
        ThumbnailInfo info;
        if (carId != null && _thumbnails.TryGetValue(carId, out info) && info.tex != null)
        {
            textureRef.mainTexture = info.tex;
            return;
        }
        // With no custom texture, the stock path comes from the owned car's recipe; with no car,
        // recipe or metadata the texture ref is left unchanged.
        OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(carId);
        CarDB.CarMetaData carMetaData = car != null && car.recipe != null ? CarDB.GetCarMetaData(car.recipe.hash) : null;
        if (carMetaData != null)
        {
            textureRef.baseTexturePath = carMetaData.thumbnailBasePath;
        }
    }

    public void SaveThumbnail(string carId, Texture2D thumbnail)
    {
        float start = Time.realtimeSinceStartup;
        ThumbnailInfo info = new ThumbnailInfo { carId = carId, tex = thumbnail, state = ThumbnailInfo.State.Completed };
        try
        {
            System.IO.Directory.CreateDirectory(ThumbnailFolder());
            // A failed write still stores the texture in memory, marked Error, and still raises
            // the event.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(ThumbnailFolder(), carId + ".png"), thumbnail.EncodeToPNG());
        }
        catch (Exception e)
        {
            EB.Debug.LogError("Could not save the thumbnail of " + carId + ": " + e.Message);
            info.state = ThumbnailInfo.State.Error;
        }
        // Replaces any earlier entry for the same car.
        _thumbnails[carId] = info;
        _saveThumbnailTime = Time.realtimeSinceStartup - start;
        if (OnThumbnailUpdated != null)
        {
            OnThumbnailUpdated(carId);
        }
    }

    public void ReleaseAll()
    {
        // Frees only the in-memory entries; PNG files already written stay on disk.
        _thumbnails.Clear();
    }

    public List<ThumbnailInfo> GetDebugInfo()
    {
        // A copy, so callers cannot change the dictionary.
        return new List<ThumbnailInfo>(_thumbnails.Values);
    }

    private static string ThumbnailFolder()
    {
        return System.IO.Path.Combine(Application.persistentDataPath, "CarThumbnails");
    }
}
