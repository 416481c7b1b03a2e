/// <summary>
/// Routes game-controller input to the focused UI element (see ControllerInputHandler). Controller
/// input is off until a controller is in use.
/// </summary>
public class FocusManager
{
    /// <summary>
    /// The UI inputs a controller gives. The names for the accept press are the same input.
    /// </summary>
    public enum UIInput
    {
        Accept,
        A = Accept,
        A_BUTTON = Accept,
        ACCEPT = Accept,
        CONFIRM = Accept,
        Confirm = Accept,
        Click = Accept,
        Enter = Accept,
        MENU_SELECT = Accept,
        Select = Accept,
        UI_INPUT_ACCEPT = Accept,
        Up,
        Down,
        PreviousItem,
        NextItem,
        Option
    }

    static FocusManager _instance;

    public static FocusManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FocusManager();
            }
            return _instance;
        }
    }

    public bool ControllerEnabled { get; set; }
}
