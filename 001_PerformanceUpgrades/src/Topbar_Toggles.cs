/// <summary>
/// A window that carries the top bar's buttons (the top bar itself, or a screen with its own bar):
/// each button can be switched on and off; isOverridden marks a switch that plain stack-change
/// updates should not undo.
/// </summary>
public interface Topbar_Toggles
{
    bool IsOpen();

    void ToggleEnableBackButton(bool enable, bool isOverridden = false);

    void ToggleEnableCrewButton(bool enable, bool isOverridden = false);

    void ToggleEnableChatButton(bool enable, bool isOverridden = false);

    void ToggleEnableCurrencyButton(bool enable, bool isOverridden = false);

    void ToggleEnableProfileButton(bool enable, bool isOverridden = false);

    void ToggleEnableSaleButton(bool enable, bool isOverridden = false);
}
