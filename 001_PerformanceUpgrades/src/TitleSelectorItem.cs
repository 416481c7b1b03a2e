/*
 * One row of the title list. Awake caches the row's input handler, new banner and info button, and
 * SetData configures them from an ItemData. Locked rows are disabled and only show the title name.
 * Unlocked rows get a click action that passes the row's current title to the given callback.
 */
using UnityEngine;
using System;
using EB;

public class TitleSelectorItem: MonoBehaviour
{
    public class ItemData
    {
        public UserTitle Title;
        public bool      IsNew;
        public bool      Locked;

        public ItemData(UserTitle title, bool isNew)
        {
            Title = title;
            IsNew = isNew;
            // Locked is read once when the data is built and does not follow later changes to the
            // title.
            Locked = title.IsLocked();
        }
    }

    private SharedComponentButtonInputHandler   _inputHandler;
    private GameObject                          _newBannerObject;
    private GameObject                          _infoButton;
    private ItemData                            _data;
    private ToolTip_Widget                      _toolTip;


    private void Awake()
    {
        _inputHandler = Util.FindComponent<SharedComponentButtonInputHandler>(gameObject);
        _newBannerObject = Util.GetObjectExactMatch(gameObject, "NewBanner");
        _infoButton = Util.GetObjectExactMatch(gameObject, "InfoButtonContainer");
        _toolTip = Util.FindComponent<ToolTip_Widget>(_infoButton);
    }

    public void SetData(ItemData data, EB.Action<UserTitle> onClick)
    {
        // Null data or a null title leaves the row as the previous SetData configured it.
        if (data != null && data.Title != null)
        {
            _data = data;

            if (_inputHandler != null)
            {
                _inputHandler.SetEnabled(!data.Locked);
                if (data.Locked == true)
                {
                    // For a locked row onClick is not replaced, so the handler keeps whatever
                    // action it last held.
                    _inputHandler.SetDisabledLabelContents(data.Title.localized);
                }
                else
                {
                    _inputHandler.onClick = EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject go)
                    {
                        if (onClick != null)
                        {
                            // Reads _data when clicked, so a pooled row reused by a later SetData
                            // reports its newest title.
                            onClick(_data.Title);
                        }
                    });
                    _inputHandler.SetLabelContents(data.Title.localized);
                }
            }
            else
            {
                EB.Debug.LogError("Input handler was null!");
            }

            if (_newBannerObject != null)
            {
                NGUITools.SetActive(_newBannerObject, data.IsNew);
            }
            else
            {
                EB.Debug.LogError("New Banner was null!");
            }

            if (_infoButton != null)
            {
                // The tooltip is hidden on every assignment, even though only the info button's
                // null check guards it.
                NGUITools.SetActive(_toolTip.gameObject, false);
            }
            else
            {
                EB.Debug.LogError("Info button was null!");
            }
        }
    }
}
