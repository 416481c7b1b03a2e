using System;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// Marks a Trigger field of an action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TriggerAttribute : Attribute
    {
    }
}
