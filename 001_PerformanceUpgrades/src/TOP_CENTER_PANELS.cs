/// <summary>
/// Update-state slots of the HUD's top-centre panel (5 slots; 1 is HUD_PANEL_MANAGER_ELEMENTS.TOP_INFO).
/// Plain numbers, as HudUI passes NOS to SetPanelUpdating without a cast.
/// </summary>
public static class TOP_CENTER_PANELS
{
    public const int NITROUS_BAR = 0;
    public const int NOS = 2;
}
