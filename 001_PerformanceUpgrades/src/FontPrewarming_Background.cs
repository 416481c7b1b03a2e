/// <summary>
/// Window that closes itself as soon as base setup has run.
/// </summary>
public class FontPrewarming_Background : Window
{
    protected override void SetupWindow()
    {
        base.SetupWindow();

        CloseWindow();
    }
}
