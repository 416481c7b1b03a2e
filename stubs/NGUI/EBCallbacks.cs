// Stand-in support for the NGUI toolkit: the maker's callback delegates that this game's copy of NGUI
// types its UIEventListener events with (the game adds EB.Action<GameObject> and
// EB.Action<GameObject, Vector2> callbacks to them). They live here, below the game, because the
// toolkit needs them; the game's own EB code uses these two and declares the other arities itself.
namespace EB
{
    public delegate void Action<T>(T arg);
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
}
