using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// The races of a story chapter in a row: one slot ("Race0", "Race1" …) a race, showing its race
/// type's icon, then the chapter's prize ("Prize"). Races before the chapter's race index are done
/// ("Done" shown), the one at it is next ("Next"); in a complete chapter all are done. A chapter
/// not ready yet shows no races. PlayRaceTransitions and PlayPrizeTransition play the row's "Races"
/// and "Prize" transitions.
/// </summary>
public class StoryRaceTimeline : MonoBehaviour
{
    private const string kRacesTransition = "Races";
    private const string kPrizeTransition = "Prize";

    public int PrizeIconHeight = 48;
    public int PrizeFontSize = 20;

    /// <param name="hasPreviousChapter">A chapter was completed before this one; the row starts from it ("PreviousChapter").</param>
    /// <param name="chapterDisabled">The chapter's races are not out yet.</param>
    public void Init(RaceDB.ChapterData chapter, bool hasPreviousChapter, bool chapterDisabled)
    {
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "PreviousChapter"), hasPreviousChapter);

        List<RaceDB.ChapterData.ChapterRaceInfo> races = chapter.ChapterRaceInfos;
        bool complete = chapter.ChapterStatus == RaceDB.CHAPTER_STATUS.COMPLETE;
        for (int i = 0; ; ++i)
        {
            GameObject slot = EB.Util.GetObjectExactMatch(gameObject, "Race" + i);
            if (slot == null)
            {
                break;
            }
            bool shown = !chapterDisabled && i < races.Count;
            NGUITools.SetActive(slot, shown);
            if (shown)
            {
                UISprite icon = EB.Util.FindComponentUnder<UISprite>(slot, "Icon");
                if (icon != null)
                {
                    icon.spriteName = RaceSelect_Screen.GetRaceModeSprite(races[i].RaceType);
                }
                NGUITools.SetActive(EB.Util.GetObjectExactMatch(slot, "Done"), complete || i < chapter.ChapterRaceIndex);
                NGUITools.SetActive(EB.Util.GetObjectExactMatch(slot, "Next"), !complete && i == chapter.ChapterRaceIndex);
            }
        }

        List<RedeemerItem> rewards = chapter.ChapterRewards;
        ShowCurrency prize = EB.Util.FindComponentUnder<ShowCurrency>(gameObject, "Prize");
        if (prize != null)
        {
            bool hasPrize = rewards != null && rewards.Count > 0;
            prize.gameObject.SetActive(hasPrize);
            if (hasPrize)
            {
                prize.Init(rewards[0], PrizeIconHeight, rewards[0].Type == "gs", PrizeFontSize);
            }
        }
    }

    public void PlayRaceTransitions(EB.Action onComplete)
    {
        PlayTransition(kRacesTransition, onComplete);
    }

    public void PlayPrizeTransition(EB.Action onComplete)
    {
        PlayTransition(kPrizeTransition, onComplete);
    }

    private void PlayTransition(string transitionName, EB.Action onComplete)
    {
        UITransition.PlayOn(gameObject, transitionName, onComplete);
    }
}
