/// <summary>
/// Update-state slots of the HUD's centre panel (11 slots) that HudUI passes to SetPanelUpdating
/// without a cast, so plain numbers; they follow the ones of HUD_PANEL_MANAGER_ELEMENTS (0 to 6).
/// </summary>
public static class CENTER_PANEL
{
    public const int DRIFT_CIRCULAR_LABEL = 7;
    public const int BE_CHASED_EMP = 8;
}
