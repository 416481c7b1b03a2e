// Stand-in for the NGUI toolkit: UIButtonMessage, the prefab's wiring of a button to a method: on its trigger
// (the click, press or release UICamera sends to the object) it sends functionName to target.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger
    {
        OnClick,
        OnPress,
        OnRelease,
    }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;

    void OnClick()
    {
        if (trigger == Trigger.OnClick) Send();
    }

    void OnPress(bool isPressed)
    {
        if (trigger == (isPressed ? Trigger.OnPress : Trigger.OnRelease)) Send();
    }

    void Send()
    {
        if (enabled && target != null && !string.IsNullOrEmpty(functionName))
        {
            target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
        }
    }
}
