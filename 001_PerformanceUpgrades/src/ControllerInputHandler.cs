using UnityEngine;

/// <summary>
/// A UI element that can take focus and controller input from the FocusManager.
/// </summary>
public interface ControllerInputHandler
{
    GameObject gameObject { get; }

    bool IsEnabled();

    void SetFocus(bool isFocused);

    // True when the element used the input.
    bool HandleInput(FocusManager.UIInput input);
}
