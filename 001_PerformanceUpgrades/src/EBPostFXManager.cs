using System;
using System.Collections.Generic;

public enum ePOSTFX
{
    BLOOM,
    VIGNETTE,
    WARP,
    COLORTINT,
    MOTIONBLUR
}

/// <summary>
/// The camera's post effects, one of each kind, made on first use; each keeps the values the
/// render settings give it. Nothing is drawn here.
/// </summary>
public class EBPostFXManager
{
    private static EBPostFXManager _instance;

    private readonly Dictionary<Type, EBPostFX> _effects = new Dictionary<Type, EBPostFX>();

    public static EBPostFXManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new EBPostFXManager();
            }
            return _instance;
        }
    }

    public T Get<T>() where T : EBPostFX, new()
    {
        EBPostFX effect;
        if (!_effects.TryGetValue(typeof(T), out effect))
        {
            effect = new T();
            _effects[typeof(T)] = effect;
        }
        return (T)effect;
    }

    /// <summary>
    /// Whether the effect of that kind is in use.
    /// </summary>
    public bool IsActive(ePOSTFX kind)
    {
        foreach (EBPostFX effect in _effects.Values)
        {
            if (effect.Kind == kind)
            {
                return true;
            }
        }
        return false;
    }
}

public abstract class EBPostFX
{
    public abstract ePOSTFX Kind { get; }
}
