using System;

namespace EB
{
    /// <summary>Keeps a member out of Serialization even when it is otherwise marked.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public class NoSerializeAttribute : Attribute
    {
    }
}
