// Stand-in for the NGUI toolkit: UIInput, a text field. Nothing is typed here; its value is set by code
// (or the host), shown in its label, and Submit raises onSubmit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    // The input whose onSubmit or onChange is running.
    public static UIInput current;

    private string _value = string.Empty;
    private string _defaultText;

    // The label that shows the value (or the default text while the value is empty).
    public UILabel label;

    // Most characters the value keeps; 0 for no limit.
    public int characterLimit;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    public int CharacterLimit
    {
        get { return characterLimit; }
        set
        {
            characterLimit = value;
            this.value = _value;
        }
    }

    // The text shown while nothing is entered: the label's text when the input starts, unless set.
    public string defaultText
    {
        get
        {
            if (_defaultText == null)
            {
                _defaultText = label != null ? label.text : string.Empty;
            }
            return _defaultText;
        }
        set
        {
            _defaultText = value;
            UpdateLabel();
        }
    }

    public string value
    {
        get { return _value; }
        set
        {
            string v = value ?? string.Empty;
            if (characterLimit > 0 && v.Length > characterLimit)
            {
                v = v.Substring(0, characterLimit);
            }
            if (_defaultText == null)
            {
                _defaultText = label != null ? label.text : string.Empty;
            }
            bool changed = v != _value;
            _value = v;
            UpdateLabel();
            if (changed)
            {
                Raise(onChange);
            }
        }
    }

    public void Submit()
    {
        Raise(onSubmit);
    }

    private void UpdateLabel()
    {
        if (label != null)
        {
            label.text = string.IsNullOrEmpty(_value) ? defaultText : _value;
        }
    }

    private void Raise(List<EventDelegate> list)
    {
        if (current != null)
        {
            return;
        }
        current = this;
        EventDelegate.Execute(list);
        current = null;
    }
}
