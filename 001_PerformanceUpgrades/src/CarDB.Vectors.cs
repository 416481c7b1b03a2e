using System;
using UnityEngine;

// The vector counterparts of CarDB.ConvertToList/ConvertToArray, reading the tuning strings that
// ConvertVectorToDelimSeparatedString writes ("x&y", "x&y&z").
public partial class CarDB
{
    /// <summary>
    /// Reads two delimiter-separated numbers into the vector. On a null or empty string, a wrong
    /// count or a value that is not a number, the vector keeps its value and false is returned.
    /// </summary>
    public static bool ConvertToVector2(string delimSeparatedString, char delim, ref Vector2 convertedVector)
    {
        float[] values = null;
        if (!ConvertToFloats(delimSeparatedString, delim, 2, ref values))
        {
            return false;
        }
        convertedVector = new Vector2(values[0], values[1]);
        return true;
    }

    /// <summary>
    /// Reads three delimiter-separated numbers into the vector; failures as in ConvertToVector2.
    /// </summary>
    public static bool ConvertToVector3(string delimSeparatedString, char delim, ref Vector3 convertedVector)
    {
        float[] values = null;
        if (!ConvertToFloats(delimSeparatedString, delim, 3, ref values))
        {
            return false;
        }
        convertedVector = new Vector3(values[0], values[1], values[2]);
        return true;
    }

    private static bool ConvertToFloats(string delimSeparatedString, char delim, int count, ref float[] values)
    {
        if (string.IsNullOrEmpty(delimSeparatedString))
        {
            return false;
        }
        string[] parts = delimSeparatedString.Split(delim);
        if (parts.Length != count)
        {
            UnityEngine.Debug.LogError("expected " + count + " values - string used: " + delimSeparatedString);
            return false;
        }
        float[] converted = new float[count];
        for (int i = 0; i < count; i++)
        {
            try
            {
                converted[i] = Convert.ToSingle(parts[i]);
            }
            catch
            {
                UnityEngine.Debug.LogError("value could not get converted - value used: " + parts[i] + "    string used: " + delimSeparatedString);
                return false;
            }
        }
        values = converted;
        return true;
    }
}
