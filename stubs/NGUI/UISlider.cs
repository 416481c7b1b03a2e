// Stand-in for the NGUI toolkit: UISlider, a value from 0 to 1 that raises onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    // The slider whose onChange is running.
    public static UISlider current;

    private float _value = 1f;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    public float value
    {
        get { return _value; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == _value)
            {
                return;
            }
            _value = v;
            if (current == null)
            {
                current = this;
                EventDelegate.Execute(onChange);
                current = null;
            }
        }
    }

    // The older name of value.
    public float sliderValue
    {
        get { return value; }
        set { this.value = value; }
    }
}
