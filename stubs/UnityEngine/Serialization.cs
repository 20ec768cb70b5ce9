// Stands in for the Unity engine (UnityEngine.dll): the serializer behind Instantiate, scene defaults and JsonUtility. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
    // Which fields Unity keeps and how their values are copied.
    internal static class Serializer
    {
        const int MaxDepth = 10;
        static readonly Assembly Own = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static bool IsOwn(Type t) => t.Assembly == Own;

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        // A [Serializable] class or struct of the project's (not the runtime's collections).
        static bool IsRecord(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !t.IsAbstract && !t.IsInterface && (t.Namespace == null || !t.Namespace.StartsWith("System"))
            && (t.IsSerializable || (t.IsValueType && IsOwn(t)));

        internal static bool IsSerializable(Type t)
        {
            if (t.IsArray || IsList(t))
            {
                if (t.IsArray && t.GetArrayRank() != 1)
                {
                    return false;
                }
                Type e = ElementType(t);
                return !e.IsArray && !IsList(e) && IsSerializable(e);
            }
            return IsPlain(t) || typeof(Object).IsAssignableFrom(t) || IsRecord(t);
        }

        // Public fields and [SerializeField] ones of serializable kinds; for the stand-in's own
        // components and structs (whose state Unity keeps natively), every such field.
        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] found))
            {
                return found;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false) || IsOwn(t)) && !f.IsInitOnly && !f.IsNotSerialized
                        && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            found = list.ToArray();
            s_Fields[type] = found;
            return found;
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return FormatterServices.GetUninitializedObject(t);
        }

        // What a scene load leaves in a null field: empty arrays and lists, new [Serializable] records.
        static object Default(Type t, int depth)
        {
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (IsList(t))
            {
                return Activator.CreateInstance(t);
            }
            if (IsRecord(t) && !t.IsValueType && depth < MaxDepth)
            {
                object o = New(t);
                FillDefaults(o, depth + 1);
                return o;
            }
            return null;
        }

        static void FillDefaults(object o, int depth)
        {
            if (IsOwn(o.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                object v = f.GetValue(o);
                if (v == null)
                {
                    f.SetValue(o, Default(f.FieldType, depth));
                }
                else if (IsRecord(f.FieldType) && !f.FieldType.IsValueType && depth < MaxDepth)
                {
                    FillDefaults(v, depth + 1);
                }
            }
        }

        internal static void ApplyDefaults(object o) => FillDefaults(o, 0);

        // A serialized copy: records deep, object references remapped through map when they point
        // inside the copied hierarchy.
        internal static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                return v is Object o && map.TryGetValue(o, out Object mapped) ? mapped : v;
            }
            if (v == null)
            {
                return IsSerializable(t) ? Default(t, depth) : null;
            }
            if (IsPlain(t) || depth >= MaxDepth)
            {
                return v;
            }
            if (t.IsArray)
            {
                var src = (Array)v;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    dst.SetValue(Copy(src.GetValue(i), t.GetElementType(), map, depth + 1), i);
                }
                return dst;
            }
            if (IsList(t))
            {
                var dst = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    dst.Add(Copy(item, ElementType(t), map, depth + 1));
                }
                return dst;
            }
            if (IsRecord(t) && !(t.IsValueType && IsOwn(t)))
            {
                object dst = New(t);
                CopyFields(v, dst, map, depth + 1);
                return dst;
            }
            return v;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
            }
        }
    }

    // Instantiate: copies the hierarchy and its components' serialized fields.
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            // Only a GameObject, or the GameObject of a Component, can be copied here. Any other
            // Object, such as a ScriptableObject or a Material, leaves source null and ends in the
            // ArgumentException below. Unity clones those objects too.
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (!Object.Alive(source))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyObject(source.transform, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                Serializer.CopyFields(p.Key, p.Value, map, 0);
            }
            root.m_Name = source.m_Name + "(Clone)";
            root.transform.localPosition = position ?? source.transform.position;
            root.transform.localRotation = rotation ?? source.transform.rotation;
            root.transform.localScale = source.transform.localScale;
            if (source.m_ActiveSelf)
            {
                root.m_ActiveSelf = true;
                PlayerLoop.ActivationChanged(root, false);
            }
            return map[original];
        }

        static GameObject CopyObject(Transform src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject from = src.m_GameObject;
            var go = new GameObject(from.m_Name) { tag = from.tag, layer = from.layer, isStatic = from.isStatic };
            go.m_ActiveSelf = parent != null && from.m_ActiveSelf;
            map[from] = go;
            map[src] = go.transform;
            go.transform.m_Parent = parent;
            parent?.m_Children.Add(go.transform);
            go.transform.localPosition = src.localPosition;
            go.transform.localRotation = src.localRotation;
            go.transform.localScale = src.localScale;
            foreach (Component c in from.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                go.m_Components.Add(copy);
                PlayerLoop.Register(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.m_Children)
            {
                CopyObject(child, go.transform, map, pairs);
            }
            return go;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var sb = new StringBuilder();
            WriteRecord(sb, obj, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            // A MonoBehaviour or ScriptableObject type is built here like any other type. Unity
            // throws for those types and takes them only through FromJsonOverwrite.
            var obj = (T)Serializer.New(typeof(T));
            Serializer.ApplyDefaults(obj);
            return (T)Overwrite(json, obj);
        }

        internal static object Overwrite(string json, object obj)
        {
            var parser = new Parser { text = json };
            if (parser.Value() is Dictionary<string, object> values)
            {
                obj = Bind(values, obj);
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }

        static void WriteRecord(StringBuilder sb, object obj, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Serializer.Fields(obj.GetType()))
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                WriteString(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.GetValue(obj), f.FieldType, depth + 1);
            }
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                sb.Append("{\"instanceID\":").Append(v == null ? 0 : v.GetHashCode()).Append('}');
            }
            else if (t == typeof(string))
            {
                WriteString(sb, (string)v ?? "");
            }
            else if (t == typeof(bool))
            {
                sb.Append((bool)v ? "true" : "false");
            }
            else if (t.IsEnum)
            {
                sb.Append(System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
            }
            else if (t.IsPrimitive)
            {
                sb.Append(System.Convert.ToString(v is float fl ? fl.ToString("R", CultureInfo.InvariantCulture) : v, CultureInfo.InvariantCulture));
            }
            else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)v ?? new object[0])
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    WriteValue(sb, item, Serializer.ElementType(t), depth + 1);
                }
                sb.Append(']');
            }
            else
            {
                WriteRecord(sb, v ?? Serializer.New(t), depth);
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        static object Bind(Dictionary<string, object> values, object obj)
        {
            foreach (FieldInfo f in Serializer.Fields(obj.GetType()))
            {
                if (values.TryGetValue(f.Name, out object v))
                {
                    f.SetValue(obj, Convert(v, f.FieldType, f.GetValue(obj)));
                }
            }
            return obj;
        }

        static object Convert(object v, Type t, object current)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                return null;
            }
            if (t == typeof(string))
            {
                return v as string ?? "";
            }
            if (t.IsEnum)
            {
                return v is string name ? Enum.Parse(t, name) : Enum.ToObject(t, System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
            }
            if (t.IsPrimitive)
            {
                return System.Convert.ChangeType(v is bool || v is double ? v : System.Convert.ToDouble(v, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
            }
            if (v is List<object> items && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))))
            {
                Type e = Serializer.ElementType(t);
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        a.SetValue(Convert(items[i], e, null), i);
                    }
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items)
                {
                    list.Add(Convert(item, e, null));
                }
                return list;
            }
            if (v is Dictionary<string, object> record)
            {
                object target = current ?? Serializer.New(t);
                Serializer.ApplyDefaults(target);
                return Bind(record, target);
            }
            return current;
        }

        class Parser
        {
            internal string text;
            int pos;

            void Skip()
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                {
                    pos++;
                }
            }

            internal object Value()
            {
                Skip();
                if (pos >= text.Length)
                {
                    return null;
                }
                char c = text[pos];
                if (c == '{')
                {
                    pos++;
                    var record = new Dictionary<string, object>();
                    Skip();
                    while (pos < text.Length && text[pos] != '}')
                    {
                        Skip();
                        string key = String();
                        Skip();
                        // The character here is skipped as the colon without any check, and
                        // missing braces or commas are passed over in the same way. Unity throws
                        // an ArgumentException on malformed JSON.
                        pos++; // ':'
                        record[key] = Value();
                        Skip();
                        if (pos < text.Length && text[pos] == ',')
                        {
                            pos++;
                            Skip();
                        }
                    }
                    pos++;
                    return record;
                }
                if (c == '[')
                {
                    pos++;
                    var items = new List<object>();
                    Skip();
                    while (pos < text.Length && text[pos] != ']')
                    {
                        items.Add(Value());
                        Skip();
                        if (pos < text.Length && text[pos] == ',')
                        {
                            pos++;
                            Skip();
                        }
                    }
                    pos++;
                    return items;
                }
                if (c == '"')
                {
                    return String();
                }
                int start = pos;
                while (pos < text.Length && ",}] \t\r\n".IndexOf(text[pos]) < 0)
                {
                    pos++;
                }
                string word = text.Substring(start, pos - start);
                if (word == "true" || word == "false")
                {
                    return word == "true";
                }
                if (word == "null")
                {
                    return null;
                }
                return double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            string String()
            {
                var sb = new StringBuilder();
                pos++; // opening quote
                while (pos < text.Length && text[pos] != '"')
                {
                    char c = text[pos++];
                    if (c == '\\')
                    {
                        char e = text[pos++];
                        switch (e)
                        {
                            case 'n': sb.Append('\n'); break;
                            case 'r': sb.Append('\r'); break;
                            case 't': sb.Append('\t'); break;
                            case 'b': sb.Append('\b'); break;
                            case 'f': sb.Append('\f'); break;
                            case 'u':
                                sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber));
                                pos += 4;
                                break;
                            default: sb.Append(e); break;
                        }
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                pos++;
                return sb.ToString();
            }
        }
    }
}
