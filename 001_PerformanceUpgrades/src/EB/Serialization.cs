/*
 * Turns objects into trees of Hashtables, ArrayLists, strings and primitives, and turns such trees
 * back into typed objects. Serialize walks an object recursively and reads its members through the
 * cached Member lists that Members builds by reflection. The Deserialize overloads pass the tree
 * to TryConvert, which builds or fills the target type case by case, recursing through elements,
 * entries and members with the same cached lists. Conversion stops at the first part that cannot
 * be converted and reports false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace EB
{
    /// <summary>
    /// Objects to and from the Hashtable/ArrayList trees that JSON writes and Dot reads. A class
    /// is a table of its [Serializable] fields and properties keyed by their Tag; a type with no
    /// such member (Vector2, Color …) is a table of its public fields by name. Lists and arrays
    /// are lists, enums their numbers.
    /// </summary>
    public static class Serialization
    {
        public static object Serialize(object obj, bool skipNulls = false)
        {
            // Strings are tested before IEnumerable below, so they stay text rather than becoming
            // a list of chars.
            if (obj == null || obj is string || obj.GetType().IsPrimitive)
            {
                return obj;
            }
            if (obj is Enum)
            {
                // An enum becomes its number in the enum's own integral type, e.g. a byte-backed
                // value 3 stays a byte 3, which TryConvert reads back through Enum.ToObject.
                return Convert.ChangeType(obj, Enum.GetUnderlyingType(obj.GetType()), CultureInfo.InvariantCulture);
            }

            IDictionary dictionary = obj as IDictionary;
            if (dictionary != null)
            {
                Hashtable table = new Hashtable();
                foreach (DictionaryEntry entry in dictionary)
                {
                    // Dictionary keys are copied as they are and only values recurse; with
                    // skipNulls an entry whose value is null is left out.
                    if (entry.Value != null || !skipNulls)
                    {
                        table[entry.Key] = Serialize(entry.Value, skipNulls);
                    }
                }
                return table;
            }
            // This must follow the dictionary test, since a dictionary is also IEnumerable; null
            // items are kept even with skipNulls, so list positions do not shift.
            if (obj is IEnumerable)
            {
                ArrayList list = new ArrayList();
                foreach (object item in (IEnumerable)obj)
                {
                    list.Add(Serialize(item, skipNulls));
                }
                return list;
            }

            // Anything else becomes a table keyed by member Key; a member left out by skipNulls
            // keeps its current value when read back.
            Hashtable fields = new Hashtable();
            foreach (Member member in Members(obj.GetType()))
            {
                object value = member.Get(obj);
                if (value != null || !skipNulls)
                {
                    fields[member.Key] = Serialize(value, skipNulls);
                }
            }
            return fields;
        }

        public static void Serialize(string key, object value, Hashtable data)
        {
            // This always keeps nulls, because it calls Serialize without skipNulls.
            data[key] = Serialize(value);
        }

        /// <summary>
        /// Fills value from data; objects already in value are filled in place. On failure value
        /// keeps what it held.
        /// </summary>
        public static bool Deserialize<T>(object data, ref T value)
        {
            T result;
            // Passing value as existing both fills objects in place and, on failure, makes result
            // equal to value, so the assignment below leaves it unchanged.
            bool ok = Deserialize(data, out result, value);
            value = result;
            return ok;
        }

        /// <summary>
        /// A T made from data, or filled into existing when given. On failure value is existing
        /// (default: default(T)). Null data is a failure.
        /// </summary>
        public static bool Deserialize<T>(object data, out T value, T existing = default(T))
        {
            object result;
            // Null data fails here even for reference types, although TryConvert accepts null for
            // them when it meets null inside a list or member.
            if (data != null && TryConvert(data, typeof(T), existing, out result))
            {
                value = (T)result;
                return true;
            }
            value = existing;
            return false;
        }

        /// <summary>The entry under key of data; false (and default) when it is missing.</summary>
        public static bool Deserialize<T>(string key, Hashtable data, out T value)
        {
            if (data != null && key != null && data.ContainsKey(key))
            {
                // A key present with a null value also returns false, through the null check of
                // the overload above.
                return Deserialize(data[key], out value);
            }
            value = default(T);
            return false;
        }

        static bool TryConvert(object data, Type type, object existing, out object result)
        {
            result = null;
            if (data == null)
            {
                // Null converts only to reference types and Nullable<T>; a null inside a list of
                // ints, for example, fails the whole list.
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            // A Nullable<T> target is converted as T, and the boxed T is what gets stored.
            type = Nullable.GetUnderlyingType(type) ?? type;

            try
            {
                if (type.IsEnum)
                {
                    // Strings parse by name ignoring case, so "red" gives Red; numbers go through
                    // Int64, so 2.0 gives the value 2.
                    result = data is string ? Enum.Parse(type, (string)data, true) : Enum.ToObject(type, Convert.ToInt64(data, CultureInfo.InvariantCulture));
                    return true;
                }
                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
                {
                    // ChangeType uses the invariant culture, so "1.5" reads as 1.5 everywhere; a
                    // double 2.6 read as int rounds to 3.
                    result = Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Only conversion failures become false; any other exception reaches the caller.
                if (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    return false;
                }
                throw;
            }

            // Data already of the target type is returned as the same instance, not copied; other
            // collections are excluded so the branches below rebuild them as the requested type,
            // unless the target is plain object.
            if (type.IsInstanceOfType(data) && (type == typeof(object) || data is Hashtable || data is ArrayList || !(data is IEnumerable)))
            {
                result = data;
                return true;
            }

            IList source = data as IList;
            if (type.IsArray && source != null)
            {
                Type elementType = type.GetElementType();
                // Any element that fails to convert fails the whole array.
                Array array = Array.CreateInstance(elementType, source.Count);
                for (int i = 0; i < source.Count; ++i)
                {
                    object item;
                    if (!TryConvert(source[i], elementType, null, out item))
                    {
                        return false;
                    }
                    array.SetValue(item, i);
                }
                result = array;
                return true;
            }

            IDictionary table = data as IDictionary;
            if (typeof(IList).IsAssignableFrom(type) && source != null)
            {
                // A non-generic list such as ArrayList takes its elements as object.
                Type elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object entry in source)
                {
                    object item;
                    if (!TryConvert(entry, elementType, null, out item))
                    {
                        return false;
                    }
                    list.Add(item);
                }
                result = list;
                return true;
            }
            if (typeof(IDictionary).IsAssignableFrom(type) && table != null)
            {
                // Keys are converted too, so a table key "5" can fill key 5 of a Dictionary<int,
                // …>.
                Type[] args = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(object), typeof(object) };
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in table)
                {
                    object key, item;
                    if (!TryConvert(entry.Key, args[0], null, out key) || !TryConvert(entry.Value, args[1], null, out item))
                    {
                        return false;
                    }
                    dictionary[key] = item;
                }
                result = dictionary;
                return true;
            }
            // From here data must be a table filling a concrete class or struct; a class with no
            // parameterless constructor of any visibility can only be filled into an existing
            // instance.
            if (table == null || type.IsInterface || type.IsAbstract || (existing == null && !type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null))
            {
                return false;
            }

            // An existing object is filled in place: members whose key is missing keep their
            // values, and each member's current value is passed as existing so nested objects are
            // filled in place too; members set before a failing one keep their new values.
            object obj = existing ?? Activator.CreateInstance(type, true);
            foreach (Member member in Members(type))
            {
                object value;
                if (!table.Contains(member.Key))
                {
                    continue;
                }
                if (!TryConvert(table[member.Key], member.Type, member.Get(obj), out value))
                {
                    return false;
                }
                member.Set(obj, value);
            }
            result = obj;
            return true;
        }

        /// <summary>
        /// One serialized member: exactly one of Field and Property is set, and Type is the
        /// declared type that TryConvert converts to.
        /// </summary>
        class Member
        {
            public string Key;
            public Type Type;
            public FieldInfo Field;
            public PropertyInfo Property;

            public object Get(object obj)
            {
                return Field != null ? Field.GetValue(obj) : Property.GetValue(obj, null);
            }

            public void Set(object obj, object value)
            {
                if (Field != null)
                {
                    Field.SetValue(obj, value);
                }
                else
                {
                    Property.SetValue(obj, value, null);
                }
            }
        }

        /// <summary>
        /// Per-type member lists shared by Serialize and TryConvert and filled lazily; the lock
        /// covers only the lookup and the store.
        /// </summary>
        static readonly Dictionary<Type, List<Member>> _members = new Dictionary<Type, List<Member>>();

        static List<Member> Members(Type type)
        {
            List<Member> members;
            lock (_members)
            {
                if (_members.TryGetValue(type, out members))
                {
                    return members;
                }
            }

            // The list is built outside the lock, so two threads may both build one for the same
            // type; both hold the same members and the later store wins.
            members = new List<Member>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // DeclaredOnly with the walk up BaseType also collects private members of base
            // classes, each once, with the derived type's members first.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    AddMember(members, field, field.FieldType, field, null);
                }
                foreach (PropertyInfo property in t.GetProperties(flags))
                {
                    // Only readable, writable, non-indexed properties qualify, since both
                    // directions use the same list.
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    {
                        AddMember(members, property, property.PropertyType, null, property);
                    }
                }
            }
            // With no [Serializable] member, public instance fields by name are used instead, so a
            // struct with public x and y fields round-trips as {x, y}; public properties are not
            // included here.
            if (members.Count == 0)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    members.Add(new Member { Key = field.Name, Type = field.FieldType, Field = field });
                }
            }

            lock (_members)
            {
                _members[type] = members;
            }
            return members;
        }

        static void AddMember(List<Member> members, MemberInfo info, Type type, FieldInfo field, PropertyInfo property)
        {
            SerializableAttribute tag = (SerializableAttribute)Attribute.GetCustomAttribute(info, typeof(SerializableAttribute));
            // A member needs [Serializable] and must not carry NoSerializeAttribute; an empty or
            // null Tag falls back to the member's name.
            if (tag != null && !Attribute.IsDefined(info, typeof(NoSerializeAttribute)))
            {
                string key = string.IsNullOrEmpty(tag.Tag) ? info.Name : tag.Tag;
                members.Add(new Member { Key = key, Type = type, Field = field, Property = property });
            }
        }
    }
}
