using System;

namespace EB.Editor
{
    /// <summary>
    /// Shows a property of a Matinee event in the Matinee editor, labelled with Hint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MatineeExposePropertyAttribute : Attribute
    {
        public string Hint { get; set; }
    }
}
