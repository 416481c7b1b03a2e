/// <summary>
/// The HUD's moving elements, each a slot in the update-state array of the panel it sits on
/// (HudUI.SetupPanelManagers sizes them: top centre 5, centre 11, bottom left 3, bottom right 4).
/// Values repeat across panels; within a panel they match the slots HudUI uses by number (bottom
/// left 1 is the nitrous tween, centre 2 the drift sign, centre 10 the re-entry) and those of
/// BOTTOM_RIGHT_PANELS, TOP_CENTER_PANELS and CENTER_PANEL.
/// </summary>
public enum HUD_PANEL_MANAGER_ELEMENTS
{
    // top centre
    NITROUS_BAR = 0,
    TOP_INFO = 1,

    // centre
    CENTER_COUNTDOWN = 0,
    RESULT_MESSAGES = 1,
    ARROW_LEFT = 3,
    ARROW_RIGHT = 4,
    DRIFT_QUALITY_ICON = 5,
    CENTER_BALANCE_METER = 6,

    // bottom left
    DRIFT_STATIC_PANEL = 0,
    NITROUS = 1,

    // bottom right
    STEERING_WHEEL = 2,
}
