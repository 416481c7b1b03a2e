using UnityEngine;

/// <summary>
/// The hc, sc and up balances at the top of the reward popups. Currency cards fly to the
/// currency's target and add their amount as they land.
/// </summary>
public class RewardCurrencyBar : MonoBehaviour
{
    private long _hc;
    private long _sc;
    private long _up;

    public GameObject HCTarget { get { return EB.Util.GetObjectExactMatch(gameObject, "HC"); } }
    public GameObject SCTarget { get { return EB.Util.GetObjectExactMatch(gameObject, "SC"); } }
    public GameObject UPTarget { get { return EB.Util.GetObjectExactMatch(gameObject, "UP"); } }

    public void SetData(long hc, long sc, long up)
    {
        _hc = hc;
        _sc = sc;
        _up = up;
        Refresh();
    }

    /// <summary>Adds to the balance of the currency with that code ("hc", "sc" or "up").</summary>
    public void AddCurrency(int amount, string currency)
    {
        switch (currency)
        {
            case "hc":
                _hc += amount;
                break;
            case "sc":
                _sc += amount;
                break;
            case "up":
                _up += amount;
                break;
            default:
                EB.Debug.LogError("RewardCurrencyBar: unsupported currency {0}", currency);
                break;
        }
        Refresh();
    }

    private void Refresh()
    {
        EB.UIUtils.SetLabelContents(HCTarget, "ValueLabel", _hc, true);
        EB.UIUtils.SetLabelContents(SCTarget, "ValueLabel", _sc, true);
        EB.UIUtils.SetLabelContents(UPTarget, "ValueLabel", _up, true);
    }
}
