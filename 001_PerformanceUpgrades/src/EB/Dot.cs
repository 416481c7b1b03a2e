using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace EB
{
    /// <summary>
    /// Typed reads along a dotted path ("a.b.0.c") in the Hashtable/ArrayList trees that JSON.Parse
    /// and the server replies produce. A segment names a key of a table or an index of a list. A
    /// missing path, or a value that does not convert, gives the caller's default.
    /// </summary>
    public static class Dot
    {
        /// <summary>Shared empty table, handed out as a default; nobody is meant to fill it.</summary>
        public static readonly Hashtable EmptyObject = new Hashtable();
        /// <summary>Shared empty list, handed out as a default; nobody is meant to fill it.</summary>
        public static readonly ArrayList EmptyArray = new ArrayList();

        public static object Find(string path, object obj)
        {
            if (path == null)
            {
                return null;
            }

            object node = obj;
            foreach (string part in path.Split('.'))
            {
                IDictionary table = node as IDictionary;
                IList list = node as IList;
                int index;
                if (table != null)
                {
                    node = table.Contains(part) ? table[part] : null;
                }
                else if (list != null && int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0 && index < list.Count)
                {
                    node = list[index];
                }
                else
                {
                    return null;
                }
            }
            return node;
        }

        public static string String(string path, object obj, string defaultVal)
        {
            object value = Find(path, obj);
            if (value is string)
            {
                return (string)value;
            }
            if (value is IConvertible)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return defaultVal;
        }

        public static int Integer(string path, object obj, int defaultVal)
        {
            double number;
            return ToNumber(Find(path, obj), out number) && number >= int.MinValue && number <= int.MaxValue ? (int)number : defaultVal;
        }

        public static float Single(string path, object obj, float defaultVal)
        {
            double number;
            return ToNumber(Find(path, obj), out number) ? (float)number : defaultVal;
        }

        public static bool Bool(string path, object obj, bool defaultVal)
        {
            object value = Find(path, obj);
            bool flag;
            double number;
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is string && bool.TryParse((string)value, out flag))
            {
                return flag;
            }
            return ToNumber(value, out number) ? number != 0 : defaultVal;
        }

        public static ArrayList Array(string path, object obj, ArrayList defaultVal = null)
        {
            object value = Find(path, obj);
            if (value is ArrayList)
            {
                return (ArrayList)value;
            }
            if (value is ICollection && !(value is IDictionary))
            {
                return new ArrayList((ICollection)value);
            }
            return defaultVal;
        }

        public static Hashtable Object(string path, object obj, Hashtable defaultVal)
        {
            object value = Find(path, obj);
            if (value is Hashtable)
            {
                return (Hashtable)value;
            }
            if (value is IDictionary)
            {
                return new Hashtable((IDictionary)value);
            }
            return defaultVal;
        }

        /// <summary>
        /// The list at the path, each entry turned into a T: entries that are T already are kept,
        /// other entries go through T's one-argument constructor or, failing that,
        /// Serialization.Deserialize. Entries that convert to nothing are left out, with an error
        /// logged when logErrors is set.
        /// </summary>
        public static List<T> List<T>(string path, object obj, List<T> defaultVal, bool logErrors = true)
        {
            ArrayList entries = Array(path, obj, null);
            if (entries == null)
            {
                return defaultVal;
            }

            List<T> result = new List<T>();
            foreach (object entry in entries)
            {
                T item;
                if (entry is T)
                {
                    result.Add((T)entry);
                }
                else if (entry != null && typeof(T).GetConstructor(new Type[] { entry.GetType() }) != null)
                {
                    result.Add((T)Activator.CreateInstance(typeof(T), entry));
                }
                else if (Serialization.Deserialize(entry, out item) && item != null)
                {
                    result.Add(item);
                }
                else if (logErrors)
                {
                    Debug.LogError("Dot.List: cannot make a {0} of '{1}' in {2}", typeof(T).Name, entry, path);
                }
            }
            return result;
        }

        /// <summary>The text at the path in the current language (Localizer.GetString of it).</summary>
        public static string Loc(string path, object obj, string defaultVal)
        {
            string id = String(path, obj, null);
            return id != null ? Localizer.GetString(id) : defaultVal;
        }

        /// <summary>A colour written "#RRGGBB" or "#RRGGBBAA" (the '#' may be left out).</summary>
        public static UnityEngine.Color Colour(string path, object obj, UnityEngine.Color defaultVal)
        {
            string hex = String(path, obj, string.Empty).TrimStart('#');
            uint rgba;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
            {
                return defaultVal;
            }
            if (hex.Length == 6)
            {
                rgba = (rgba << 8) | 0xff;
            }
            return new UnityEngine.Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xff) / 255f, ((rgba >> 8) & 0xff) / 255f, (rgba & 0xff) / 255f);
        }

        /// <summary>An enum value given by name (any case) or by number.</summary>
        public static T Enum<T>(string path, object obj, T defaultVal) where T : struct
        {
            object value = Find(path, obj);
            T parsed;
            double number;
            if (value is string && System.Enum.TryParse((string)value, true, out parsed) && System.Enum.IsDefined(typeof(T), parsed))
            {
                return parsed;
            }
            if (!(value is string) && ToNumber(value, out number))
            {
                return (T)System.Enum.ToObject(typeof(T), (long)number);
            }
            return defaultVal;
        }

        static bool ToNumber(object value, out double number)
        {
            number = 0;
            if (value is string)
            {
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
            if (value is IConvertible && !(value is bool) && !(value is char))
            {
                try
                {
                    number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }
            return false;
        }
    }
}
