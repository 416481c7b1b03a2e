/// <summary>
/// Base of the front-end hub screens (main menu, garage, performance upgrades). Its callers use
/// nothing beyond CustomTransitionWindow.
/// </summary>
public class LevelCheckWindow : CustomTransitionWindow
{
}
