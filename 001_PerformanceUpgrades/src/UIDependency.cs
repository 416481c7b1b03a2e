/// <summary>
/// A UI part that becomes ready later (a texture, a font being loaded): it calls onReadyCallback
/// when it is ready and onDeactivateCallback when it goes away.
/// </summary>
public interface UIDependency
{
    EB.Action onReadyCallback { get; set; }

    EB.Action onDeactivateCallback { get; set; }

    bool IsReady();
}
