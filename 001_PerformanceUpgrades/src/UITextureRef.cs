using UnityEngine;

/// <summary>
/// A texture widget that loads its texture by path: the path plus the resolution's postfix
/// ("_HD", "_SD") unless bypassPostfix, else the path as given. The load runs on the next frame
/// the widget is active; a texture that cannot be found counts as loaded, with
/// MissingTextureLoaded set. onLoaded and onReadyCallback are called when the load is done. A widget
/// with no path (a list's template) has nothing to load and is ready.
/// </summary>
public class UITextureRef : UITexture, UIDependency
{
    public bool bypassPostfix;

    public event EB.Action onLoaded;

    string _baseTexturePath;
    bool _loadPending;
    bool _textureLoaded;
    bool _missingTextureLoaded;
    EB.Action _onReadyCallback;
    EB.Action _onDeactivateCallback;

    public string baseTexturePath
    {
        get { return _baseTexturePath; }
        set
        {
            _baseTexturePath = value;
            _textureLoaded = false;
            _missingTextureLoaded = false;
            _loadPending = true;
        }
    }

    public bool textureLoaded
    {
        get { return _textureLoaded; }
    }

    public bool MissingTextureLoaded
    {
        get { return _missingTextureLoaded; }
    }

    public EB.Action onReadyCallback
    {
        get { return _onReadyCallback; }
        set { _onReadyCallback = value; }
    }

    public EB.Action onDeactivateCallback
    {
        get { return _onDeactivateCallback; }
        set { _onDeactivateCallback = value; }
    }

    public bool IsReady()
    {
        return _textureLoaded || string.IsNullOrEmpty(_baseTexturePath);
    }

    void Update()
    {
        if (_loadPending)
        {
            _loadPending = false;
            Load();
        }
    }

    void OnDisable()
    {
        if (_onDeactivateCallback != null)
        {
            _onDeactivateCallback();
        }
    }

    void Load()
    {
        Texture2D texture = null;
        if (!string.IsNullOrEmpty(_baseTexturePath))
        {
            if (!bypassPostfix && UIResolutionManager.Instance != null)
            {
                texture = Resources.Load<Texture2D>(_baseTexturePath + "_" + UIResolutionManager.Instance.CurrentResolution);
            }
            if (texture == null)
            {
                texture = Resources.Load<Texture2D>(_baseTexturePath);
            }
        }
        mainTexture = texture;
        _missingTextureLoaded = texture == null;
        _textureLoaded = true;
        if (onLoaded != null)
        {
            onLoaded();
        }
        if (_onReadyCallback != null)
        {
            _onReadyCallback();
        }
    }
}
