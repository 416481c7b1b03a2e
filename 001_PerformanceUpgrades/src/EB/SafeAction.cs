namespace EB
{
    /// <summary>
    /// Callbacks tied to an owner: once the owner (an engine object) is destroyed, the wrapped
    /// callback does nothing, so a late server reply or timer never reaches a dead screen.
    /// </summary>
    public static class SafeAction
    {
        public static Action Wrap(object owner, Action action)
        {
            return delegate
            {
                if (IsAlive(owner) && action != null)
                {
                    action();
                }
            };
        }

        public static Action<T> Wrap<T>(object owner, Action<T> action)
        {
            return delegate(T arg)
            {
                if (IsAlive(owner) && action != null)
                {
                    action(arg);
                }
            };
        }

        public static Action<T1, T2> Wrap<T1, T2>(object owner, Action<T1, T2> action)
        {
            return delegate(T1 arg1, T2 arg2)
            {
                if (IsAlive(owner) && action != null)
                {
                    action(arg1, arg2);
                }
            };
        }

        public static Action<T1, T2, T3> Wrap<T1, T2, T3>(object owner, Action<T1, T2, T3> action)
        {
            return delegate(T1 arg1, T2 arg2, T3 arg3)
            {
                if (IsAlive(owner) && action != null)
                {
                    action(arg1, arg2, arg3);
                }
            };
        }

        /// <summary>As Wrap; a skipped call returns default(TResult).</summary>
        public static Function<TResult> WrapFunction<TResult>(object owner, Function<TResult> function)
        {
            return delegate
            {
                return IsAlive(owner) && function != null ? function() : default(TResult);
            };
        }

        /// <summary>False only for an engine object that has been destroyed.</summary>
        static bool IsAlive(object owner)
        {
            UnityEngine.Object engineObject = owner as UnityEngine.Object;
            return ReferenceEquals(engineObject, null) || engineObject != null;
        }
    }
}
