// Stand-in for the NGUI toolkit: UIButtonOffset, shifts its object while it is pressed (the OnPress
// event from UICamera) and puts it back on release or when switched off.
using UnityEngine;

public class UIButtonOffset : MonoBehaviour
{
    public Vector3 pressed = new Vector3(2f, -2f, 0f);

    private Vector3 _rest;
    private bool _isPressed;

    void OnPress(bool isPressed)
    {
        if (!enabled || isPressed == _isPressed)
        {
            return;
        }
        if (isPressed)
        {
            _rest = transform.localPosition;
            transform.localPosition = _rest + pressed;
        }
        else
        {
            transform.localPosition = _rest;
        }
        _isPressed = isPressed;
    }

    void OnDisable()
    {
        if (_isPressed)
        {
            transform.localPosition = _rest;
            _isPressed = false;
        }
    }
}
