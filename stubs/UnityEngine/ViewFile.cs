// Stand-in for the Unity engine: builds the object tree a prefab held from a view file (the one parser; used by
// Resources.Load). One line an object, two spaces of indent a level, '#' starts a comment line:
//   Name : Component, Component(field=relative/path, other=a/b;c)
// Component types are found by name (or full name) across the loaded assemblies. A field given in parentheses is
// set by reflection, after the whole tree is built, to the object at that path below the line's object ("." is the
// object itself, ".." its parent): the GameObject, its Transform, or its component of the field's type; an array or
// List field takes several paths separated by ';'. A field of enum, bool, number or string type takes the literal
// value instead (Comp(mode=ONCE, loop=true, speed=1.5, key=ID_TITLE)), and an item of a plain class with a string
// field Name (or name) is made new with that name (UITransition(Transitions=In;Out) gives two empty transitions); braces after
// the name fill its array of such items the same way (Transitions=Move{Moveup};Flying{Scaler;Alpha} gives the
// transitions their named, empty tracks). An
// AnimationCurve field takes its keys as time:value pairs separated by ';', with smooth tangents as AddKey gives
// them (CarTorque(_torqueCurve=0:150;4500:380;7200:330)), and a Mesh field a new empty mesh of the given name
// (MeshFilter(sharedMesh=car_part_tire_street_225_25_17_a)): a mesh asset the object refers to by name; an
// AnimationClip field likewise takes a new empty clip of the given name, with the events at its start named in
// braces after it, in their order, each with the string it sends in parentheses if it has one
// (Animation(_clips=EffectTransition{SetupCards}, _clipNames=EffectTransition), Animation(_clip=Reveal{Say(hi);Done}));
// a Color field r;g;b or r;g;b;a (UISprite(_color=0.9;0.1;0.1)). A field of a class made from a component and a method
// name (the UI toolkit's EventDelegate) takes path:Method, the component there that has the method
// (UIInput(onSubmit=..:OnNameSubmitted)).
// After the name (which may hold spaces) an object may have a place, a tag and its active state, each a word with
// its values in parentheses:  AiWaypoint_01 at(0, 0, 120) rot(0, 90, 0) tag(Player) : AiCubicBezSplineNode
// at = local position, rot = local Euler angles in degrees, tag = the GameObject's tag, active(false) = saved
// inactive (as a prefab keeps the templates its code copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    internal static class ViewFile
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        sealed class Binding
        {
            public Component Target;
            public string Field;
            public string Paths;
            public int Line;
        }

        internal static GameObject Build(string[] lines, string source)
        {
            GameObject root = null;
            List<GameObject> open = new List<GameObject>();
            List<Binding> bindings = new List<Binding>();
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n];
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart(' ').Length) / 2;
                int colon = text.IndexOf(':');
                string name = (colon < 0 ? text : text.Substring(0, colon)).Trim();
                List<Match> words = new List<Match>();
                for (Match m = PlaceWord.Match(name); m.Success; m = PlaceWord.Match(name))
                {
                    words.Add(m);
                    name = name.Substring(0, m.Index);
                }
                GameObject go = new GameObject(name, false);
                if (depth == 0)
                {
                    if (root != null)
                    {
                        Debug.LogError(source + ":" + (n + 1) + ": a view has one root object; '" + name + "' is ignored");
                        continue;
                    }
                    root = go;
                    open.Clear();
                }
                else
                {
                    if (root == null || depth > open.Count)
                    {
                        Debug.LogError(source + ":" + (n + 1) + ": '" + name + "' is indented below no object");
                        depth = open.Count;
                        if (root == null) continue;
                    }
                    go.transform.SetParent(open[depth - 1].transform, false);
                    open.RemoveRange(depth, open.Count - depth);
                }
                open.Add(go);
                foreach (Match m in words) Place(go, m.Groups[1].Value, m.Groups[2].Value, source, n + 1);
                if (colon >= 0) AddComponents(go, text.Substring(colon + 1), bindings, source, n + 1);
            }
            foreach (Binding b in bindings) Bind(b, source);
            return root;
        }

        // The last word after an object's name: at(x, y, z), rot(x, y, z), tag(T) or active(false).
        static readonly Regex PlaceWord = new Regex(@"\s+(at|rot|tag|active)\(([^()]*)\)$");

        static void Place(GameObject go, string key, string value, string source, int line)
        {
            if (key == "tag")
            {
                go.tag = value.Trim();
                return;
            }
            if (key == "active")
            {
                go.SetActive(value.Trim() != "false");
                return;
            }
            string[] parts = value.Split(',');
            float x, y, z;
            if (parts.Length != 3
                || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
            {
                Debug.LogError(source + ":" + line + ": '" + key + "(" + value + ")' takes three numbers");
                return;
            }
            if (key == "at") go.transform.localPosition = new Vector3(x, y, z);
            else go.transform.localEulerAngles = new Vector3(x, y, z);
        }

        static void AddComponents(GameObject go, string list, List<Binding> bindings, string source, int line)
        {
            foreach (string entry in SplitTopLevel(list))
            {
                string typeName = entry;
                string args = null;
                int paren = entry.IndexOf('(');
                if (paren >= 0)
                {
                    typeName = entry.Substring(0, paren).Trim();
                    int close = entry.LastIndexOf(')');
                    args = entry.Substring(paren + 1, (close > paren ? close : entry.Length) - paren - 1);
                }
                if (typeName.Length == 0) continue;
                Type type = FindType(typeName);
                if (type == null)
                {
                    Debug.LogError(source + ":" + line + ": no component type '" + typeName + "'");
                    continue;
                }
                Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                if (args == null) continue;
                foreach (string arg in args.Split(','))
                {
                    int eq = arg.IndexOf('=');
                    if (eq < 0) continue;
                    bindings.Add(new Binding { Target = c, Field = arg.Substring(0, eq).Trim(), Paths = arg.Substring(eq + 1).Trim(), Line = line });
                }
            }
        }

        static List<string> SplitTopLevel(string list)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < list.Length; i++)
            {
                char ch = list[i];
                if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if (ch == ',' && depth == 0)
                {
                    parts.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(list.Substring(start).Trim());
            return parts;
        }

        internal static Type FindType(string name)
        {
            Type found;
            if (_types.TryGetValue(name, out found)) return found;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
                    if (t.FullName == name || t.Name == name)
                    {
                        found = t;
                        break;
                    }
                }
                if (found != null) break;
            }
            if (found != null) _types[name] = found;
            return found;
        }

        static void Bind(Binding b, string source)
        {
            FieldInfo field = null;
            for (Type t = b.Target.GetType(); t != null && field == null; t = t.BaseType) field = t.GetField(b.Field, FieldFlags);
            if (field == null)
            {
                Debug.LogError(source + ":" + b.Line + ": " + b.Target.GetType().Name + " has no field '" + b.Field + "'");
                return;
            }
            Type fieldType = field.FieldType;
            Type element = fieldType.IsArray ? fieldType.GetElementType()
                : fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>) ? fieldType.GetGenericArguments()[0] : null;
            if (element == null)
            {
                field.SetValue(b.Target, Resolve(b, b.Paths, fieldType, source));
                return;
            }
            field.SetValue(b.Target, ResolveList(b, b.Paths, fieldType, element, source));
        }

        static IList ResolveList(Binding b, string paths, Type listType, Type element, string source)
        {
            List<string> items = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= paths.Length; i++)
            {
                if (i == paths.Length || (paths[i] == ';' && depth == 0))
                {
                    items.Add(paths.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (paths[i] == '{') depth++;
                else if (paths[i] == '}') depth--;
            }
            IList list = listType.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(listType);
            for (int i = 0; i < items.Count; i++)
            {
                object value = Resolve(b, items[i], element, source);
                if (listType.IsArray) list[i] = value; else list.Add(value);
            }
            return list;
        }

        // The string name field of a plain class that a view makes new from a name, else null.
        static FieldInfo NameField(Type type)
        {
            FieldInfo nameField = type.GetField("Name") ?? type.GetField("name");
            return type.IsClass && !typeof(Object).IsAssignableFrom(type) && nameField != null && nameField.FieldType == typeof(string)
                && type.GetConstructor(Type.EmptyTypes) != null ? nameField : null;
        }

        static object Resolve(Binding b, string path, Type type, string source)
        {
            if (type == typeof(string)) return path;
            if (type == typeof(AnimationCurve)) return Curve(b, path, source);
            if (type == typeof(Color)) return Tint(b, path, source);
            if (type == typeof(Mesh)) return new Mesh { name = path };
            if (type == typeof(AnimationClip))
            {
                int brace = path.IndexOf('{');
                if (brace < 0) return new AnimationClip { name = path };
                string[] events = path.Substring(brace + 1).TrimEnd('}').Split(';');
                return new AnimationClip { name = path.Substring(0, brace).Trim(), events = Array.ConvertAll(events, e =>
                {
                    string[] call = e.Trim().TrimEnd(')').Split('(');
                    return new AnimationEvent { functionName = call[0].Trim(), stringParameter = call.Length > 1 ? call[1] : null };
                }) };
            }
            if (type.IsEnum || type.IsPrimitive || type == typeof(decimal))
            {
                try
                {
                    return type.IsEnum ? Enum.Parse(type, path, true) : Convert.ChangeType(path, type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    Debug.LogError(source + ":" + b.Line + ": '" + path + "' is no " + type.Name + " for " + b.Field);
                    return Activator.CreateInstance(type);
                }
            }
            FieldInfo nameField = NameField(type);
            if (nameField != null)
            {
                object item = Activator.CreateInstance(type);
                int brace = path.IndexOf('{');
                nameField.SetValue(item, brace < 0 ? path : path.Substring(0, brace).Trim());
                if (brace >= 0 && path.EndsWith("}"))
                {
                    string inner = path.Substring(brace + 1, path.Length - brace - 2);
                    foreach (FieldInfo f in type.GetFields())
                    {
                        if (f.FieldType.IsArray && NameField(f.FieldType.GetElementType()) != null)
                            f.SetValue(item, ResolveList(b, inner, f.FieldType, f.FieldType.GetElementType(), source));
                    }
                }
                return item;
            }
            int colon = path.LastIndexOf(':');
            ConstructorInfo call = colon < 0 ? null : type.GetConstructor(new[] { typeof(MonoBehaviour), typeof(string) });
            if (call != null)
            {
                string method = path.Substring(colon + 1).Trim();
                Transform at = Walk(b, path.Substring(0, colon), source);
                MonoBehaviour target = at == null ? null : Array.Find(at.GetComponents<MonoBehaviour>(), m => m.GetType().GetMethod(method, Type.EmptyTypes) != null);
                if (at != null && target == null) Debug.LogError(source + ":" + b.Line + ": '" + path + "' has no method " + method + " for " + b.Field);
                return target == null ? null : call.Invoke(new object[] { target, method });
            }
            Transform t = Walk(b, path, source);
            if (t == null) return null;
            if (type.IsAssignableFrom(typeof(GameObject))) return t.gameObject;
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c == null) Debug.LogError(source + ":" + b.Line + ": '" + path + "' has no " + type.Name + " for " + b.Field);
                return c;
            }
            Debug.LogError(source + ":" + b.Line + ": field " + b.Field + " of type " + type.Name + " takes no object");
            return null;
        }

        // The object at that path below the binding's object (logged when there is none).
        static Transform Walk(Binding b, string path, string source)
        {
            Transform t = b.Target.transform;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0 || part == ".") continue;
                t = part == ".." ? t.parent : t.Find(part);
                if (t == null) break;
            }
            if (t == null) Debug.LogError(source + ":" + b.Line + ": no object at '" + path + "' for " + b.Field);
            return t;
        }

        static Color Tint(Binding b, string rgba, string source)
        {
            string[] parts = rgba.Split(';');
            float[] c = { 1f, 1f, 1f, 1f };
            bool read = parts.Length == 3 || parts.Length == 4;
            for (int i = 0; read && i < parts.Length; i++)
            {
                read = float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out c[i]);
            }
            if (!read) Debug.LogError(source + ":" + b.Line + ": '" + rgba + "' is no r;g;b[;a] colour for " + b.Field);
            return new Color(c[0], c[1], c[2], c[3]);
        }

        static AnimationCurve Curve(Binding b, string keys, string source)
        {
            AnimationCurve curve = new AnimationCurve();
            foreach (string key in keys.Split(';'))
            {
                string[] pair = key.Split(':');
                float time, value;
                if (pair.Length != 2 || !float.TryParse(pair[0], NumberStyles.Float, CultureInfo.InvariantCulture, out time)
                    || !float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    Debug.LogError(source + ":" + b.Line + ": '" + key + "' is no time:value key for " + b.Field);
                    continue;
                }
                curve.AddKey(time, value);
            }
            return curve;
        }
    }
}
