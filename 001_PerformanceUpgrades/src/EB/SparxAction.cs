using System;

namespace EB
{
    /// <summary>
    /// Callbacks that may not break their caller: an exception the wrapped callback throws is logged
    /// and goes no further, so the window manager, the frame helpers or the server client that runs
    /// it carries on with its other callbacks.
    /// </summary>
    public static class SparxAction
    {
        public static Action Wrap(Action action)
        {
            return delegate
            {
                try
                {
                    if (action != null)
                    {
                        action();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Callback failed: {0}", e);
                }
            };
        }

        public static Action<T> Wrap<T>(Action<T> action)
        {
            return delegate(T arg)
            {
                try
                {
                    if (action != null)
                    {
                        action(arg);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Callback failed: {0}", e);
                }
            };
        }
    }
}
