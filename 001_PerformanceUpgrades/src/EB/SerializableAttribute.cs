using System;

namespace EB
{
    /// <summary>
    /// Marks a field or property that Serialization writes and reads, under Tag (or the member's
    /// own name when Tag is empty). On a class it only names the record.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class SerializableAttribute : Attribute
    {
        public string Tag { get; set; }
    }
}
