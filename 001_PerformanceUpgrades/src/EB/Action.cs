// EB.Action<T> and EB.Action<T1, T2> are declared with the NGUI stand-in (stubs/NGUI/EBCallbacks.cs), which types its events with them.
namespace EB
{
    public delegate void Action();
    public delegate void Action<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
