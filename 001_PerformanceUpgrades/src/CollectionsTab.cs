/*
 * Drives the collections tab: it counts stickers to fill a badge, plays an entry animation and
 * replays an Intro animation on a timer. Activate sets the badge and starts the PlayCollections
 * coroutine. OnReEntry snaps the transitions to their end before calling Activate. The collider on
 * CollectionsTabInputHandler stays off until the entry animation finishes, and again whenever this
 * object is disabled.
 */
using EB;
using EB.Sparx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectionsTab : MonoBehaviour
{
    private UITransition _collectionsTransition;

    private CollectionsTabInputHandler _colTabInputHandler;
    private GameObject _badgeObject;
    private UILabel _badgeLabel;



    /// <summary>
    /// Seconds between replays of the Intro transition.
    /// </summary>
    public float collectionAnimationTimer = 10.0f;

    void Awake()
    {
        _colTabInputHandler = Util.FindComponent<CollectionsTabInputHandler>(gameObject);
        _collectionsTransition = Util.FindComponent<UITransition>(gameObject);

        _colTabInputHandler.SetEnabledCollider(false);
        _badgeObject = Util.GetObjectExactMatch(gameObject, "TokenCountBackground");
        _badgeLabel = Util.GetObjectExactMatch(gameObject, "TokenCountLabel").GetComponent<UILabel>();
    }

    public void OnReEntry()
    {
        _collectionsTransition.GetTransition("IN").JumpToEnd();
        _collectionsTransition.GetTransition("Intro").JumpToEnd();
        _collectionsTransition.GetTransition("FeaturePopup").JumpToEnd();
        _colTabInputHandler.SetEnabledCollider(true);
        Activate(true);
    }

    public void Activate(bool reEnteredScreen)
    {       
        // When any set is bought and not used, the badge shows the claim text and counting stops
        // there. Otherwise it shows owned stickers minus the summed TotalSeenStickers values: 20
        // owned and 15 from the sets gives 5.
        bool isThereASetComplete = false;
        List<GameStoreItem> stickers = StickerUtils.GetStickerSets();

        int purchaseableStickers = 0;
        int unseenStickers = 0;
        int ownedStickers = StickerUtils.GetTotalOwnedStickers();

        foreach (GameStoreItem set in stickers)
        {
            if (StickerUtils.IsStickerSetBoughtAndNotUsed(set))
            {
                isThereASetComplete = true;
                break;
            }
            else
            {
                unseenStickers += StickerUtils.TotalSeenStickers(set);
            }
        }

        if (isThereASetComplete)
        {
            _badgeLabel.text = "ID_UI_COMMON_CLAIM";
        }
        else
        {
            unseenStickers = ownedStickers - unseenStickers - purchaseableStickers;
            _badgeLabel.text = unseenStickers.ToString();
        }

        TutorialManager.Tutorial current = TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
        // The badge is hidden while a sequential tutorial is running.
        if ((unseenStickers > 0 || isThereASetComplete) )
        {
            if (current == null)
            {
                NGUITools.SetActive(_badgeObject, true);
            }
            else
            {
                NGUITools.SetActive(_badgeObject, false);
            }
        }
        else
        {

            NGUITools.SetActive(_badgeObject, false);
        }
        

        // reEnteredScreen lets a re-entry skip the IN animation and go straight to the timed loop.
        StartCoroutine("PlayCollections", reEnteredScreen);
    }

	/// <summary>
	/// Loops until stopped. Unity ends the coroutine when this GameObject is deactivated or
	/// destroyed.
	/// </summary>
	IEnumerator PlayCollections(bool reEnteredScreen)
	{
        if (!reEnteredScreen)
        {
            _collectionsTransition.PlayTransitionByName("IN", SafeAction.Wrap(this, () =>
            {

                EB.Sequence.Component.Activate((GameObject)null, "OnCollectionsAnimateComplete", typeof(SequenceEvent_GameEvent));
                // The press offset is turned on only if the input handler was left enabled.
                if (_colTabInputHandler.isButtonEnabled)
                {
                    _colTabInputHandler.SetEnabledOffset(true);
                }

                _colTabInputHandler.SetEnabledCollider(true);

                _collectionsTransition.PlayTransitionByName("Intro", SafeAction.Wrap(this, () =>
                {
                }));            
            }));
        }

        for(;;)
        {            
            yield return new WaitForSeconds(collectionAnimationTimer);
			_collectionsTransition.PlayTransitionByName("Intro", SafeAction.Wrap(this, () =>
                {                  
                }));
        }
	}

    private void OnDisable()
    {
        if(_colTabInputHandler != null)
        {
            _colTabInputHandler.SetEnabledCollider(false);
        }
    }
}
