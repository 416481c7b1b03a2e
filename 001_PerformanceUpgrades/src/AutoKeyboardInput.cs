using UnityEngine;

/// <summary>
/// A text field (the UIInput at or below this object) that brings up the touch keyboard when it
/// is tapped and hands the text to OnSubmit when the keyboard is done.
/// </summary>
public class AutoKeyboardInput : MonoBehaviour
{
    public event EB.Action<string> OnSubmit;

    UIInput _input;
    TouchScreenKeyboard _keyboard;
    bool _enabled = true;

    UIInput Field
    {
        get
        {
            if (_input == null)
            {
                _input = GetComponentInChildren<UIInput>();
                if (_input != null)
                {
                    _input.onSubmit.Add(new EventDelegate(RaiseSubmit));
                }
            }
            return _input;
        }
    }

    public string Value
    {
        get { return Field.value; }
        set { Field.value = value; }
    }

    public string DefaultText
    {
        set { Field.defaultText = value; }
    }

    public int MaxChars
    {
        set { Field.characterLimit = value; }
    }

    /// <summary>
    /// Off, taps do not open the keyboard and the field takes no text.
    /// </summary>
    public bool ToggleEnabled
    {
        set
        {
            _enabled = value;
            BoxCollider box = GetComponentInChildren<BoxCollider>();
            if (box != null)
            {
                box.enabled = value;
            }
            if (!value && _keyboard != null)
            {
                _keyboard.active = false;
                _keyboard = null;
            }
        }
    }

    /// <summary>
    /// Puts the text back in the field, and the keyboard up again with it if asked.
    /// </summary>
    public void ResetKeyboard(string text, bool openKeyboard = false)
    {
        Value = text;
        if (openKeyboard)
        {
            OpenKeyboard();
        }
    }

    void Awake()
    {
        if (Field != null)
        {
            BoxCollider box = GetComponentInChildren<BoxCollider>();
            if (box != null)
            {
                UIEventListener.Get(box.gameObject).onClick += delegate(GameObject go) { OpenKeyboard(); };
            }
        }
    }

    void OpenKeyboard()
    {
        if (_enabled)
        {
            _keyboard = TouchScreenKeyboard.Open(Value, TouchScreenKeyboardType.Default, false);
        }
    }

    void Update()
    {
        if (_keyboard == null)
        {
            return;
        }
        if (Value != _keyboard.text)
        {
            Value = _keyboard.text;
        }
        if (_keyboard.done)
        {
            _keyboard = null;
            Field.Submit();
        }
    }

    void RaiseSubmit()
    {
        if (OnSubmit != null)
        {
            OnSubmit(Field.value);
        }
    }
}
