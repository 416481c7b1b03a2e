/// <summary>
/// The game's window layers, lowest first.
/// </summary>
public static class FastWindowLayer
{
    /// <summary>
    /// The numeric argument rises by 100 per layer in declaration order, from Background's 100 to
    /// Tooltip's 600, matching the summary's lowest-first order.
    /// </summary>
    public static readonly WindowManager.WindowLayer Background = new WindowManager.WindowLayer("Background", 100, false, false);
    /// <summary>
    /// Screen is the only layer created with both boolean arguments true; Popup and OverPopup set
    /// only the second.
    /// </summary>
    public static readonly WindowManager.WindowLayer Screen = new WindowManager.WindowLayer("Screen", 200, true, true);
    public static readonly WindowManager.WindowLayer Overlay = new WindowManager.WindowLayer("Overlay", 300, false, false);
    public static readonly WindowManager.WindowLayer Popup = new WindowManager.WindowLayer("Popup", 400, false, true);
    public static readonly WindowManager.WindowLayer OverPopup = new WindowManager.WindowLayer("OverPopup", 500, false, true);
    public static readonly WindowManager.WindowLayer Tooltip = new WindowManager.WindowLayer("Tooltip", 600, false, false);
}
