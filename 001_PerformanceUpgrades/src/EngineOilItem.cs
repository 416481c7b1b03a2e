using UnityEngine;

/// <summary>
/// The engine oil of an owned car, that is its condition: the share left in "ConditionLabel" and
/// the "OilFill" bar, kept up to date as the car's record changes.
/// </summary>
public class EngineOilItem : MonoBehaviour
{
    private string _observedCarId;

    public string ObservedCarId
    {
        get { return _observedCarId; }
        set
        {
            _observedCarId = value;
            Refresh();
        }
    }

    private void OnEnable()
    {
        if (OwnedCarsManager.Instance != null)
        {
            OwnedCarsManager.Instance.OnCarRecordUpdated += OnCarRecordUpdated;
        }
        Refresh();
    }

    private void OnDisable()
    {
        if (OwnedCarsManager.Instance != null)
        {
            OwnedCarsManager.Instance.OnCarRecordUpdated -= OnCarRecordUpdated;
        }
    }

    private void OnCarRecordUpdated(OwnedCarsManager.CarRecord record)
    {
        if (record != null && record.carId == _observedCarId)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance != null && _observedCarId != null ? OwnedCarsManager.Instance.GetCar(_observedCarId) : null;
        int percentage = car != null && car.condition != null ? car.condition.conditionPercentage : 0;
        EB.UIUtils.SetLabelContents(gameObject, "ConditionLabel", EB.Localizer.Format("ID_UI_COMMON_PERCENT", percentage), true);
        UISprite fill = EB.Util.FindComponentUnder<UISprite>(gameObject, "OilFill");
        if (fill != null)
        {
            fill.fillAmount = percentage / 100f;
        }
    }
}
