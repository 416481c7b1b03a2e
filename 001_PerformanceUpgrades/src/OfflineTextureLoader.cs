using UnityEngine;

/// <summary>
/// Loads a texture straight from the project's resources when the game is not playing (editor
/// tools) and hands it to the callback (null when missing).
/// </summary>
public static class OfflineTextureLoader
{
    public static void LoadTexture(string path, MonoBehaviour owner, EB.Action<Texture2D> callback)
    {
        Texture2D texture = Resources.Load<Texture2D>(path);
        if (callback != null)
        {
            callback(texture);
        }
    }
}
