using UnityEngine;

/// <summary>
/// A counter of a fixed number of digits (leading zeros) shown in its label.
/// </summary>
public class AnalogCounter : MonoBehaviour
{
    int _digits = 1;

    public void Init(int digits, int value)
    {
        _digits = digits;
        SetDigit(value);
    }

    public void SetDigit(int value)
    {
        UILabel label = GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.text = value.ToString().PadLeft(_digits, '0');
        }
    }
}
