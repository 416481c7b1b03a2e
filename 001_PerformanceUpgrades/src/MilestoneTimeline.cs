using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of milestones (the MilestoneTimelineItem slots below it, filled in order, unused ones
/// hidden) with a progress bar along them. The bar is full up to the last milestone reached and
/// fills the way to the next in proportion; set up without jumpToCurrent it shows the previous
/// value until PlayTransitions runs it up to the current one. Once complete the row can give way
/// to the "Complete" view.
/// </summary>
public class MilestoneTimeline : MonoBehaviour
{
    public float FillSeconds = 1f;

    private readonly List<MilestoneTimelineItem.ItemData> _items = new List<MilestoneTimelineItem.ItemData>();
    private MilestoneTimelineItem[] _slots = new MilestoneTimelineItem[0];
    private int _lastReached;
    private int _next;
    private int _shown;
    private int _current;

    /// <param name="previous">The value shown before PlayTransitions.</param>
    /// <param name="lastReached">The value of the last milestone reached.</param>
    /// <param name="current">The player's value now.</param>
    /// <param name="next">The value of the next milestone to reach (0 when all are reached).</param>
    /// <param name="scrollToEnd">The items run to the last milestone, so no "more" mark follows them.</param>
    public void SetupTimeline(int previous, int lastReached, int current, int next, List<MilestoneTimelineItem.ItemData> items,
        bool scrollToEnd, EB.Action onSetupComplete, bool jumpToCurrent = false)
    {
        _items.Clear();
        _items.AddRange(items);
        _lastReached = lastReached;
        _next = next;
        _current = current;
        _shown = jumpToCurrent ? current : previous;

        _slots = EB.Util.FindAllComponents<MilestoneTimelineItem>(gameObject);
        for (int i = 0; i < _slots.Length; ++i)
        {
            bool used = i < _items.Count;
            _slots[i].gameObject.SetActive(used);
            if (used)
            {
                _slots[i].SetData(_items[i]);
                _slots[i].SetReached(_items[i].Reached && _items[i].Milestone <= _shown);
            }
        }
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "More"), !scrollToEnd);
        ShowProgress();

        if (onSetupComplete != null)
        {
            onSetupComplete();
        }
    }

    /// <summary>Runs the bar from the previous value up to the current one, then calls back.</summary>
    public void PlayTransitions(EB.Action onComplete)
    {
        StartCoroutine(Fill(onComplete));
    }

    /// <summary>Whether the player has reached the last milestone of the row.</summary>
    public bool IsComplete()
    {
        return _items.Count > 0 && _items[_items.Count - 1].Reached;
    }

    public void SetComplete(bool complete)
    {
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Complete"), complete);
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Items"), !complete);
    }

    private IEnumerator Fill(EB.Action onComplete)
    {
        int from = _shown;
        float elapsed = 0f;
        while (_shown != _current)
        {
            elapsed += Time.unscaledDeltaTime;
            _shown = FillSeconds > 0f ? Mathf.RoundToInt(Mathf.Lerp(from, _current, elapsed / FillSeconds)) : _current;
            for (int i = 0; i < _slots.Length && i < _items.Count; ++i)
            {
                _slots[i].SetReached(_items[i].Reached && _items[i].Milestone <= _shown);
            }
            ShowProgress();
            yield return null;
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private void ShowProgress()
    {
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", _shown, true);

        UISprite bar = EB.Util.FindComponentUnder<UISprite>(gameObject, "ProgressFill");
        if (bar == null || _items.Count == 0)
        {
            return;
        }
        // Whole steps for the milestones passed, and the share of the way from the last one reached
        // to the next; e.g. 2 of 4 passed and halfway to the third fills 2.5 / 4.
        int passed = 0;
        while (passed < _items.Count && _items[passed].Milestone <= _shown)
        {
            ++passed;
        }
        float part = _next > _lastReached ? Mathf.Clamp01((float)(_shown - _lastReached) / (_next - _lastReached)) : 0f;
        bar.fillAmount = Mathf.Clamp01((passed + (passed < _items.Count ? part : 0f)) / _items.Count);
    }
}
