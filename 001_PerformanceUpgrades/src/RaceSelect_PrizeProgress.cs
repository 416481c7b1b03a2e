using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// A challenge race's prize tokens on their way to opening its prize box: one slot ("Token0",
/// "Token1" …) a token, filled for the tokens held. With every slot full the tokens are spent on
/// the box, one opening each, and the prizes shown. A token just won can be shown coming in:
/// Init leaves it out and Refresh adds it with the "TokenAdded" transition.
/// </summary>
public class RaceSelect_PrizeProgress : MonoBehaviour
{
    private const string kTokenAddedTransition = "TokenAdded";

    private bool _marksChallengeTransition;

    /// <param name="showNewToken">The count holds a token just won, still to be shown coming in.</param>
    /// <param name="marksChallengeTransition">Showing it is the race select screen's challenge transition, which then counts as played.</param>
    public void Init(int tokenCount, bool showNewToken, bool marksChallengeTransition)
    {
        _marksChallengeTransition = marksChallengeTransition;
        ShowTokens(showNewToken ? Mathf.Max(0, tokenCount - 1) : tokenCount);
    }

    public void Refresh(int tokenCount, EB.Action onComplete)
    {
        ShowTokens(tokenCount);
        UITransition transitions = EB.Util.FindComponent<UITransition>(gameObject);
        EB.Action done = EB.SafeAction.Wrap(this, () =>
        {
            if (_marksChallengeTransition)
            {
                Profile.Instance.PlayedChallengeTransition = true;
            }
            if (onComplete != null)
            {
                onComplete();
            }
        });
        if (transitions != null)
        {
            transitions.PlayTransitionByName(kTokenAddedTransition, done);
        }
        else
        {
            done();
        }
    }

    public bool CanDoGachaSpin(string token, string boxName)
    {
        return Box(token, boxName) != null && Hub.Instance.GachaManager.GetTokenCount(token) >= TokensPerSpin;
    }

    /// <summary>Opens the box when the slots are full and shows the prizes; onComplete runs either way.</summary>
    public void CheckForGachaSpin(string token, string boxName, EB.Action onComplete)
    {
        GachaBox box = Box(token, boxName);
        if (box == null || Hub.Instance.GachaManager.GetTokenCount(token) < TokensPerSpin)
        {
            onComplete();
            return;
        }

        Hub.Instance.GachaManager.PickFromBox(box, "token", TokensPerSpin, BlockingUiAction.Wrap<string, GachaPickResult>(this, FastBlockerFlag.ServerTransaction, (error, result) =>
        {
            ShowTokens(Hub.Instance.GachaManager.GetTokenCount(token));
            if (!string.IsNullOrEmpty(error))
            {
                WindowManager.Instance.ShowError(FastUtils.LocalizeServerError(error));
                onComplete();
                return;
            }
            List<List<RedeemerItem>> prizes = new List<List<RedeemerItem>>();
            prizes.Add(result.Items);
            WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
            initInfo.data = new SecondaryReward_Popup.InitInfo(prizes, SecondaryReward_Popup.RewardType.GrindRaceReward);
            WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", initInfo, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, closed => onComplete()));
        }));
    }

    /// <summary>A spin takes as many tokens as there are slots.</summary>
    private int TokensPerSpin
    {
        get { return Mathf.Max(1, Slots().Count); }
    }

    private GachaBox Box(string token, string boxName)
    {
        GachaBox box = string.IsNullOrEmpty(token) ? null : Hub.Instance.GachaManager.GetBoxForToken(token);
        return box != null && box.Name == boxName ? box : null;
    }

    private void ShowTokens(int tokenCount)
    {
        List<GameObject> slots = Slots();
        for (int i = 0; i < slots.Count; ++i)
        {
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(slots[i], "Filled"), i < tokenCount);
        }
    }

    private List<GameObject> Slots()
    {
        List<GameObject> slots = new List<GameObject>();
        for (GameObject slot = EB.Util.GetObjectExactMatch(gameObject, "Token0"); slot != null; slot = EB.Util.GetObjectExactMatch(gameObject, "Token" + slots.Count))
        {
            slots.Add(slot);
        }
        return slots;
    }
}
