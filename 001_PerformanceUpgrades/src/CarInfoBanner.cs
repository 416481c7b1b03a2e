using UnityEngine;

/// <summary>
/// The revealed car's banner: its name and maker's logo (the "NameAndIcon" group), its class
/// ("Class" + the class name as the "ClassSprite"), and its quality badge (the child named after
/// the quality, e.g. "Hero"). The reveal screens play the class and quality transitions of the
/// banner's UITransition themselves; showing the name and logo plays "NAME-IN".
/// </summary>
public class CarInfoBanner : MonoBehaviour
{
    private const string kNameInTransition = "NAME-IN";

    /// <summary>Fills the banner for the car of that (prefixed) name; false when there is no such car.</summary>
    public bool Init(string carName)
    {
        CarDB.CarMetaData metadata = CarDB.GetCarMetaData(carName);
        if (metadata == null)
        {
            return false;
        }
        EB.UIUtils.SetLabelContents(gameObject, "CarNameLabel", metadata.friendlyName, true);
        CarManufacturerIcon icon = EB.Util.FindComponent<CarManufacturerIcon>(gameObject);
        if (icon != null)
        {
            icon.SetCarMetadata(metadata);
        }
        UISprite classSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "ClassSprite");
        if (classSprite != null)
        {
            classSprite.spriteName = "Class" + CarDB.GetCarClassName(metadata.CarClass);
        }
        return true;
    }

    public void ShowCarNameAndIcon(PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality quality, EB.Action onComplete)
    {
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "NameAndIcon"), true);
        foreach (PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality each in EB.Util.GetEnumValues<PerformanceUpgrades.PerformanceUpgradeManager.StaticCarData.CarQuality>())
        {
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, each.ToString()), each == quality);
        }

        UITransition transitions = EB.Util.FindComponent<UITransition>(gameObject);
        if (transitions != null)
        {
            transitions.PlayTransitionByName(kNameInTransition, onComplete, false);
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }

    public void HideCarNameAndIcon()
    {
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "NameAndIcon"), false);
    }
}
