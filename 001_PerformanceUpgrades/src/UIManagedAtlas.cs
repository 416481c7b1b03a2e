/// <summary>
/// A UI atlas that is loaded and unloaded at run time; UIAtlasManager tracks its state.
/// </summary>
public class UIManagedAtlas : UIAtlas
{
}
