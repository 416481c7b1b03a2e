/*
 * Shows a player's title on a shared button component. SetupButton finds the input handler and
 * then calls SetTitle, so SetTitle depends on SetupButton having run first. For the local player
 * SetTitle enables the button and writes a color-tagged label; for others it disables the button
 * and writes the disabled label. The side pattern sprites are shown only when a title is set.
 */
using EB;
using EB.Sparx;
using System;
using UnityEngine;

public class UserTitleButton : MonoBehaviour
{
    private SharedComponentButtonInputHandler _inputHandler;

    /// <summary>
    /// The pattern sprites sit under the named root, either ColorBG or Disabled. When the root has
    /// an AlignUIElements component, it repositions the elements after the sprites are shown or
    /// hidden.
    /// </summary>
    private void EnablePatternSprites(string rootName, bool enable)
    {
        UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, rootName);
        UnityEngine.GameObject target = EB.Util.GetObjectExactMatch(objectExactMatch, "patternLeft");
        NGUITools.SetActive(target, enable);
        target = EB.Util.GetObjectExactMatch(objectExactMatch, "patternRight");
        NGUITools.SetActive(target, enable);
        AlignUIElements component = EB.Util.FindComponent<AlignUIElements>(objectExactMatch);
        if (component != null)
        {
            component.Reposition();
        }
    }

    public void SetTitle(UserTitle title, bool local)
    {
        this._inputHandler.SetEnabled(local);
        // A null title shows the localized select prompt. For the local player the prompt and a
        // set title get different NGUI color tags in front of the text.
        string str = (title == null) ? EB.Localizer.GetString("ID_UI_TITLE_SELECT") : title.localized;
        if (local)
        {
            if (title == null)
            {
                this._inputHandler.SetLabelContents("[6B6C6D]" + str);
            }
            else
            {
                this._inputHandler.SetLabelContents("[DEB4F2]" + str);
            }
            this.EnablePatternSprites("ColorBG", title != null);
        }
        else
        {
            this._inputHandler.SetDisabledLabelContents(str);
            this.EnablePatternSprites("Disabled", title != null);
        }
    }

    public void SetupButton(UserTitle title, bool local, EB.Action onClick)
    {
        // A missing handler only logs an error, so no title is shown and no click is set.
        this._inputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(base.gameObject);
        if (this._inputHandler == null)
        {
            object[] args = new object[] { base.gameObject.name };
            EB.Debug.LogError("No SharedComponentButtonHandler found below {0}", args);
        }
        else
        {
            this.SetTitle(title, local);
            if (local)
            {
                // Only the local player's button gets a click handler. A null onClick does nothing
                // when the button is clicked.
                this._inputHandler.onClick = EB.SafeAction.Wrap<UnityEngine.GameObject>(this, go => {
                    if (onClick != null)
                    {
                        onClick();
                    }
                });
            }
        }
    }
}
