/*
 * Keeps a horizontal row of title items laid out as a breadcrumb trail: pushing adds the next
 * title, and popping or clicking an earlier title walks back. Initialize must run first, because
 * it creates the fixed pool of items, spaced ItemSpacing apart and all inactive. Push and Pop each
 * run a coroutine that waits on item animation callbacks. Each one moves _topActiveIndex only
 * after the outgoing item's OUT ends and before the incoming item's IN begins. _topActiveIndex is
 * the one shared state, where -1 means nothing is shown, and each running coroutine reads and
 * changes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisualUpgradeTitleController : MonoBehaviour
{
    public UnityEngine.GameObject TitleItemPrefab;
    public int ItemSpacing = 50;
    public bool AllowItemClicks = true;
    public EB.Action<int> OnBackupClicked;
    private List<VisualUpgradeTitleItem> _titleItems;

    /// <summary>
    /// Index of the newest shown item, or -1 when none is shown; DoPush never moves it past the
    /// last pooled item.
    /// </summary>
    private int _topActiveIndex = -1;

    public void Initialize(int maxItems)
    {
        _titleItems = new List<VisualUpgradeTitleItem>(maxItems);
        for (var i = 0; i < maxItems; ++i)
        {
            GameObject title = NGUITools.AddChild(this.gameObject, TitleItemPrefab);
            // Item i sits at x = i * ItemSpacing, so with the default of 50 the third item (i = 2)
            // is at x = 100.
            title.transform.localPosition = new Vector3(i * ItemSpacing, 0);
            var item = EB.Util.FindComponent<VisualUpgradeTitleItem>(title);
            _titleItems.Add(item);
            item.transform.gameObject.SetActive(false);
            // The copy is needed because all iterations of a for loop share one variable;
            // capturing i directly would make every click report maxItems.
            int clickedIdx = i;
            item.OnItemClicked = EB.SafeAction.Wrap(this, delegate() {this.OnTitleItemClicked(clickedIdx);}); 
        }
    }

    public void Push(string iconPath, string text, EB.Action completeCallback)
    {
        StartCoroutine(DoPush(iconPath, text, completeCallback));
    }

    public int GetActiveItemCount()
    {
        // Counts the items up to and including the top, e.g. 0 right after Initialize and 3 when
        // the top index is 2.
        return _topActiveIndex + 1;
    }

    private void OnTitleItemClicked(int clickedIndex)
    {
        // We can only click upon items that come before our active index.  In this
        // case, we can back them all up to the item that was clicked on.
        if (AllowItemClicks && clickedIndex < _topActiveIndex)
        {
            // Worked case: top 3 and clicked 1 give 2; DoPop then hides items 3 and 2 and brings
            // item 1 back in as the top.
            int indexDiff = _topActiveIndex - clickedIndex;
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
            StartCoroutine(DoPop(indexDiff));

            if (OnBackupClicked != null)
            {
                // Listeners get the number of levels removed, raised as the pop starts rather than
                // when it ends.
                OnBackupClicked(indexDiff);
            }
        }
    }


    public void Pop(EB.Action completeCallback)
    {
        StartCoroutine(DoPop(1, completeCallback));
    }

    private void ShowItem(VisualUpgradeTitleItem item, EB.Action callback = null)
    {
        item.gameObject.SetActive(true);
        item.Animate("SHOW", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, callback));
    }

    private void HideItem(VisualUpgradeTitleItem item, EB.Action callback = null)
    {
        // The object is deactivated only once HIDE finishes, so the animation stays visible until
        // then.
        item.Animate("HIDE", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () => 
        {
            item.gameObject.SetActive(false);
            if(callback != null) callback();
        }));
    }

    private IEnumerator DoPop(int decrementCount = 1, EB.Action completeCallback = null)
    {
        var currentTopItem = this.GetCurrentTopItem();
        var doneAnimatingCurrentTopItem = false;
        if (currentTopItem != null)
        {
            currentTopItem.Animate("OUT", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
            {
                doneAnimatingCurrentTopItem = true;
                HideItem(currentTopItem);
            }));
        }
        else
        {
            doneAnimatingCurrentTopItem = true;
        }

        // The index is not touched until OUT finishes, so during that animation GetActiveItemCount
        // still counts the outgoing item.
        while (!doneAnimatingCurrentTopItem)
        {
            yield return null;
        }

        // Levels beyond the first are dropped without an OUT: each one moves the index down and
        // HIDEs that item straight away.
        for(int i = 0; i < decrementCount-1; i++)
        {
            _topActiveIndex--;
            currentTopItem = this.GetCurrentTopItem();
            HideItem(currentTopItem);
        }

        var doneAnimatingNewTopItem = true;
        // The last step lowers the index once more and plays IN on the new top; popping the only
        // item (index 0) ends at -1 with nothing to animate, and popping an empty row changes
        // nothing.
        if (_topActiveIndex >= 0)
        {
            _topActiveIndex--;
            currentTopItem = this.GetCurrentTopItem();
            if (currentTopItem != null)
            {
                doneAnimatingNewTopItem = false;
                currentTopItem.Animate("IN", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
                {
                    doneAnimatingNewTopItem = true;
                }));
            }
        }

        while (!doneAnimatingNewTopItem)
        {
            yield return null;
        }

        if (completeCallback != null)
        {
            completeCallback();
        }
    }

    /**
     * Steps:
     * 1.  Out the current Title (unless this is the first one)
     * 2.  Load the thumbnail first, and the in the text after the thumbnail animates in
     * 3.  Add this title to our "titles" list.
     */
    private IEnumerator DoPush(string iconPath, string text, EB.Action completeCallback)
    {
        var currentTopItem = this.GetCurrentTopItem();
        var doneAnimatingCurrentTopItem = false;
        // Only an active top gets OUT, and it stays shown after OUT, which keeps it in the trail
        // behind the new title.
        if (currentTopItem != null && currentTopItem.gameObject.activeSelf)
        {
            currentTopItem.Animate("OUT", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
            {
                doneAnimatingCurrentTopItem = true;
            }));
        }
        else
        {
            doneAnimatingCurrentTopItem = true;
        }

        while (!doneAnimatingCurrentTopItem)
        {
            yield return null;
        }

        var doneAnimatingNewTopItem = false;
        // The pool size is fixed by Initialize; a push past it logs an error, leaves the index
        // unchanged and still calls completeCallback.
        if ((_topActiveIndex + 1) < _titleItems.Count)
        {
            _topActiveIndex++;
            currentTopItem = this.GetCurrentTopItem();
            currentTopItem.gameObject.SetActive(true);
            // The title is set before SHOW so that the item's size and transition widths already
            // match the new text.
            currentTopItem.SetTitle(iconPath, text);

            var showAnimationDone = false;
            ShowItem(currentTopItem, EB.SafeAction.Wrap(this, () =>
            {
                showAnimationDone = true;
            }));

            while (!showAnimationDone)
            {
                yield return null;
            }


            // IN starts only after SHOW has reported done, so the two animations play in sequence.
            currentTopItem.Animate("IN", BlockingUiAction.Wrap(this, FastBlockerFlag.Transitions, () =>
            {
                doneAnimatingNewTopItem = true;
            }));
        }
        else
        {
            EB.Debug.LogError("Too many pushes! ({0}/{1})", _topActiveIndex, _titleItems.Count);
            doneAnimatingNewTopItem = true;
        }

        while (!doneAnimatingNewTopItem)
        {
            yield return null;
        }

        if (completeCallback != null)
        {
            completeCallback();
        }
    }

    private VisualUpgradeTitleItem GetCurrentTopItem()
    {
        // Returns null for any index outside 0..Count-1, which covers the empty state -1.
        if (_topActiveIndex >= 0 && _topActiveIndex < _titleItems.Count)
        {
            return _titleItems[_topActiveIndex];
        }
        return null;
    }
}
