using System;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// Marks a Variable field of an action, with the type of value it carries and whether the
    /// action reads or writes it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class VariableAttribute : Attribute
    {
        public Type ExpectedType { get; set; }
        public Direction Direction { get; set; }
    }
}
