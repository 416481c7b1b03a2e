using UnityEngine;

/// <summary>
/// A car maker's logo: the car's logo texture, with OnIconReady called once it has loaded.
/// </summary>
public class CarManufacturerIcon : MonoBehaviour
{
    public EB.Action OnIconReady;

    public void SetCarMetadata(CarDB.CarMetaData metadata)
    {
        UITextureRef logo = EB.Util.FindComponent<UITextureRef>(gameObject);
        if (logo == null || metadata == null)
        {
            return;
        }
        logo.onReadyCallback = EB.SafeAction.Wrap(this, () =>
        {
            if (OnIconReady != null)
            {
                OnIconReady();
            }
        });
        logo.baseTexturePath = metadata.logoSpritePath;
    }
}
