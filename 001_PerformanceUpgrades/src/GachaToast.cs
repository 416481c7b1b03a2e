/*
 * Turns the top gacha recommendation into a toast. Init resolves the recommended gacha set to one
 * box, sets the title and shows one of four textures; UpdateToast then counts down that box's free
 * timer each frame. A STASH recommendation needs no box. When the timer reaches zero after a
 * positive reading, OnToastChanged fires, which Toaster_Overlay wires to RefreshToaster so the
 * whole toaster is rebuilt.
 */
using EB.Sparx;
using System;
using UnityEngine;
using UserGuide;

public class GachaToast : Toast
{
    // Fields
    private GachaBox _gachaBox;
    private GachaRecommendationData _gachaRecommendationData;

    private GameObject _dailyTexture;               // Daily
    private GameObject _stashTexture;               // View
    private GameObject _storyTexture;               // Story
    private GameObject _specialTexture;             // Special

    /// <summary>
    /// -1 never equals a real reading, so the first UpdateToast always writes the label. Because -1
    /// is not above zero, a box that is already free on the first tick does not fire
    /// OnToastChanged.
    /// </summary>
    private int _lastFreeSecondsRemaining = -1;

    // Methods
    public override void Init()
    {
        base.Init();

        _dailyTexture = EB.Util.GetObjectExactMatch(gameObject, "DailyTexture");
        _stashTexture = EB.Util.GetObjectExactMatch(gameObject, "StashTexture");
        _storyTexture = EB.Util.GetObjectExactMatch(gameObject, "StoryPrizeTexture");
        _specialTexture = EB.Util.GetObjectExactMatch(gameObject, "SpecialTexture");

        // Cleared so an Init after a refresh cannot keep the box from an earlier recommendation,
        // also when there is no recommendation now.
        _gachaBox = null;
        _gachaRecommendationData = null;
        if (_currentRecommendation != null)
        {
            // STASH has no case in InitGachaBox, so it returns with the data set and the box null,
            // which routes it to the else-if branch below. A missing set or an empty box list also
            // leaves the box null, making other types unshowable.
            InitGachaBox();
        }

        if (_gachaBox != null)
        {
            GameObject collider = EB.Util.FindComponent<BoxCollider>(gameObject).gameObject;
            // Assigning with = replaces any earlier handler, so the repeated Init calls made by
            // Toaster_Overlay's refresh do not stack click handlers.
            UIEventListener.Get(collider).onClick = ButtonClicked;

            if (_gachaRecommendationData.gachaType != GachaRecommendationData.GachaType.SPECIAL)
            {
                _guideDisplay.TitleLabel.text = _gachaBox.DisplayName;
            }
            else
            {
                _guideDisplay.TitleLabel.text = _gachaBox.DisplayName + " " + _gachaBox.BannerText;
            }

            _canShow = true;

            SetTexture();
        }
        else if (_gachaRecommendationData != null && _gachaRecommendationData.gachaType == GachaRecommendationData.GachaType.STASH)
        {
            GameObject collider = EB.Util.FindComponent<BoxCollider>(gameObject).gameObject;
            UIEventListener.Get(collider).onClick = ButtonClicked;

            _guideDisplay.TitleLabel.text = "ID_UI_ANNOUNCEMENT_STASH";

            _canShow = true;

            SetTexture();
        }
        else
        {
            _canShow = false;
        }
    }

    public override void UpdateToast()
    {
        if (_gachaBox != null && _gachaBox.FreeSecondsRemaining != _lastFreeSecondsRemaining)
        {
            // Example: readings 2, 1, 0 show the formatted 2 and then 1. At 0 the claim text
            // replaces the timer, and since the stored 1 is above zero OnToastChanged fires once;
            // storing 0 keeps it from firing again.
            if (_gachaBox.FreeSecondsRemaining <= 0)
            {
                _guideDisplay.DescriptionLabel.text = "ID_UI_COMMON_CLAIM";

                if (_lastFreeSecondsRemaining > 0 && OnToastChanged != null)
                {
                    OnToastChanged();
                }
                _lastFreeSecondsRemaining = 0;
            }
            else
            {
                _lastFreeSecondsRemaining = _gachaBox.FreeSecondsRemaining;
                _guideDisplay.DescriptionLabel.text = FastUtils.FormatTime(_gachaBox.FreeSecondsRemaining, true, true);
            }
        }
    }

