// Stand-in for the NGUI toolkit: UISlider, a value from 0 to 1 that raises onChange when it changes, and sends
// functionName (with the value) to eventReceiver, the older wiring a prefab gave a slider.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    // The slider whose onChange is running.
    public static UISlider current;

    private float _value = 1f;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    public GameObject eventReceiver;
    public string functionName;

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
                if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                {
                    eventReceiver.SendMessage(functionName, _value, SendMessageOptions.DontRequireReceiver);
                }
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
