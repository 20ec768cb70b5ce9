/*
 * Turns one text line into an action on the running scene and a reply string. Run splits the line
 * into words, drops blank and '#' lines, and hands the lowercased command and its arguments to
 * Execute, catching every exception as an "error:" reply. Commands that name objects go through
 * Object. Commands that name members go through Resolve, then Member or Call, which find a
 * component or type by class name and reach its fields, properties or methods by reflection with
 * the Members flags. String arguments become typed values through Convert, and results come back
 * as text through Format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's commands, one line each, by object name, component and member. Run returns what
    /// the screen shows after the command.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Lets get, set and call reach private and static members as well as public instance ones;
        /// FlattenHierarchy adds the public and protected static members of base types.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Execute returns this text for "help" and appends it to the reply for an unknown command
        /// word.
        /// </summary>
        public const string Help =
            "scene <name> | frames [n] | type <object> <text> | click <object> <Component.Method> [args] | " +
            "call <object> <Component.Method> [args] | key down|up|tap <KeyCode> | axis <name> <value> | " +
            "mouse <dx> <dy> | move <object> <x> <y> <z> | set <object> <Component.member> <value> | " +
            "get|show <object> [<Component.member>] | texts | map | tree [object] | quit";

        /// <summary>
        /// A line whose first word starts with '#' counts as a comment and yields an empty reply,
        /// like a blank line. Only the command word is lowercased; the arguments keep their case
        /// for object, type and member names.
        /// </summary>
        public static string Run(string line)
        {
            List<string> words = Split(line);
            if (words.Count == 0 || words[0].StartsWith("#"))
            {
                return "";
            }
            // Every failure comes back as an "error:" reply instead of escaping to the caller.
            // That includes a missing argument (indexing past the end of the argument list
            // throws), a bad number and an unknown name.
            try
            {
                return Execute(words[0].ToLowerInvariant(), words.Skip(1).ToList());
            }
            catch (TargetInvocationException e)
            {
                // Reflection wraps an exception thrown inside an invoked method or property, so
                // the inner exception's type and message are reported instead of the wrapper's.
                return "error: " + e.InnerException?.GetType().Name + ": " + e.InnerException?.Message;
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        /// <summary>
        /// a holds the words after the command word. Cases index it directly, so too few arguments
        /// throws, and Run turns that into an error reply.
        /// </summary>
        static string Execute(string command, List<string> a)
        {
            switch (command)
            {
                case "scene":
                    // An unknown scene name is reported together with the known names, and the
                    // current scene is left as it is, because the lookup runs before
                    // StandIn.Reset.
                    if (!Program.Scenes.TryGetValue(a[0], out Action build))
                    {
                        return "no scene " + a[0] + "; scenes: " + string.Join(", ", Program.Scenes.Keys);
                    }
                    StandIn.Reset();
                    build();
                    return "scene " + a[0] + ": " + StandIn.Roots().Length + " root objects";
                case "frames":
                    // Without a count one frame runs. The time reply uses at most three decimals
                    // with invariant formatting, e.g. 1.5 gives "1.5" and 2 gives "2".
                    StandIn.Frames(a.Count > 0 ? int.Parse(a[0]) : 1);
                    return "time " + Time.time.ToString("0.###", CultureInfo.InvariantCulture);
                case "type":
                {
                    // A component whose class is named InputField wins; otherwise the first
                    // component with any public property named text is used, and First throws if
                    // there is none. The text is the remaining words joined by single spaces, so a
                    // quoted word is needed to keep runs of spaces.
                    Component field = StandIn.Components(Object(a[0])).FirstOrDefault(c => c.GetType().Name == "InputField")
                        ?? StandIn.Components(Object(a[0])).First(c => c.GetType().GetProperty("text") != null);
                    field.GetType().GetProperty("text").SetValue(field, string.Join(" ", a.Skip(1)));
                    // The reply reads the property back, so it shows the value the component now
                    // holds.
                    return a[0] + ": " + Format(field.GetType().GetProperty("text").GetValue(field));
                }
                case "click":
                case "call":
                    // click and call behave the same. If the first argument is a Type.member path
                    // that names no object, the call is static and its arguments start one word
                    // earlier. For example, "call Player PlayerInventory.Foo 3" resolves the
                    // object Player, the path PlayerInventory.Foo and the arguments ["3"].
                    return Static(a[0]) ? Call(null, a[0], a.Skip(1).ToList()) : Call(Object(a[0]), a[1], a.Skip(2).ToList());
                case "key":
                {
                    // The key name is parsed case-insensitively, and any mode word other than down
                    // or up taps the key.
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                    if (a[0] == "down")
                    {
                        StandIn.KeyDown(key);
                    }
                    else if (a[0] == "up")
                    {
                        StandIn.KeyUp(key);
                    }
                    else
                    {
                        StandIn.Tap(key);
                    }
                    return "key " + a[0] + " " + key;
                }
                case "axis":
                    // Parse<float> goes through Convert with the invariant culture, so "0.5"
                    // parses the same under any system locale.
                    StandIn.SetAxis(a[0], Parse<float>(a[1]));
                    return "axis " + a[0] + " = " + a[1];
                case "mouse":
                    StandIn.MoveMouse(Parse<float>(a[0]), Parse<float>(a[1]));
                    return "mouse moves " + a[0] + " " + a[1] + " next frame";
                case "move":
                {
                    Transform t = Object(a[0]).transform;
                    // The position is set in world space, and the reply formats it back from the
                    // transform.
                    t.position = new Vector3(Parse<float>(a[1]), Parse<float>(a[2]), Parse<float>(a[3]));
                    return a[0] + " at " + Format(t.position);
                }
                case "set":
                {
                    // set <object> <Component.member> <value>, or set <Type.member> <value> for a static one.
                    int at = Static(a[0]) ? 0 : 1;
                    // at is the index of the member path: 0 for a static member with no object, 1
                    // after an object name. For example, "set Player CFPSController.WALK_SPEED 4"
                    // gives at = 1, and "4" is converted to the field's type.
                    GameObject go = at == 0 ? null : Object(a[0]);
                    Member(go, a[at], out object target, out MemberInfo member);
                    // The target type comes from the member itself, so the same text can become a
                    // float, an enum, a Vector3 or an object reference.
                    Type type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                    // The value words are joined back together, so "set Player Transform.position
                    // 1 2 3" yields the string "1 2 3", which Convert splits into (1, 2, 3).
                    object value = Convert(string.Join(" ", a.Skip(at + 1)), type);
                    if (member is FieldInfo field)
                    {
                        field.SetValue(target, value);
                    }
                    else
                    {
                        ((PropertyInfo)member).SetValue(target, value);
                    }
                    // The reply repeats the object and member words, then the converted value
                    // rather than the raw text.
                    return string.Join(" ", a.Take(at + 1)) + " = " + Format(value);
                }
                case "get":
                case "show":
                {
                    int at = Static(a[0]) ? 0 : 1;
                    // An object name with no member path prints the object's summary through Show
                    // instead of a single value.
                    if (at == 1 && a.Count == 1)
                    {
                        return Show(Object(a[0]));
                    }
                    Member(at == 0 ? null : Object(a[0]), a[at], out object target, out MemberInfo member);
                    object value = member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target);
                    return string.Join(" ", a.Take(at + 1)) + " = " + Format(value);
                }
                case "texts":
                    return Texts();
                case "map":
                    return DungeonScene.MapText();
                case "tree":
                {
                    var sb = new StringBuilder();
                    // With an argument only that object's subtree is printed; otherwise every root
                    // returned by StandIn.Roots is printed.
                    foreach (GameObject root in a.Count > 0 ? new[] { Object(a[0]) } : StandIn.Roots())
                    {
                        Tree(root.transform, 0, sb);
                    }
                    // TrimEnd drops the newline that ends the last tree line.
                    return sb.ToString().TrimEnd();
                }
                case "quit":
                    Application.Quit();
                    return "quit";
                case "help":
                    return Help;
                default:
                    return "unknown command " + command + "; " + Help;
            }
        }

        // Words split by spaces; "double quotes" keep spaces.
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            // any records whether the current word has begun. An empty pair of quotes therefore
            // still yields an empty word, while a run of spaces yields none.
            bool quoted = false, any = false;
            // Quote marks are dropped and may open or close mid-word: a"b c"d becomes the single
            // word "ab cd". An unclosed quote runs to the end of the line. Only ' ' separates
            // words; a tab stays inside the word.
            foreach (char c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        // An active object by name first, then an inactive one; "Parent/Child" for a path.
        static GameObject Object(string name)
        {
            // slash > 0 means a name that begins with '/' is looked up whole. Otherwise the part
            // before the first slash is resolved as a plain name, and Transform.Find takes the
            // rest, which may hold more slashes, e.g. "Player/LeanPivot/Camera".
            int slash = name.IndexOf('/');
            if (slash > 0)
            {
                Transform child = Object(name.Substring(0, slash)).transform.Find(name.Substring(slash + 1));
                return child != null ? child.gameObject : throw new ArgumentException("no object " + name);
            }
            // GameObject.Find returns only active objects, so StandIn.Find is the fallback for
            // inactive ones.
            GameObject go = GameObject.Find(name) ?? StandIn.Find(name);
            return go != null ? go : throw new ArgumentException("no object " + name);
        }

        /// <summary>
        /// Type lookups for static members, and for components absent from an object, search only
        /// these two assemblies.
        /// </summary>
        static IEnumerable<Type> AllTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(asm => asm.GetName().Name == "UnityEngine" || asm.GetName().Name == "Assembly-CSharp")
            .SelectMany(asm => asm.GetTypes());

        // "Type.member" with no object before it, when no object has that name: a static member.
        static bool Static(string word) => word.Contains('.') && GameObject.Find(word) == null && StandIn.Find(word) == null;

        // "Component.member": the object's component by class name, or the named type for a static member.
        static Type Resolve(GameObject go, string path, out object target, out string name)
        {
            // The split is at the last dot, so the type part may carry a namespace:
            // "UnityEngine.Time.timeScale" gives the type "UnityEngine.Time" and the member
            // "timeScale". A path with no dot makes Substring throw, and Run reports that.
            int dot = path.LastIndexOf('.');
            string typeName = path.Substring(0, dot);
            name = path.Substring(dot + 1);
            // A component matches by its short or full class name, and the first match wins.
            // target stays null when the object has none.
            target = go == null ? null : StandIn.Components(go).FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
            // When the object has no matching component, the type is still looked up by name, so
            // its static members work with a null target.
            return target?.GetType() ?? AllTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName)
                ?? throw new ArgumentException("no component " + typeName + (go == null ? "" : " on " + go.name));
        }

        static void Member(GameObject go, string path, out object target, out MemberInfo member)
        {
            Type type = Resolve(go, path, out target, out string name);
            // Fields are tried before properties. The cast gives both sides of ?? the common type
            // MemberInfo.
            member = (MemberInfo)type.GetField(name, Members) ?? type.GetProperty(name, Members)
                ?? throw new ArgumentException("no member " + name + " on " + type.Name);
        }

        static string Call(GameObject go, string path, List<string> args)
        {
            Type type = Resolve(go, path, out object target, out string name);
            // An overload is chosen only by name and argument count, taking the first match in
            // GetMethods order. Two overloads with equal counts are not told apart by argument
            // types.
            MethodInfo method = type.GetMethods(Members).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Count)
                ?? throw new ArgumentException("no method " + name + " with " + args.Count + " arguments on " + type.Name);
            ParameterInfo[] ps = method.GetParameters();
            // Each argument string is converted to its parameter's type. A static method gets a
            // null target even when it was reached through an object.
            object result = method.Invoke(method.IsStatic ? null : target, ps.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
            // A void method replies "... done"; any other method replies with " = " and its
            // formatted return value.
            return (go == null ? "" : go.name + " ") + path + (method.ReturnType == typeof(void) ? " done" : " = " + Format(result));
        }

        static T Parse<T>(string s) => (T)Convert(s, typeof(T));

        /// <summary>
        /// The checks run in order: strings pass through, enums parse by name ignoring case, and
        /// Vector3 takes three numbers split on spaces, commas and parentheses, so "(1, 2, 3)" and
        /// "1,2,3" both give (1, 2, 3). Fewer than three numbers throws.
        /// </summary>
        static object Convert(string s, Type type)
        {
            if (type == typeof(string))
            {
                return s;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, s, true);
            }
            if (type == typeof(Vector3))
            {
                float[] v = s.Split(new[] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries).Select(Parse<float>).ToArray();
                return new Vector3(v[0], v[1], v[2]);
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // For object references "null" clears the value; any other text is an object name
                // or path.
                if (s == "null")
                {
                    return null;
                }
                GameObject go = Object(s);
                // A GameObject parameter gets the object itself; any other Unity type gets the
                // object's first component of that type, and First throws if it has none.
                return type == typeof(GameObject) ? (object)go : StandIn.Components(go).First(c => type.IsInstanceOfType(c));
            }
            // Everything else, such as ints, floats and bools, goes through ChangeType with the
            // invariant culture; types it cannot convert throw an error that Run reports.
            return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        }

        static string Format(object value)
        {
            // Case order matters: strings must match before IEnumerable, since a string is also a
            // sequence of chars.
            switch (value)
            {
                case null:
                    return "null";
                case UnityEngine.Object o:
                    // The object's truth test is false for a destroyed Unity object, so one that
                    // is gone prints as "null" like a real null.
                    return o ? o.name : "null";
                case string s:
                    return "\"" + s + "\"";
                case float f:
                    return f.ToString("0.###", CultureInfo.InvariantCulture);
                case Vector3 v:
                    return "(" + Format(v.x) + ", " + Format(v.y) + ", " + Format(v.z) + ")";
                case Quaternion q:
                    return "euler " + Format(q.eulerAngles);
                case IEnumerable items:
                    List<object> list = items.Cast<object>().ToList();
                    // Collections show their count and at most ten formatted items, each formatted
                    // recursively. Twelve items print as "[12: " with the first ten and ", ...]".
                    return "[" + list.Count + ": " + string.Join(", ", list.Take(10).Select(Format)) + (list.Count > 10 ? ", ..." : "") + "]";
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// One summary line for the object's transform and hierarchy, then one line per component
        /// other than Transform, marking disabled Behaviours and showing any string text property.
        /// </summary>
        static string Show(GameObject go)
        {
            Transform t = go.transform;
            var sb = new StringBuilder();
            sb.Append(go.name).Append(go.activeInHierarchy ? " (active)" : " (inactive)")
                .Append(" at ").Append(Format(t.position)).Append(", ").Append(Format(t.rotation))
                .Append(", scale ").Append(Format(t.localScale))
                .Append(", parent ").Append(t.parent != null ? t.parent.name : "none")
                .Append(", ").Append(t.childCount).Append(" children");
            foreach (Component c in StandIn.Components(go).Where(c => !(c is Transform)))
            {
                sb.Append("\n  ").Append(c.GetType().Name);
                if (c is Behaviour b && !b.enabled)
                {
                    sb.Append(" (disabled)");
                }
                // Passing typeof(string) matches only a text property whose type is string.
                PropertyInfo text = c.GetType().GetProperty("text", typeof(string));
                if (text != null)
                {
                    sb.Append(" text ").Append(Format(text.GetValue(c)));
                }
            }
            return sb.ToString();
        }

        // Every active component with a string text (UI texts, input fields, 3D text).
        static string Texts()
        {
            var sb = new StringBuilder();
            // FindObjectsOfType skips inactive objects. The check below also drops disabled
            // Behaviours, and the text is printed raw, not quoted.
            foreach (Component c in UnityEngine.Object.FindObjectsOfType(typeof(Component)).Cast<Component>())
            {
                PropertyInfo text = c.GetType().GetProperty("text", typeof(string));
                if (text != null && !(c is Behaviour b && !b.enabled))
                {
                    sb.Append(c.name).Append(": ").Append(text.GetValue(c)).Append('\n');
                }
            }
            return sb.Length == 0 ? "(no texts)" : sb.ToString().TrimEnd();
        }

        static void Tree(Transform t, int depth, StringBuilder sb)
        {
            // Each level indents by two spaces. "(off)" comes from activeSelf, so a child that is
            // itself active under an inactive parent shows no mark.
            sb.Append(' ', depth * 2).Append(t.name).Append(t.gameObject.activeSelf ? "" : " (off)").Append('\n');
            foreach (Transform child in t)
            {
                Tree(child, depth + 1, sb);
            }
        }
    }
}
