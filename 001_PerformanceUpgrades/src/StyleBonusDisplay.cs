using UnityEngine;
using VisualUpgrades;

/// <summary>
/// The style bonus levels of the active car's class along a line, one slot ("Level0", "Level1" …)
/// a level with its number, the style it takes and its coin bonus, and the car's style points
/// with the change the visual upgrades in the cart would make; levels those points reach show
/// "Reached". The tuning may set the slots' spacing and background width.
/// </summary>
public class StyleBonusDisplay : MonoBehaviour
{
    private StyleBonusManager.StyleBonusLevelInfo[] _levels = new StyleBonusManager.StyleBonusLevelInfo[0];

    public void SetData(StyleBonusManager.StyleBonusLevelInfo[] levels)
    {
        _levels = levels ?? new StyleBonusManager.StyleBonusLevelInfo[0];
        float spacing = Tuning.Instance != null ? Tuning.Instance.StyleBonusDisplayPixelsPerLevelItem : -1f;
        float backgroundWidth = Tuning.Instance != null ? Tuning.Instance.StyleBonusDisplayLevelItemBackgroundWidth : -1f;

        for (int i = 0; ; ++i)
        {
            GameObject slot = EB.Util.GetObjectExactMatch(gameObject, "Level" + i);
            if (slot == null)
            {
                break;
            }
            bool used = i < _levels.Length;
            NGUITools.SetActive(slot, used);
            if (!used)
            {
                continue;
            }
            if (spacing >= 0f)
            {
                Vector3 position = slot.transform.localPosition;
                position.x = i * spacing;
                slot.transform.localPosition = position;
            }
            UIWidget background = EB.Util.FindComponentUnder<UIWidget>(slot, "Background");
            if (background != null && backgroundWidth >= 0f)
            {
                background.width = Mathf.RoundToInt(backgroundWidth);
            }
            EB.UIUtils.SetLabelContents(slot, "LevelLabel", _levels[i].LevelNum, true);
            EB.UIUtils.SetLabelContents(slot, "RequiredLabel", _levels[i].RequiredStyle, true);
            EB.UIUtils.SetLabelContents(slot, "BonusLabel", _levels[i].LocalizePrize("sc"), true);
        }
    }

    /// <param name="delta">The change the cart would make, shown signed beside the points.</param>
    public void SetStylePoints(int stylePoints, int delta = 0)
    {
        EB.UIUtils.SetLabelContents(gameObject, "StylePointsLabel", stylePoints, true);
        EB.UIUtils.SetLabelContents(gameObject, "DeltaLabel", delta != 0 ? delta.ToString("+#;-#") : string.Empty, true);
        for (int i = 0; i < _levels.Length; ++i)
        {
            GameObject slot = EB.Util.GetObjectExactMatch(gameObject, "Level" + i);
            if (slot != null)
            {
                NGUITools.SetActive(EB.Util.GetObjectExactMatch(slot, "Reached"), stylePoints + delta >= _levels[i].RequiredStyle);
            }
        }
    }
}
