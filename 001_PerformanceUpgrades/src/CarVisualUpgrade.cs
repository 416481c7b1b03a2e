/*
 * Exposes a visual upgrade's UI and unlock properties from two sources. In edit mode every
 * property reads and writes the serialized fields. In play mode, Awake strips "(Clone)" from the
 * object's name and looks the result up in CarDB, and each getter then returns the metadata value.
 * When no metadata is held, because the lookup failed or Awake has not run, a getter logs an error
 * and falls back to the serialized field. Setters only take effect outside play mode.
 */
using EB;
using UnityEngine;

public class CarVisualUpgrade : MonoBehaviour 
{
    [SerializeField]
    private string _uiName;
    /// <summary>
    /// Hidden from the Inspector. In edit mode it changes through the UiIconPath setter.
    /// </summary>
    [SerializeField, HideInInspector]
    private string _uiIconName;
    [SerializeField, HideInInspector]
    private string _uiIconPath;
    [SerializeField]
    private string _uiSubcategoryName;   
    [SerializeField]
    private int _uiScreenOrder;
    [SerializeField]
    private CarDB.VISUAL_UPGRADE_DEVICE_TYPE _visualUpgradeDeviceType;
    /// <summary>
    /// Hidden from the Inspector. In edit mode it changes through the TexturePath setter.
    /// </summary>
    [SerializeField, HideInInspector]
    private string _texturePath;
    [SerializeField]
    private bool _new;
    [SerializeField]
    private bool _hidden;
    [SerializeField]
    private bool _locked;
    [SerializeField]
    private float _styleBonus;

    /// <summary>
    /// Starts as null, so it stays null until the lookup in Awake assigns it.
    /// </summary>
    private CarDB.VisualUpgradeMetaData _vuMetaData = null;
    /// <summary>
    /// This is the lookup key, kept for the error messages. It stays empty if Awake returned early.
    /// </summary>
    private string _vuName = string.Empty;

    /// <summary>
    /// The lookup below runs only in play mode, and only when no metadata is held yet.
    /// </summary>
    private void Awake()
    {
        // Only update in play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        if (_vuMetaData != null)
        {
            return;
        }

        // Unity appends "(Clone)" to instantiated copies. For example, "Spoiler01(Clone)" becomes
        // "Spoiler01". Every occurrence is removed.
        _vuName = gameObject.name.Replace("(Clone)",string.Empty);
        _vuMetaData = CarDB.GetVisualUpgradeMetaData(_vuName);
    }

    /// <summary>
    /// In play mode this reads the metadata's UI name. Assigning it during play mode is silently
    /// ignored.
    /// </summary>
    public string UiName
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _uiName;
            }

            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeUIName;
            }
            else
            {
                // The error is logged on every read, not only once, so a missing entry repeats in
                // the log each time it is accessed.
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _uiName;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _uiName = value;
            }
        }
    }

    /// <summary>
    /// During play, the texture path comes from the database entry rather than the hidden
    /// serialized field.
    /// </summary>
    public string TexturePath
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _texturePath;
            }

            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeTexturePath;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _texturePath;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _texturePath = value;
            }
        }
    }

    /// <summary>
    /// This has the same edit/play split as TexturePath, using the hidden _uiIconPath as the
    /// edit-mode value and the fallback.
    /// </summary>
    public string UiIconPath
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _uiIconPath;
            }

            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeUIIconPath;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _uiIconPath;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _uiIconPath = value;
            }
        }
    }

    /// <summary>
    /// During play, the lock state follows the database, so changing _locked in a scene has no
    /// effect unless the lookup fails.
    /// </summary>
    public bool Locked
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _locked;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeLocked;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _locked;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _locked = value;
            }
        }
    }

    /// <summary>
    /// The style bonus is the database value during play, or the serialized float when editing or
    /// when the lookup fails.
    /// </summary>
    public float StyleBonus
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _styleBonus;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeStyleBonus;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _styleBonus;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _styleBonus = value;
            }
        }
    }

    /// <summary>
    /// During play, the subcategory name is read from the metadata's SubCategoryName.
    /// </summary>
    public string UiSubcategoryName
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _uiSubcategoryName;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeSubCategoryName;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _uiSubcategoryName;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _uiSubcategoryName = value;
            }
        }
    }

    /// <summary>
    /// The sort position for UI screens is taken from the metadata during play, with the same
    /// fallback and log.
    /// </summary>
    public int UiScreenOrder
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _uiScreenOrder;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeUIScreenOrder;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _uiScreenOrder;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _uiScreenOrder = value;
            }
        }
    }

    /// <summary>
    /// During play, the device type is read from the metadata's VisualUpgradeDeviceType member.
    /// </summary>
    public CarDB.VISUAL_UPGRADE_DEVICE_TYPE VisualUpgradeDeviceType
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _visualUpgradeDeviceType;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.VisualUpgradeDeviceType;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _visualUpgradeDeviceType;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _visualUpgradeDeviceType = value;
            }
        }
    }

    /// <summary>
    /// The hidden flag is taken from the database during play and from the serialized field
    /// otherwise.
    /// </summary>
    public bool Hidden
    {
        get 
        {
            if (!Application.isPlaying)
            {
                return _hidden;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeHidden;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _hidden;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _hidden = value;
            }
        }
    }

    /// <summary>
    /// The "new" flag comes from the metadata during play. Its setter, like the others, does
    /// nothing while playing.
    /// </summary>
    public bool New
    {
        get
        {
            if (!Application.isPlaying)
            {
                return _new;
            }
            
            if (_vuMetaData != null)
            {
                return _vuMetaData.visualUpgradeNew;
            }
            else
            {
                EB.Debug.LogError("vuMetaData does not exist in visualUpgrade DB - " + _vuName);
                return _new;
            }
        }
        set
        {
            if (!Application.isPlaying)
            {
                _new = value;
            }
        }
    }
}
