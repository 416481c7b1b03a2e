using System.Collections.Generic;

/// <summary>
/// Array helpers.
/// </summary>
public static class ArrayUtils
{
    /// <summary>
    /// A new list holding the array's elements in order; a null array gives an empty list.
    /// </summary>
    public static List<T> ToList<T>(T[] array)
    {
        if (array == null)
        {
            return new List<T>();
        }
        return new List<T>(array);
    }
}
