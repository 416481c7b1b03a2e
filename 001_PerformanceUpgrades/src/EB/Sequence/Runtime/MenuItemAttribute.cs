using System;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// Where an action is listed in the sequence editor's menu, e.g. "Actions/Spawn Car".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuItemAttribute : Attribute
    {
        public string Path { get; set; }
    }
}
