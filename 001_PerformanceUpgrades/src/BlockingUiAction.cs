/// <summary>
/// Wraps a callback so that the busy blocker flag is up from the wrap until the callback runs. The
/// callback is skipped (the flag still comes down) when its owner has been destroyed by then.
/// </summary>
public static class BlockingUiAction
{
    /// <summary>
    /// The flag goes up when the wrapper is made, not when it runs, and each call to the wrapper
    /// lowers it once, so a wrapper is meant to be called one time.
    /// </summary>
    public static EB.Action Wrap(UnityEngine.Object owner, BusyBlockerManager.BlockerFlag flag, EB.Action action)
    {
        Block(flag);
        return delegate()
        {
            // Unblock comes before the owner check so a destroyed owner still releases the flag;
            // owner != null uses Unity's equality, which is false once the object is destroyed.
            Unblock(flag);
            if (owner != null && action != null)
            {
                action();
            }
        };
    }

    public static EB.Action<T> Wrap<T>(UnityEngine.Object owner, BusyBlockerManager.BlockerFlag flag, EB.Action<T> action)
    {
        Block(flag);
        return delegate(T arg)
        {
            Unblock(flag);
            if (owner != null && action != null)
            {
                action(arg);
            }
        };
    }

    public static EB.Action<T1, T2> Wrap<T1, T2>(UnityEngine.Object owner, BusyBlockerManager.BlockerFlag flag, EB.Action<T1, T2> action)
    {
        Block(flag);
        return delegate(T1 arg1, T2 arg2)
        {
            Unblock(flag);
            if (owner != null && action != null)
            {
                action(arg1, arg2);
            }
        };
    }

    public static EB.Action<T1, T2, T3> Wrap<T1, T2, T3>(UnityEngine.Object owner, BusyBlockerManager.BlockerFlag flag, EB.Action<T1, T2, T3> action)
    {
        Block(flag);
        return delegate(T1 arg1, T2 arg2, T3 arg3)
        {
            Unblock(flag);
            if (owner != null && action != null)
            {
                action(arg1, arg2, arg3);
            }
        };
    }

    /// <summary>
    /// Counts are per flag, so overlapping wraps of one flag keep it up until the last runs: two
    /// wraps give a count of 2, and the first callback leaves 1, so the UI stays busy. With no
    /// manager, both steps are skipped.
    /// </summary>
    static void Block(BusyBlockerManager.BlockerFlag flag)
    {
        if (BusyBlockerManager.Instance != null)
        {
            BusyBlockerManager.Instance.AddBlocker(flag);
        }
    }

    static void Unblock(BusyBlockerManager.BlockerFlag flag)
    {
        if (BusyBlockerManager.Instance != null)
        {
            BusyBlockerManager.Instance.RemoveBlocker(flag);
        }
    }
}
