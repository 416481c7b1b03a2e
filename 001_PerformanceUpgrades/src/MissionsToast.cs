/*
 * Shows the score of the active tag-multiplier event as a toast and invokes the top
 * recommendation's action when tapped. Show, not Init, reads the recommendation each time,
 * choosing the crew event for CREW missions and the other event otherwise.
 */
using UnityEngine;
using EB.Sparx;
using UserGuide;

public class MissionsToast : Toast
{
    // Fields
    private EventsEvent _event;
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

            // Adding only when no handler exists keeps repeated Init calls during a toaster
            // refresh from registering the click twice.
            if (UIEventListener.Get(collider).onClick == null)
            {
                UIEventListener.Get(collider).onClick += EB.SafeAction.Wrap<GameObject>(this, OnToastClicked);
            }
        }
    }

    public override void UpdateToast()
    {
        // Not much to update here really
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

            if (fastRecommendation.Mission == FastRecommendationData.MissionType.CREW)
            {
                _event = TagMultiplierEvent.GetActiveEvent(true);
            }
            else
            {
                _event = TagMultiplierEvent.GetActiveEvent(false);
            }

            // With no active event of the chosen kind the toast is marked unshowable, though
            // base.Show still receives the caller's show value.
            if (_event != null)
            {
                _guideDisplay.TitleLabel.text = fastRecommendation.TitleString;
                _guideDisplay.DescriptionLabel.text = EB.Localizer.Format("ID_UI_POINTS_VALUE", _event.Report.Score);

                _canShow = true;
            }
            else
            {
                _canShow = false;
            }
        }

        base.Show(show, forceImmediate, OnShowCb);
    }

    private void OnToastClicked(GameObject obj)
    {
        // Unlike GachaToast, this click is not gated by _buttonEnabled, only by having a
        // recommendation.
        if (_currentRecommendation != null)
        {
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
            _currentRecommendation.InvokeAction();
        }
    }
}
