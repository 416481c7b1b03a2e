using System;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// Marks a method that starts an action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EntryAttribute : Attribute
    {
    }
}
