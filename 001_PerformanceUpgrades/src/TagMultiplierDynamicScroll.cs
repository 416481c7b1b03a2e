using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// How a tag multiplier event is played, one line an item of the DynamicScrollView under it, and
/// the call-to-action button ("CallToActionButton"), which follows the event's link (a screen or
/// web address) and then tells the handlers.
/// </summary>
public class TagMultiplierDynamicScroll : MonoBehaviour
{
    private readonly List<EB.Action> _callToActionHandlers = new List<EB.Action>();
    private string _callToActionScheme;

    public void AddCallToActionHandler(EB.Action handler)
    {
        _callToActionHandlers.Add(handler);
    }

    public void RemoveCallToActionHandler(EB.Action handler)
    {
        _callToActionHandlers.Remove(handler);
    }

    public void Init(string callToActionScheme, string[] howDescriptions)
    {
        _callToActionScheme = callToActionScheme;

        SharedComponentButtonInputHandler button = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(gameObject, "CallToActionButton");
        if (button != null)
        {
            button.onClick = go => OnCallToAction();
        }

        DynamicScrollView scrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject);
        if (scrollView != null)
        {
            scrollView.itemData = new List<string>(howDescriptions);
            scrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, item =>
                EB.UIUtils.SetLabelContents(item.gameObject, "DescriptionLabel", item.data, true));
            scrollView.Initialize();
        }
    }

    private void OnCallToAction()
    {
        if (!string.IsNullOrEmpty(_callToActionScheme))
        {
            Hub.Instance.URLManager.HandleUrl(_callToActionScheme);
        }
        foreach (EB.Action handler in _callToActionHandlers.ToArray())
        {
            handler();
        }
    }
}
