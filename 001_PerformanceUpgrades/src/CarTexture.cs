/*
 * Loads a car texture by path and releases it when the object is destroyed. In play mode, loading
 * and release go through TexturePoolManager. In the editor, OfflineTextureLoader is used and
 * nothing is released.
 */
using UnityEngine;

public class CarTexture : MonoBehaviour
{
	public bool _oem;
	public string _texturePath = string.Empty;
	[HideInInspector]
	public CarDB.VISUAL_UPGRADE_CATEGORY _visualUpgradeCategory; 		// Keep this here because not all of the textures have the correct VU Category. This means we can't use GetVUPathFromTexturePath();
	[HideInInspector]
	public bool _ignoreVisualUpgrade;

    /// <summary>
    /// The callback is wrapped with obj by EB.SafeAction.Wrap before loading, and obj is also
    /// passed on to the loader.
    /// </summary>
    public void Load(string texturePath, MonoBehaviour obj, EB.Action<Texture2D> callback)
    {
        Load(texturePath, EB.SafeAction.Wrap(obj, callback), obj);
    }
	
	private void Load(string texturePath, EB.Action<Texture2D> callback, MonoBehaviour callbackObj )
	{
		// An empty argument keeps the stored path, so Load(null, ...) reloads the last texture.
		if (!string.IsNullOrEmpty(texturePath)) 
		{
			_texturePath = texturePath;
		}

		if (string.IsNullOrEmpty(_texturePath)) 
		{
			EB.Debug.LogError("Texture path is not specified for " + gameObject.name);
			// Each failing branch still calls the callback with null, so callers always get a
			// reply.
			if (callback != null) 
			{
				callback(null);
			}
			return;
		}

		if (!Application.isPlaying) {
			OfflineTextureLoader.LoadTexture( _texturePath, callbackObj ,callback );
		} else if (TexturePoolManager.Instance != null) {
			TexturePoolManager.Instance.LoadTexture( _texturePath, callbackObj ,callback );
		} else if (callback != null) {
			callback (null);
		}
	}

	public void Unload()
	{
		if (!Application.isPlaying) {
			return;
		}
		if (!string.IsNullOrEmpty(_texturePath)) 
		{
			TexturePoolManager.Instance.ReleaseTexture (_texturePath);
		}
	}

	void OnDestroy()
	{
		// Ties the release in Unload to the object's lifetime.
		Unload ();
	}
}
