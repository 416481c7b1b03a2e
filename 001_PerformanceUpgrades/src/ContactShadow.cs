using UnityEngine;

/// <summary>
/// A car's contact shadow (its "ContactShadow" child): takes the shadow texture from the car's
/// shadow part and is shown once the car is set up. Nothing is drawn here.
/// </summary>
public class ContactShadow : MonoBehaviour
{
    private Texture2D _shadowTexture;
    private bool _enabled;
    private MonoBehaviour _carEngine;

    public void Initialize(Texture2D shadowTexture)
    {
        _shadowTexture = shadowTexture;
    }

    public void Enable()
    {
        _enabled = true;
    }

    /// <summary>
    /// The car's engine the shadow follows; null before the car is stripped or destroyed.
    /// </summary>
    public void UpdateCarEngine(MonoBehaviour carEngine)
    {
        _carEngine = carEngine;
    }
}
