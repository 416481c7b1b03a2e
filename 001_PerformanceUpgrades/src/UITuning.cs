using UnityEngine;

/// <summary>
/// Colours, sprite names, timings and gacha set names the screens read, editable in the
/// Inspector. Other code reads them through Instance, which stays null until Awake runs. Lists
/// read by an index (rank, quality, division, car class) use their last entry for an index past
/// the end and their first for a negative one.
/// </summary>
public class UITuning : MonoBehaviour
{
    public static UITuning Instance
    { get; private set; }

    /// <summary>
    /// A name looked up in one of the tables below and the value it stands for.
    /// </summary>
    [System.Serializable]
    public class NamedValue
    {
        public string Name;
        public string Value;
    }

    // Stage colours shared by the card, rank and division lists: stock, bronze, silver, gold,
    // platinum, diamond.
    private static readonly Color Stock = new Color(0.85f, 0.85f, 0.85f, 1.0f);
    private static readonly Color Bronze = new Color(0.80f, 0.50f, 0.20f, 1.0f);
    private static readonly Color Silver = new Color(0.75f, 0.75f, 0.80f, 1.0f);
    private static readonly Color Gold = new Color(1.00f, 0.80f, 0.20f, 1.0f);
    private static readonly Color Platinum = new Color(0.60f, 0.85f, 0.90f, 1.0f);
    private static readonly Color Diamond = new Color(0.70f, 0.55f, 1.00f, 1.0f);

    [Header("CAR CLASS (ONE to SIX)")]
    public Color[] CarClassColors = { Stock, Bronze, Silver, Gold, Platinum, Diamond };
    public string[] CarClassSpriteNames = { "Card_BG_Stage_0", "Card_BG_Stage_1", "Card_BG_Stage_2", "Card_BG_Stage_3", "Card_BG_Stage_4", "Card_BG_Stage_5" };
    public bool[] CarClassShowsTile = { false, false, false, false, false, true };

