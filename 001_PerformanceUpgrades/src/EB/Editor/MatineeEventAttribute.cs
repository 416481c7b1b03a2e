using System;

namespace EB.Editor
{
    /// <summary>
    /// Names a Matinee event kind and where the Matinee editor lists it, e.g.
    /// [MatineeEvent("Engine Audio", "Audio/Play Engine Audio")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MatineeEventAttribute : Attribute
    {
        public MatineeEventAttribute(string name, string menuPath)
        {
            Name = name;
            MenuPath = menuPath;
        }

        public string Name { get; private set; }
        public string MenuPath { get; private set; }
    }
}
