/// <summary>
/// The resolution classes under the name some callers use.
/// </summary>
public static class UIResolutionRatio
{
    public const UIResolutionManager.Resolution HD = UIResolutionManager.Resolution.HD;
}
