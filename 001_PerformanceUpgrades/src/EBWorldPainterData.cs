/// <summary>
/// World painter data: which kind of render setting a scene's render settings are.
/// </summary>
public class EBWorldPainterData
{
    public enum eRENDER_SETTING
    {
        Default,
        Chase
    }
}
