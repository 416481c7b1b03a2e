/*
 * Shows an error text taken from the window's init data, with an OK button that closes the window;
 * missing, empty or non-string data falls back to the ID_UI_ERROR_UNKNOWN key.
 */
using UnityEngine;

/// <summary>
/// A stock error popup loaded with information passed via initData
/// </summary>
public class Error_Popup : Window
{
    protected override void SetupWindow()
    {
        base.SetupWindow();

        string errorDescription = string.Empty;

        if (windowInfo != null && windowInfo.initData != null)
        {
            // The as cast yields null for non-string data, which the check below replaces.
            errorDescription = windowInfo.initData.data as string;
        }

        if (string.IsNullOrEmpty(errorDescription))
        {
            errorDescription = "ID_UI_ERROR_UNKNOWN";
        }

        EB.UIUtils.SetLabelContents(this.gameObject, "LabelDescription", errorDescription);
        
        GameObject objButton =  EB.Util.GetObjectExactMatch(this.gameObject, "ButtonOK");
        SharedComponentButtonInputHandler button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objButton);
        GameObject buttonClickHandler = EB.Util.FindComponent<BoxCollider>(objButton).gameObject;
        // Assigning with = replaces any onClick handlers already on the collider.
        UIEventListener.Get(buttonClickHandler).onClick = delegate(GameObject go)
        {
            CloseWindow();    
        };
        button.SetEnabled(true);
    }

    public override bool CanGoBack()
    {
        return false;
    }
}
