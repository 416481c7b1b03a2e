/// <summary>
/// The texture reference of images that scale with their widget; its callers use only what
/// UITextureRef has.
/// </summary>
public class UIScalingTextureRef : UITextureRef
{
}
