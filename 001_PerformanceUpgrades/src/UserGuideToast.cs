/*
 * Shows the top user-guide recommendation as a toast whose description depends on its race
 * category. It can be a live countdown to the displayed ladder event's end, the next available
 * story race's description, or the recommendation's own text. Show fills the labels and records
 * any end time, and UpdateToast rewrites the countdown whenever the remaining seconds change.
 */
using UnityEngine;
using EB.Sparx;
using UserGuide;

public class UserGuideToast : Toast
{
    // Fields
    private int _raceEndTime = 0;
    private int _lastShownTime = 0;

    private int _currentRecommendationIndex = 0;

    private UILabel _titleLabel;
    private UILabel _descLabel;

    // Methods
    public override void Init()
    {
        base.Init();

        // add action to listeners
        BoxCollider coll = EB.Util.FindComponent<BoxCollider>(gameObject);
        if (coll != null)
        {
            GameObject collider = coll.gameObject;

            if (UIEventListener.Get(collider).onClick == null)
            {
                // Added only when no handler is set, so the Init calls repeated by toaster
                // refreshes do not register the click twice.
                UIEventListener.Get(collider).onClick += OnToastClicked;
            }
        }
    }

    public override void UpdateToast()
    {
        if (_raceEndTime > 0)
        {
            // Example: an end time of 1000 with EB.Time.Now at 940 gives 60, and the label is
            // rewritten only when that differs from the last value shown.
            int secsLeft = _raceEndTime - EB.Time.Now;

            if (secsLeft != _lastShownTime)
            {
                _lastShownTime = secsLeft;
                _guideDisplay.DescriptionLabel.text = EB.Localizer.FormatTime(secsLeft, showHours: true, forceAlwaysInDays: true);
            }
        }
    }

    public override void Show(bool show, bool forceImmediate, EB.Action OnShowCb)
    {
        if (_currentRecommendation == null)
        {
            show = false;
            _canShow = false;
        }
        else
        {
            FastRecommendationData fastRecommendation = _currentRecommendation.RecommendationData as FastRecommendationData;

            _guideDisplay.TitleLabel.text = fastRecommendation.TitleString;
            // Reset first so that only a LADDER recommendation keeps a countdown running in
            // UpdateToast.
            _raceEndTime = 0;

            switch (fastRecommendation.RaceCategory)
            {
                case RaceDB.RACE_CATEGORY.LADDER:
                    {
                        EliteEvent elite = RankedRacesManager.Instance.GetDisplayingEliteEvent();
                        _raceEndTime = elite.End;
                        _guideDisplay.DescriptionLabel.text = EB.Localizer.FormatTime(_raceEndTime - EB.Time.Now, showHours: true, forceAlwaysInDays: true);
                    }
                    break;

                case RaceDB.RACE_CATEGORY.STORY:
                    {
                        System.Collections.Generic.List<string> races = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.STORY);
                        // If no story race is available or its data is missing, the label keeps
                        // whatever text it already had, and only the empty-text fallback below can
                        // replace it.
                        if (races != null && races.Count > 0)
                        {
                            RaceDB.RaceData raceData = RaceDB.GetRaceData(races[0]);
                            if (raceData != null)
                            {
                                _raceEndTime = 0;
                                _guideDisplay.DescriptionLabel.text = raceData.Description;
                            }
                        }
                    }
                    break;

                default:
                    _guideDisplay.DescriptionLabel.text = fastRecommendation.DescString;
                    break;
            }


            if (string.IsNullOrEmpty(_guideDisplay.DescriptionLabel.text))
            {
                _guideDisplay.DescriptionLabel.text = fastRecommendation.DescString;
            }

            // Any non-null recommendation makes the toast showable, whatever its category.
            _canShow = true;
        }

        base.Show(show, forceImmediate, OnShowCb);
    }

    private void OnToastClicked(GameObject go)
    {
        if (_currentRecommendation != null)
        {
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
            _currentRecommendation.InvokeAction();
        }
    }
}