    [Header("GACHA")]
    public string GachaSetDefault = "base";
    public string GachaEventSet = "events";
    public string GachaSetStoryRewards = "story";
    public string GachaBriefcaseSet = "briefcase";
    /// <summary>
    /// The set a running tutorial shows instead of the event and default sets, by tutorial name.
    /// A tutorial not listed shows the default set.
    /// </summary>
    public NamedValue[] TutorialGachaSets = new NamedValue[0];
    /// <summary>
    /// By box rank; rank 2 is also the background of boxes without cars.
    /// </summary>
    public string[] GachaBackgroundSpriteNames = { "Card_BG_Stage_0", "Card_BG_Stage_1", "Card_BG_Stage_2", "Card_BG_Stage_3", "Card_BG_Stage_4", "Card_BG_Stage_5" };
    public Color[] GachaPromoTextureColors = { Stock, Bronze, Silver, Gold, Platinum, Diamond };
    public Color[] GachaSmallCardColors = { Stock, Bronze, Silver, Gold, Platinum, Diamond };
    public float GachaFeaturedPrizesStaggerDelay = 0.1f;
    public float GachaFeaturedPrizeDisplayTimeInSeconds = 3.0f;
    /// <summary>
    /// Seconds the revealed car's rating counts through each class, ONE to SIX.
    /// </summary>
    public float[] GachaCarPiAnimationTimePerClass = { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
    public float GachaQualityAnimationTimePerformance = 1.0f;

    [Header("SPEED-UPS (by quality)")]
    public string[] SpeedupTopSpriteNames = { "Card_BG_Stage_1", "Card_BG_Stage_2", "Card_BG_Stage_3" };
    public Color[] SpeedupQualityColors = { Bronze, Silver, Gold };
    public string[] SpeedupBackgroundSpriteNames = { "Card_BG_Stage_1", "Card_BG_Stage_2", "Card_BG_Stage_3" };

    [Header("CREWS (by division: bronze to diamond)")]
    public Color[] CrewEmblemBorderColors = { Bronze, Silver, Gold, Platinum, Diamond };
    public Color[] CrewCardNameTopColors = { Color.white, Color.white, Color.white, Color.white, Color.white };
    public Color[] CrewCardNameBottomColors = { Bronze, Silver, Gold, Platinum, Diamond };
    public Color[] CrewCardNumeralColors = { Bronze, Silver, Gold, Platinum, Diamond };
    /// <summary>
    /// Texture of a crew battle bracket, by lower-case bracket name. A bracket not listed shows no
    /// emblem.
    /// </summary>
    public NamedValue[] CrewBattleBracketClientIcons = new NamedValue[0];

    /// <summary>
    /// By chapter number; a chapter past the end keeps the banner's own colour.
    /// </summary>
    [Header("RACE SELECT")]
    public Color[] ChapterBannerBGColors = { Bronze, Silver, Gold, Platinum, Diamond };
    public Color EventCompleteBannerColor = new Color(0.30f, 0.80f, 0.30f, 1.0f);
    public Color EventPendingBannerColor = new Color(1.00f, 0.65f, 0.10f, 1.0f);
    /// <summary>
    /// Localisation key of a track variant's name, by variant. A variant not listed shows its own
    /// name.
    /// </summary>
    public NamedValue[] TrackVariantFriendlyNames = new NamedValue[0];

    [Header("CHAT")]
    public Color MessageLocalBGColor = new Color(0.20f, 0.45f, 0.80f, 1.0f);
    public Color MessageLocalFontColor = Color.white;
    public Color MessageRemoteReadBGColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    public Color MessageRemoteReadFontColor = new Color(0.75f, 0.75f, 0.75f, 1.0f);
    public Color MessageRemoteUnreadBGColor = new Color(0.90f, 0.90f, 0.90f, 1.0f);
    public Color MessageRemoteUnreadFontColor = Color.black;
    public Color InboxLocalBGColor = new Color(0.20f, 0.45f, 0.80f, 1.0f);
    public Color InboxLocalFontColor = Color.white;
    public Color InboxRemoteReadBGColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    public Color InboxRemoteReadFontColor = new Color(0.75f, 0.75f, 0.75f, 1.0f);
    public Color InboxRemoteUnreadBGColor = new Color(0.90f, 0.90f, 0.90f, 1.0f);
    public Color InboxRemoteUnreadFontColor = Color.black;
    public Color AnnouncementTitleReadColor = new Color(0.75f, 0.75f, 0.75f, 1.0f);
    public Color AnnouncementTitleUnreadColor = Color.white;
    public Color AnnouncementExpiryReadColor = new Color(0.55f, 0.55f, 0.55f, 1.0f);
    public Color AnnouncementExpiryUnreadColor = new Color(1.00f, 0.80f, 0.20f, 1.0f);
    public int PlayerSearchResultsMax = 20;

    /// <summary>
    /// Seconds after a mechanic's task has ended before its data is fetched from the server again.
    /// </summary>
    [Header("MECHANICS")]
    public int MechanicsOverrunRefreshTime = 30;

    /// <summary>
    /// The stats a max-stage upgrade shows, by category tag ("balance", "topspeed" …): stat names
    /// separated by commas. A category not listed shows none.
    /// </summary>
    [Header("PERFORMANCE UPGRADES")]
    public NamedValue[] PerformanceUpgradeStatUses = new NamedValue[0];

    void Awake()
    {
        Instance = this;
    }

    public Color GetCarClassColor(CarDB.CAR_CLASS carClass)
    {
        return ByIndex(CarClassColors, carClass - CarDB.CAR_CLASS.ONE);
    }

    public string GetCarClassSpriteName(CarDB.CAR_CLASS carClass)
    {
        return ByIndex(CarClassSpriteNames, carClass - CarDB.CAR_CLASS.ONE);
    }

    public bool GetShowsTileByClass(CarDB.CAR_CLASS carClass)
    {
        return ByIndex(CarClassShowsTile, carClass - CarDB.CAR_CLASS.ONE);
    }

    public string GetGachaSet(string tutorialName)
    {
        return Find(TutorialGachaSets, tutorialName, GachaSetDefault);
    }

    public string GetGachaBackgroundSpriteNames(int rank)
    {
        return ByIndex(GachaBackgroundSpriteNames, rank);
    }

    public Color GetGachaPromoTextureColors(int rank)
    {
        return ByIndex(GachaPromoTextureColors, rank);
    }

    public Color GetGachaSmallCardColor(int rank)
    {
        return ByIndex(GachaSmallCardColors, rank);
    }

    public float GetGachaCarPiAnimationTimePerClass(CarDB.CAR_CLASS carClass)
    {
        return ByIndex(GachaCarPiAnimationTimePerClass, carClass - CarDB.CAR_CLASS.ONE);
    }

    public string GetSpeedupTopSpriteName(int quality)
    {
        return ByIndex(SpeedupTopSpriteNames, quality);
    }

    public Color GetSpeedupQualityColor(int quality)
    {
        return ByIndex(SpeedupQualityColors, quality);
    }

    public string GetSpeedupBackgroundSpriteName(int quality)
    {
        return ByIndex(SpeedupBackgroundSpriteNames, quality);
    }

    public Color GetDivisionColor(Color[] colors, int division)
    {
        return ByIndex(colors, division);
    }

    public string GetCrewBattleBracketClientIcon(string bracketName)
    {
        return Find(CrewBattleBracketClientIcons, bracketName, string.Empty);
    }

    public string GetTrackVariantFriendlyName(string variant)
    {
        return Find(TrackVariantFriendlyNames, variant, variant);
    }

    public System.Collections.Generic.List<string> GetPerformanceUpgradeStatUse(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY category)
    {
        System.Collections.Generic.List<string> stats = new System.Collections.Generic.List<string>();
        string names = Find(PerformanceUpgradeStatUses, PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS[category], string.Empty);
        foreach (string name in names.Split(','))
        {
            if (name.Trim().Length > 0)
            {
                stats.Add(name.Trim());
            }
        }
        return stats;
    }

    private static T ByIndex<T>(T[] values, int index)
    {
        if (values == null || values.Length == 0)
        {
            return default(T);
        }
        return values[Mathf.Clamp(index, 0, values.Length - 1)];
    }

    private static string Find(NamedValue[] table, string name, string fallback)
    {
        if (table != null)
        {
            foreach (NamedValue entry in table)
            {
                if (entry != null && entry.Name == name)
                {
                    return entry.Value;
                }
            }
        }
        return fallback;
    }
}
