/*
 * Shows a scrolling list of every user title and reports the player's choice through a close
 * callback. Setup must run first: it builds one row-data entry per title from UserTitleManager and
 * gives it to the DynamicScrollView. It also wires the fader to close with null. As pooled rows
 * are filled, HandleDataAssignment binds each to ClickHandler, which asks the manager to set the
 * title and then closes with it. The _closing flag keeps the callback to a single call across
 * these paths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EB.Sparx;

public class TitleSelector : MonoBehaviour
{
	private DynamicScrollView   					_dynamicScrollView;
    private UIPanel                                 _scrollViewPanel;
    /// <summary>
    /// Maps each pooled row object to its TitleSelectorItem, so the component lookup runs once per
    /// object and not on every reassignment.
    /// </summary>
    private Dictionary<GameObject, TitleSelectorItem> _cache;
    private EB.Action<UserTitle>                    _closePanel;
    /// <summary>
    /// Set before _closePanel is called, so a fader tap, a click or an error dismissal can close at
    /// most once per Setup.
    /// </summary>
    private bool                                    _closing;


    public void Setup(EB.Action<UserTitle> closePanel)
    {
        _closing = false;
        var theGo = EB.Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(theGo);
        _scrollViewPanel = EB.Util.FindComponent<UIPanel>(theGo);
        _closePanel = closePanel;
        _cache = new Dictionary<GameObject, TitleSelectorItem>();

        // The data and the assignment callback must be in place before Initialize builds the rows.
        _dynamicScrollView.itemData = GetItemData();
        _dynamicScrollView.assignItemData   = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDataAssignment);
        _dynamicScrollView.Initialize();

        var fader = EB.Util.GetObjectExactMatch(gameObject, "Fader");
        var boxCollider = EB.Util.FindComponent<BoxCollider>(fader);
        var collGO = boxCollider.gameObject; 
        UIEventListener.Get(collGO).onClick += delegate(GameObject go)
        {
            CloseSelector();
        };
    }

    public void CloseSelector()
    {
        if (_closePanel != null && !_closing)
        {
            _closing = true;
            // A null title tells the caller that nothing was selected.
            _closePanel(null);
        }
    }

    private List<TitleSelectorItem.ItemData> GetItemData()
    {
        var theData = new List<TitleSelectorItem.ItemData>();
        UserTitleManager manager = UserTitleManager.Instance;
        var titles = manager.Titles;
        for (int i = 0; i < titles.Count; ++i)
        {
            var theTitle = titles[i];
            // Every entry starts with IsNew false, so no new banner is shown from this list.
            theData.Add(new TitleSelectorItem.ItemData(theTitle, false));
        }

        return theData;
    }

    private void HandleDataAssignment(GameObjectItemPool.Item item)
    {
        TitleSelectorItem selectorItem = null;
        if (_cache.ContainsKey(item.gameObject))
        {
            selectorItem = _cache[item.gameObject];
        }
        else
        {
            selectorItem = EB.Util.FindComponent<TitleSelectorItem>(item.gameObject);
            _cache[item.gameObject] = selectorItem;
        }

        var itemData = item.data as TitleSelectorItem.ItemData;
        selectorItem.SetData(itemData, EB.SafeAction.Wrap<UserTitle>(this, ClickHandler));
        _scrollViewPanel.singleFrameUpdate = true;
    }


    private void ClickHandler(UserTitle title)
    {
        if (title != null)
        {
            UserTitleManager.Instance.SetLocalTitle(title.id, EB.SafeAction.Wrap<string, UserTitle>(this, delegate (string error, UserTitle newTitle)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    // On failure the error is shown first, and the panel still closes with the
                    // clicked title once that error window reports back.
                    WindowManager.Instance.ShowError(error, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate (WindowManager.WindowInfo winInfo)
                      {
                          if (_closePanel != null && !_closing)
                          {
                              _closing = true;
                              _closePanel(title);
                          }
                      }));
                }
                else if (_closePanel != null && !_closing)
                {
                    _closing = true;
                    _closePanel(title);
                }
            }));
        }
    }
}
