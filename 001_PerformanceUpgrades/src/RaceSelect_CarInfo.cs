/// <summary>
/// The active car on the race select screen: its name, class and PI.
/// </summary>
public class RaceSelect_CarInfo : UnityEngine.MonoBehaviour
{
    public void Refresh()
    {
        OwnedCarsManager.CarRecord car = Profile.Instance.ActiveCarRecord;
        CarDB.CarMetaData metadata = car != null ? CarDB.GetCarMetaData(car.recipe.hash) : null;
        EB.UIUtils.SetLabelContents(gameObject, "CarNameLabel", metadata != null ? metadata.friendlyName : string.Empty, true);
        EB.UIUtils.SetLabelContents(gameObject, "ClassLabel", metadata != null ? CarDB.GetCarClassName(metadata.CarClass) : string.Empty, true);
        EB.UIUtils.SetLabelContents(gameObject, "PILabel", car != null ? car.pi.ToString() : string.Empty, true);
    }
}
