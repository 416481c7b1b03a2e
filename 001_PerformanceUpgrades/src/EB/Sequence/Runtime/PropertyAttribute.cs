using System;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// Marks a field that sets an action up; MapTo names the enum an int field holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute
    {
        public Type MapTo { get; set; }
    }
}
