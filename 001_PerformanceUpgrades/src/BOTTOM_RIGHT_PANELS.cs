/// <summary>
/// Update-state slots of the HUD's bottom-right panel (4 slots; 2 is the drift steering wheel,
/// HUD_PANEL_MANAGER_ELEMENTS.STEERING_WHEEL). The shifter is slot 0, as HudUI also writes it.
/// </summary>
public enum BOTTOM_RIGHT_PANELS
{
    SHIFTER = 0,
    GAS_PEDAL = 1,
}
