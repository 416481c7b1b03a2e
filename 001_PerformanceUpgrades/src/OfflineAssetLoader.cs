using UnityEngine;

/// <summary>
/// Loads assets straight from the project's resources when the game is not playing (editor
/// tools), bypassing EB.Assets' use counting.
/// </summary>
public static class OfflineAssetLoader
{
    public static Object Load(string path)
    {
        return Resources.Load(path);
    }

    /// <summary>
    /// The text assets (databases) under path.
    /// </summary>
    public static object[] LoadAll(string path)
    {
        return Resources.LoadAll(path, typeof(TextAsset));
    }
}
