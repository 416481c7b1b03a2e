/*
 * Builds a horizontal story timeline of chapter and reward panels with a matching segmented
 * scrollbar, and moves between entries by dragging or by tapping scrollbar segments. Init reads
 * the active car's PI once. SetupChapters then fills _timelineObjects and creates one panel and
 * one scrollbar segment per entry, in matching index order, and SetupExpanded fills the race panel
 * from story race data. MoveChapters is the one path that changes the selected entry: it tweens
 * the ChaptersScroller object and, when the tween ends, records _timelineIndex and recolours the
 * segments. CanExpand allows chapter selection only once _timelineIndex sits on a chapter entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceSelect_StoryOld : RaceSelect_CategoryBase
{
    /// <summary>
    /// Layout distances: each chapter panel pushes the next panel right by _chapterSpacing, and
    /// each reward panel pushes it by _rewardSpacing.
    /// </summary>
    public float _chapterSpacing = 900f;
    /// <summary>
    /// Per-step scroll distances that CalculateXOffset adds up. A step touching a reward uses
    /// _rewardScrollOffset, and any other step uses _chapterScrollOffset.
    /// </summary>
    public float _chapterScrollOffset = 900f;
    public float _rewardSpacing = 340f;
    public float _rewardScrollOffset = 620f;
    public float _chapterAnimateTime = 0.5f;    
    /// <summary>
    /// Total scrollbar width, shared between all segments and the _scrollItemSpacing gaps between
    /// them; see CalculateScrollItemSize.
    /// </summary>
    public float _scrollbarTotalLength = 1000f;
    public float _scrollItemSpacing = 5f;

    public GameObject _timelinePrefab;
    public GameObject _scrollPrefab;
    private Color _originalColorStoryLabels;

    private int _requiredPI;
    private int _currentPI;
    private GameObject _chapters;
    private GameObject _scrollbar;
    private Vector3 _chaptersInitPos;
    /// <summary>
    /// Set while a MoveChapters tween runs. Every further move is dropped until the completion
    /// callback clears it.
    /// </summary>
    private bool _animating = false;
    /// <summary>
    /// Starting target that SetupChapters passes to MoveChapters. At -1 that call hits the
    /// negative-index guard, so no entry is selected and the strip stays at its initial position.
    /// </summary>
    private int _activeChapter = -1;
    private int _maxChapters;
    /// <summary>
    /// Index into _timelineObjects of the entry currently centred, or -1 before any move completes.
    /// Drag steps and CanExpand read it.
    /// </summary>
    private int _timelineIndex = -1;

    /// <summary>
    /// Holds one scrollbar segment per timeline entry, at the same index as in _timelineObjects. An
    /// entry is null when the prefab or its component is missing.
    /// </summary>
    private List<RaceSelect_ChapterScrollItem> _chapterScrollItems = new List<RaceSelect_ChapterScrollItem>();
    /// <summary>
    /// Local x of each segment, appended in creation order so that CalculateScrollItemXOffset can
    /// place the next segment after it.
    /// </summary>
    private List<float> _chapterScrollItemXOffsets = new List<float>();
    private List<TimelineObjectInfo> _timelineObjects = new List<TimelineObjectInfo>();
    private EB.Action<int> _onChapterSelectedCb = null;

    public enum TimelineObjectType
    {
        Chapter,
        Reward,
    }

    /// <summary>
    /// Pairs an entry's kind with the panel created for it, which is null when _timelinePrefab is
    /// missing.
    /// </summary>
    private class TimelineObjectInfo
    {
        public TimelineObjectType _type;
        public GameObject _object;
    };

    public override void Init(Window parent, bool isRecommended, int index, EB.Action<int> onSelectedCb, EB.Action<string> onRaceCb, EB.Action<GameObject, Vector2> onDragCb)
    {
        // Only logged. Setup continues, and CreateTimelineItem then returns null for every entry.
        if (_timelinePrefab == null)
        {
            EB.Debug.LogError("missing chapter item prefab");
        }

        // PI is read here once; the race button compares this stored value when clicked.
        _currentPI = GetCurrentPI();
        SetupChapters();
        SetupExpanded();

        _onChapterSelectedCb = onSelectedCb;
        // The base class gets null as its selection callback, so selections reach the caller only
        // through OnChapterClick.
        base.Init(parent, isRecommended, index, null, onRaceCb, onDragCb);
        
        _originalColorStoryLabels = GetWidgetColor(gameObject, "PILabel");
    }

    private int GetCurrentPI()
    {
        // With no record for the active car the PI is 0, so any race with a positive requirement
        // shows the error popup.
        OwnedCarsManager.CarRecord cr = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
        if (cr != null)
        {
            return cr.pi;
        }
        return 0;
    }

    /// <summary>
    /// Centres entry targetIndex by sliding the whole ChaptersScroller left by
    /// CalculateXOffset(targetIndex). With snap set, the tween has zero length instead of
    /// _chapterAnimateTime.
    /// </summary>
    private void MoveChapters(int targetIndex, bool snap)
    {
        // The guards reject the move while a tween runs, while expanded, when the index is outside
        // _timelineObjects, or when it is already current. A rejected move changes no state.
        if (_animating)
        {
            return;
        }
        
        if (_expanded)
        {
            return;
        }
        
        if (targetIndex >= _timelineObjects.Count)
        {
            EB.Debug.LogWarning("correctedIndex >= _timelineObjects.Count");
            return;
        }

        if (targetIndex < 0)
        {
            EB.Debug.LogWarning("correctedIndex < 0");
            return;
        }

        if (targetIndex == _timelineIndex)
        {
            EB.Debug.LogWarning("targetIndex == timelineIndex");
            return;
        }

        // Set before the tween starts and cleared only in its completion callback, so overlapping
        // drags cannot stack tweens.
        _animating = true;

        // The target segment first gets its unselected colour. The completion loop below gives it
        // the selected colour once the tween ends.
        if (targetIndex >= 0 && targetIndex < _chapterScrollItems.Count)
        {
            RaceSelect_ChapterScrollItem scrollItem = _chapterScrollItems[targetIndex];
            if (scrollItem != null)
            {
                scrollItem.UpdateColor(false);
            }
        }
        
        float offsetX = CalculateXOffset(targetIndex);
        float dur = snap ? 0f : _chapterAnimateTime;
        EB.Debug.LogWarning("snap = " + snap + ", dur = " + dur);
        
        // animate to the new background
        Vector3 p = new Vector3(_chaptersInitPos.x - offsetX, _chaptersInitPos.y, _chaptersInitPos.z);

        AnimatePosition.Do(_chapters, EZAnimation.ANIM_MODE.To, p,
            new EZAnimation.Interpolator(EZAnimation.sinusInOut), dur, 0f,
            null, EB.SafeAction.Wrap<EZAnimation>(this, (EZAnimation animation) =>
            {
                // _timelineIndex changes only here, after the tween, so CanExpand and drag steps
                // use the old entry while the strip animates.
                _animating = false;
                _timelineIndex = targetIndex;

                // Only the segment at targetIndex ends up highlighted.
                for (int i = 0; i < _chapterScrollItems.Count; ++i)
                {
                    RaceSelect_ChapterScrollItem scrollItem = _chapterScrollItems[i];
                    if (scrollItem != null)
                    {
                        scrollItem.UpdateColor(i == targetIndex);
                    }
                }
            })
        );
    }

    /// <summary>
    /// Adds one scroll distance per step from entry 0 to targetIndex. Example with defaults and the
    /// order C, C, R, C: step 0 to 1 adds 900, step 1 to 2 (into a reward) adds 620, and step 2 to
    /// 3 (out of it) adds 620. Index 3 therefore gives 2140, which equals that panel's layout x of
    /// 900 + 900 + 340.
    /// </summary>
    private float CalculateXOffset(int targetIndex)
    {
        float offsetX = 0;
        
        for (int i = 0; i < targetIndex; ++i)
        {
            // Stops before i + 1 runs past the end, so an index beyond the list gets the last
            // entry's offset.
            if (i >= _timelineObjects.Count - 1)
            {
                break;
            }
            
            if (_timelineObjects[i + 1]._type == TimelineObjectType.Reward
                || _timelineObjects[i]._type == TimelineObjectType.Reward)
            {
                offsetX += _rewardScrollOffset;
            }
            else
            {
                offsetX += _chapterScrollOffset;
            }
        }
        
        return offsetX;
    }

    /// <summary>
    /// Builds the fixed pattern of one Chapter followed by a (Chapter, Reward) pair for each
    /// further chapter. With _maxChapters at 16 that gives 31 entries, 16 chapters and 15 rewards,
    /// ending on a reward. A value of 1 or less adds only the first chapter.
    /// </summary>
    private void InitTimelineObjectInfo()
    {
        TimelineObjectInfo chapterObject = new TimelineObjectInfo();
        chapterObject._type = TimelineObjectType.Chapter;
        _timelineObjects.Add(chapterObject);
        for (int i = 1; i < _maxChapters; ++i)
        {
            chapterObject = new TimelineObjectInfo();
            chapterObject._type = TimelineObjectType.Chapter;
            _timelineObjects.Add(chapterObject);
            
            TimelineObjectInfo rewardObject = new TimelineObjectInfo();
            rewardObject._type = TimelineObjectType.Reward;
            _timelineObjects.Add(rewardObject);
        }
    }

    private void SetupChapters()
    {
        // Both children are found by exact name. Panels go under ChaptersScroller and segments
        // under Scrollbar.
        _chapters = EB.Util.GetObjectExactMatch(gameObject, "ChaptersScroller");
        _scrollbar = EB.Util.GetObjectExactMatch(gameObject, "Scrollbar");

        // Recorded before any move, so MoveChapters always offsets from this base position.
        _chaptersInitPos = _chapters.transform.localPosition;
        _maxChapters = 16;

        InitTimelineObjectInfo();

        float xCoord = 0f;
        int actualChapterIndex = 0;
        for (int i = 0; i < _timelineObjects.Count; ++i)
        {
            // The panel gets actualChapterIndex before the increment, so it is 0-based. The
            // segment gets it after: 1-based for a chapter, and the preceding chapter's number for
            // a reward. Example: entries C, C, R get panel indices 0, 1, 2 and segment indices 1,
            // 2, 2.
            _timelineObjects[i]._object = CreateTimelineItem(
                _chapters, _timelineObjects[i]._type, actualChapterIndex, i, xCoord);

            switch (_timelineObjects[i]._type)
            {
                case TimelineObjectType.Chapter:
                    ++actualChapterIndex;
                    xCoord += _chapterSpacing;
                    break;
                case TimelineObjectType.Reward:
                    xCoord += _rewardSpacing;
                    break;
                default:
                    Debug.LogError("Timeline object type " + _timelineObjects[i] + " not implemented");
                    break;
            }

            _chapterScrollItems.Add(CreateChapterScrollItem(_scrollbar, actualChapterIndex, i));
        }

        // End caps go on the first and last segments, or on both ends of a lone segment.
        if (_chapterScrollItems.Count > 1)
        {
            _chapterScrollItems[0].ShowCap(true, false);
            _chapterScrollItems[_chapterScrollItems.Count - 1].ShowCap(false, true);
        }
        else if (_chapterScrollItems.Count == 1)
        {
            _chapterScrollItems[0].ShowCap(true, true);
        }

        MoveChapters(_activeChapter, true);
    }

    /// <summary>
    /// Creates one panel under parent at local x. Its scale is reset to one because setting
    /// transform.parent keeps the world scale. The names of the background and label children
    /// depend on the type.
    /// </summary>
    private GameObject CreateTimelineItem(GameObject parent, TimelineObjectType objectType,
        int chapterIndex, int timelineIndex, float xCoord)
    {
        if (_timelinePrefab != null)
        {
            GameObject timelineItem = (GameObject)Instantiate(_timelinePrefab);
            timelineItem.transform.parent = parent.transform;
            timelineItem.transform.localPosition = new Vector3(xCoord, 0f, 0f);
            timelineItem.transform.localScale = Vector3.one;

            // add event handler for background
            GameObject backgroundItem = null;
            switch (objectType)
            {
                case TimelineObjectType.Chapter:
                    backgroundItem = EB.Util.GetObjectExactMatch(timelineItem, "ModeBackground");
                    break;
                case TimelineObjectType.Reward:
                    backgroundItem = EB.Util.GetObjectExactMatch(timelineItem, "rewardBg");
                    break;
            }

            // Each background collider gets the click handler for its type plus OnDrag, so a swipe
            // on any panel steps the timeline.
            GameObject backgroundCollider = EB.Util.FindComponent<BoxCollider>(backgroundItem).gameObject;
            switch (objectType)
            {
                case TimelineObjectType.Chapter:
                    UIEventListener.Get(backgroundCollider).onClick += OnChapterClick;
                    break;
                case TimelineObjectType.Reward:
                    UIEventListener.Get(backgroundCollider).onClick += OnRewardClick;
                    break;
                default:
                    break;
            }

            UIEventListener.Get(backgroundCollider).onDrag += OnDrag;

            // add event handler for chapter label
            GameObject chapterItem = null;
            switch (objectType)
            {
                case TimelineObjectType.Chapter:
                    chapterItem = EB.Util.GetObjectExactMatch(timelineItem, "ChapterItem");
                    break;
                case TimelineObjectType.Reward:
                    chapterItem = EB.Util.GetObjectExactMatch(timelineItem, "ChapterRewardItem");
                    break;
            }
            
            // For both types, the collider of the label's Timeline child is wired to
            // OnChapterTimelineClick.
            GameObject timelineCollider = EB.Util.GetObjectExactMatch(chapterItem, "Timeline");            
            GameObject chapterLabelCollider = EB.Util.FindComponent<BoxCollider>(timelineCollider).gameObject;            
            UIEventListener.Get(chapterLabelCollider).onClick += OnChapterTimelineClick;

            return timelineItem;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// A chapter weighs 2 and a reward 1, and the scrollbar length minus the gaps is shared out by
    /// total weight. Defaults: weight 16*2 + 15 = 47 and room 1000 - 30*5 = 850, so a reward is
    /// about 18.09 wide and a chapter about 36.17. All widths plus gaps add back up to 1000.
    /// </summary>
    private float CalculateScrollItemSize(int timelineIndex)
    {
        float widthScale = 0.0f;
        
        foreach (TimelineObjectInfo item in _timelineObjects)
        {
            switch (item._type)
            {
                case TimelineObjectType.Chapter:
                    widthScale += 2f;
                    break;
                case TimelineObjectType.Reward:
                    widthScale += 1f;
                    break;
                default:
                    Debug.LogError("unhandled timeline object type");
                    break;
            }
        }

        float _scrollItemSpacingX = (_scrollbarTotalLength - ((_timelineObjects.Count - 1) * _scrollItemSpacing));
        // With no entries the weight is 0, and the size is 0 rather than the result of dividing by
        // zero.
        float scrollItemHalfSpacingScale = widthScale > 0 ? (_scrollItemSpacingX / widthScale) : 0;

        // An index past the end gets the single-weight reward width.
        if (timelineIndex < _timelineObjects.Count && _timelineObjects[timelineIndex]._type == TimelineObjectType.Chapter)
        {
            return scrollItemHalfSpacingScale * 2;
        }
        else
        {
            return scrollItemHalfSpacingScale;
        }
    }

    /// <summary>
    /// Puts a segment right after the previous one: that segment's x, plus a gap, plus its width.
    /// The previous x must already be recorded, so segments must be created in index order. Index
    /// 0, or an index ahead of the recorded offsets, gives 0. Defaults give 0, 41.17, 82.34, then
    /// 105.43 for the first reward.
    /// </summary>
    private float CalculateScrollItemXOffset(int index)
    {
        if (index > 0 && index <= _chapterScrollItemXOffsets.Count)
        {
            int prevIndex = index - 1;
            return _chapterScrollItemXOffsets[prevIndex]
                   + _scrollItemSpacing
                   + CalculateScrollItemSize(prevIndex);
        }
        else
        {
            return 0f;
        }
    }
        
    private RaceSelect_ChapterScrollItem CreateChapterScrollItem(GameObject parent, int chapterIndex, int timelineIndex)
    {
        if (_scrollPrefab != null)
        {
            GameObject scrollItem = (GameObject)Instantiate(_scrollPrefab);
            RaceSelect_ChapterScrollItem item = EB.Util.FindComponent<RaceSelect_ChapterScrollItem>(scrollItem);
            float itemWidth = CalculateScrollItemSize(timelineIndex);
            
            scrollItem.transform.parent = parent.transform;
            float x = CalculateScrollItemXOffset(timelineIndex);
            scrollItem.transform.localPosition = new Vector3(x, 0f, 0f);
            scrollItem.transform.localScale = Vector3.one;
            // Appended even when the segment has no RaceSelect_ChapterScrollItem, which keeps the
            // offsets aligned with timeline indices.
            _chapterScrollItemXOffsets.Add(x);

            List<RaceDB.ChapterData> listChapterData = RaceDB.GetChapterData();
            // chapterIndex is 1-based, so element chapterIndex - 1 holds the status, and a reward
            // reads the status of the chapter before it. When the index is out of range Init is
            // skipped, leaving the segment uninitialised and with no selection callback.
            if ((chapterIndex <= listChapterData.Count) && (chapterIndex > 0))
            {
                bool isComplete = (listChapterData[chapterIndex - 1].ChapterStatus == RaceDB.CHAPTER_STATUS.COMPLETE);
                if (item != null)
                {
                    // The index the segment reports goes straight to MoveChapters as a timeline
                    // index, and the move snaps without animation.
                    item.Init(timelineIndex, itemWidth, isComplete, EB.SafeAction.Wrap<int>(this, (int selectedIndex) =>
                    {
                        int correctedIndex = selectedIndex;
                        MoveChapters(correctedIndex, true);
                    })
                    );
                }
            }
            return item;
        }
        else
        {
            Debug.LogError("scroll prefab is null!!!~!");
            return null;
        }
    }

    // Timeline Object Click Functions -- BEGIN
    private void OnChapterTimelineClick(GameObject go)
    {
    }
    
    /// <summary>
    /// Reports this category's _index only when a chapter entry is current and the category is not
    /// expanded. The tapped object is not consulted.
    /// </summary>
    private void OnChapterClick(GameObject go)
    {
        if (CanExpand(go))
        {
            _onChapterSelectedCb.Invoke(_index);
        }
    }

    private void OnRewardClick(GameObject go)
    {
    }

    /// <summary>
    /// Each drag event with more than 10 units of horizontal movement steps one entry. Negative x
    /// moves to the next entry and positive x to the previous one. MoveChapters drops steps that
    /// fall outside the list or arrive during a tween.
    /// </summary>
    private void OnDrag(GameObject go, Vector2 delta)
    {
        if (Mathf.Abs(delta.x) > 10f)
        {
            if (delta.x < 0f)
            {
                MoveChapters(_timelineIndex + 1, false);
            }
            else
            {
                MoveChapters(_timelineIndex - 1, false);
            }
        }
    }
    // Timeline Object Click Functions -- END

    private void SetupExpanded()
    {
        List<string> raceIDs = RaceDB.GetNextAvailableRaceIDList();
        // Every story race in the list rewrites the labels and _requiredPI and replaces the click
        // handler of the same button. The last story race's values are the ones shown and raced.
        foreach (string rID in raceIDs)
        {
            RaceDB.RaceData raceData = RaceDB.GetRaceData(rID);
            if (raceData != null && raceData.RaceCategory == RaceDB.RACE_CATEGORY.STORY)
            {
                SetRaceDifficulty(gameObject, raceData);
                _requiredPI = raceData.PIRequirement;

                GameObject go;

                go = EB.Util.GetObjectExactMatch(gameObject, "Rewards");
                if (go != null)
                {
                    EB.UIUtils.SetLabelContents(go, "SoftCurrencyAmount",
                        EB.Localizer.FormatNumber(raceData.SoftCurrencyWin, true), true);
                    EB.UIUtils.SetLabelContents(go, "UpgradePointsAmount",
                        EB.Localizer.FormatNumber(raceData.UpgradePointsWin, true), true);
                    EB.UIUtils.SetLabelContents(go, "HardCurrencyAmount",
                        EB.Localizer.FormatNumber(raceData.HardCurrency, true), true);

                    AlignUIElements align = EB.Util.FindComponent<AlignUIElements>(go);
                    if (align != null)
                    {
                        align.Reposition();
                    }
                }

                go = EB.Util.GetObjectExactMatch(gameObject, "RaceContainer");
                GameObject raceBtn = EB.Util.FindComponent<BoxCollider>(go).gameObject;
                // raceData is declared inside the loop, so this handler keeps the race from the
                // iteration that assigned it. _requiredPI is read at click time, and a PI equal to
                // the requirement is enough.
                UIEventListener.Get(raceBtn).onClick = (GameObject _go) =>
                {
                    if (_currentPI >= _requiredPI)
                    {
                        StartStoryRace(raceData);
                    }
                    else
                    {
                        ShowErrorPopup();
                    }
                };
            }
        }
    }

    /// <summary>
    /// Starts the race by passing the race ID to the base class's OnRace.
    /// </summary>
    private void StartStoryRace(RaceDB.RaceData raceData)
    {
        WindowManager.WindowInitInfo init = new WindowManager.WindowInitInfo();
        init.sourceName = "RaceSelect_Story";
        OnRace( raceData.RaceID);
    }

    /// <summary>
    /// Builds a popup with no close button and a single OK button, whose body is formatted with
    /// _requiredPI.
    /// </summary>
    private void ShowErrorPopup()
    {
        Generic_Popup.InitInfo UIdata = new Generic_Popup.InitInfo();
        UIdata.title = "ID_UI_RACE_SELECT_ERROR_PI_TITLE";
        UIdata.body = EB.Localizer.Format("ID_UI_RACE_SELECT_ERROR_PI_DESC", _requiredPI);
        UIdata.closeButton = false;
        UIdata.buttonData = new List<Generic_Popup.InitInfo.ButtonData>();

        UIdata.popupOpen = () => {};

        Generic_Popup.InitInfo.ButtonData buttonData = new Generic_Popup.InitInfo.ButtonData();
        buttonData.buttonLabel = "ID_UI_COMMON_OK";

        UIdata.buttonData.Add(buttonData);

        WindowManager.WindowInitInfo wm = new WindowManager.WindowInitInfo();
        wm.sourceName = "RaceSelect_Story";
        wm.data = UIdata;

        // Opens the popup in the Popup layer with an empty completion callback.
        WindowManager.Instance.Open(FastWindowLayer.Popup, "Generic_Popup",
            wm, (WindowManager.WindowInfo windowInfo) => {}, false);
    }

    /// <summary>
    /// Returns true only when the category is not expanded and _timelineIndex points at a chapter
    /// entry. A reward entry or the initial -1 returns false with a warning. The go argument is not
    /// used.
    /// </summary>
    public override bool CanExpand(GameObject go = null)
    {
        if (_expanded)
        {
            return false;
        }

        bool bVal = false;
        if (_timelineIndex < _timelineObjects.Count && _timelineIndex >= 0)
        {
            if (_timelineObjects[_timelineIndex]._type != TimelineObjectType.Chapter)
            {
                Debug.LogWarning("currently don't have a chapter selected");
            }
            else
            {
                bVal = true;
            }
        }
        else
        {
            Debug.LogWarning("out of range. timelineObjects count is " + _timelineObjects.Count);
        }

        return bVal;
    }
}