    private void InitGachaBox()
    {
        _gachaRecommendationData = _currentRecommendation.RecommendationData as GachaRecommendationData;
        if (_gachaRecommendationData != null)
        {
            GachaSet gachaSet = EB.Sparx.Hub.Instance.GachaManager.GetGachaSet(_gachaRecommendationData.GachaSetName);

            // Set before the set lookup, so a recommendation whose set or boxes are missing still
            // leaves this text; SPECIAL overrides it below with the localized string in upper
            // case.
            _guideDisplay.DescriptionLabel.text = "ID_UI_COMMON_CLAIM";

            if (gachaSet != null)
            {
                if (gachaSet.Boxes == null || gachaSet.Boxes.Count <= 0)
                {
                    return;
                }
                switch (_gachaRecommendationData.gachaType)
                {
                    case GachaRecommendationData.GachaType.DAILY:
                        // DAILY takes the box Find matches with IsFreeBox; SPECIAL and STORY take
                        // the first box, which the Count check above guarantees exists.
                        _gachaBox = gachaSet.Boxes.Find(box => box.IsFreeBox);
                        break;
                    case GachaRecommendationData.GachaType.SPECIAL:
                        _guideDisplay.DescriptionLabel.text = EB.Localizer.GetString("ID_UI_GET_IT_NOW").ToUpper();
                        _gachaBox = gachaSet.Boxes[0];
                        break;
                    case GachaRecommendationData.GachaType.STORY:
                        _gachaBox = gachaSet.Boxes[0];
                        break;
                }
            }
        }
    }

    private void SetTexture()
    {
        // All four are hidden first so at most one is active, even after a refresh changes the
        // recommendation type.
        _dailyTexture.SetActive(false);
        _stashTexture.SetActive(false);
        _storyTexture.SetActive(false);
        _specialTexture.SetActive(false);

        switch (_gachaRecommendationData.gachaType)
        {
            case GachaRecommendationData.GachaType.STASH:
                _stashTexture.SetActive(true);
                break;
            case GachaRecommendationData.GachaType.DAILY:
                _dailyTexture.SetActive(true);
                break;
            case GachaRecommendationData.GachaType.STORY:
                _storyTexture.SetActive(true);
                break;
            case GachaRecommendationData.GachaType.SPECIAL:
                if (_gachaBox != null)
                {
                    _specialTexture.SetActive(true);
                    UIScalingTextureRef texture = EB.Util.FindComponent<UIScalingTextureRef>(_specialTexture);

                    if (texture != null && _gachaBox.BoxFeaturedPrizes.Count > 0)
                    {
                        // Only the first comma-separated field of the prize Data is used: Data
                        // "X,Y" gives "X", which AddCarNamePrefix turns into the name looked up in
                        // CarDB.
                        string[] gachaPrizeData = _gachaBox.BoxFeaturedPrizes[0].Data.Split(',');

                        string carName = CarDB.AddCarNamePrefix(gachaPrizeData[0]);
                        CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(carName);

                        if (carMetaData == null)
                        {
                            EB.Debug.LogError("FeaturedPrizeDisplay: Could not find car in database: '{0}'", carName);
                            // The break leaves the switch with the special texture active and its
                            // base path unchanged.
                            break;
                        }

                        string textureFolder = carMetaData.thumbnailBasePath;
                        texture.baseTexturePath = textureFolder;
                    }
                }
                break;
        }
    }

    private void ButtonClicked(GameObject go)
    {
        // _buttonEnabled comes from Toaster_Overlay.SetEnabled through SetButtonEnabled, so clicks
        // do nothing while the overlay is disabled for the current screen.
        if (_buttonEnabled)
        {
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
            _currentRecommendation.InvokeAction();
        }
    }
}
