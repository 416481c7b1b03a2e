/// <summary>
/// The centring of a scroll list on one of its items, used where controller input moves the
/// selection; the centring itself is UICenterOnChild's.
/// </summary>
public class UICenterOnInputHandler : UICenterOnChild
{
}
