// Stand-in for the Unity engine: JsonUtility and ISerializationCallbackReceiver (public and [SerializeField] fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint ? 0 : -1);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        /// <summary>
        /// Any type is built here, UnityEngine.Object types included, whereas Unity's JsonUtility
        /// throws for MonoBehaviour and ScriptableObject types and points to FromJsonOverwrite
        /// instead.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var reader = new Reader(json);
            var tree = reader.Value();
            if (!(tree is Dictionary<string, object>)) throw new ArgumentException("JSON parse error: the root must be an object.");
            return ReadObject((Dictionary<string, object>)tree, type);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Supported(f.FieldType)) continue;
                    yield return f;
                }
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool Supported(Type t)
        {
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && Supported(e);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            // Fields typed as UnityEngine.Object are left out of the JSON in this stub, while
            // Unity's ToJson writes such a reference as an object holding its instance id.
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
            return t.IsValueType || t.IsSerializable;
        }

        static void NewLine(StringBuilder sb, int indent)
        {
            if (indent < 0) return;
            sb.Append('\n').Append(' ', indent * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, int indent)
        {
            var receiver = obj as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnBeforeSerialize();
            sb.Append('{');
            var first = true;
            int inner = indent < 0 ? -1 : indent + 1;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, inner);
                WriteString(sb, f.Name);
                sb.Append(indent < 0 ? ":" : ": ");
                WriteValue(sb, f.GetValue(obj), f.FieldType, inner);
            }
            if (!first) NewLine(sb, indent);
            sb.Append('}');
        }

        /// <summary>
        /// A null nested object comes out as {} with no fields in this stub; Unity's serializer
        /// writes the fields of a default instance instead.
        /// </summary>
        static void WriteValue(StringBuilder sb, object value, Type type, int indent)
        {
            var e = ElementType(type);
            if (e != null)
            {
                sb.Append('[');
                var first = true;
                int inner = indent < 0 ? -1 : indent + 1;
                if (value != null)
                    foreach (var item in (IEnumerable)value)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        NewLine(sb, inner);
                        WriteValue(sb, item, e, inner);
                    }
                if (!first) NewLine(sb, indent);
                sb.Append(']');
            }
            else if (type == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type.IsEnum) sb.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
            else if (type == typeof(float)) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(char)) sb.Append((int)(char)value);
            else if (type.IsPrimitive) sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value == null) sb.Append("{}");
            else WriteObject(sb, value, indent);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static object Create(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return FormatterServices.GetUninitializedObject(type);
        }

        static object ReadObject(Dictionary<string, object> node, Type type)
        {
            var obj = Create(type);
            foreach (var f in Fields(type))
            {
                object v;
                if (node.TryGetValue(f.Name, out v)) f.SetValue(obj, ReadValue(v, f.FieldType, f.GetValue(obj)));
            }
            var receiver = obj as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnAfterDeserialize();
            return obj;
        }

        static object ReadValue(object node, Type type, object current)
        {
            var e = ElementType(type);
            if (e != null)
            {
                var items = node as List<object>;
                if (items == null) return current;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (var item in items) list.Add(ReadValue(item, e, null));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(e, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (type == typeof(string)) return node is string ? node : current;
            if (type == typeof(bool)) return node is bool ? node : current;
            var number = node as Number;
            if (type.IsEnum) return number == null ? current : Enum.ToObject(type, long.Parse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture));
            if (type.IsPrimitive)
            {
                if (number == null) return current ?? Activator.CreateInstance(type);
                if (type == typeof(float) || type == typeof(double))
                    return Convert.ChangeType(double.Parse(number.Text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                if (type == typeof(char)) return (char)long.Parse(number.Text, CultureInfo.InvariantCulture);
                decimal d;
                if (!decimal.TryParse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return current;
                return Convert.ChangeType(Math.Truncate(d), type, CultureInfo.InvariantCulture);
            }
            var child = node as Dictionary<string, object>;
            return child == null ? current : ReadObject(child, type);
        }

        class Number { public string Text; }

        class Reader
        {
            readonly string s;
            int i;

            public Reader(string text) { s = text; }

            void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

            Exception Error() { return new ArgumentException("JSON parse error at position " + i + "."); }

            void Expect(char c)
            {
                Skip();
                if (i >= s.Length || s[i] != c) throw Error();
                i++;
            }

            public object Value()
            {
                Skip();
                if (i >= s.Length) throw Error();
                var c = s[i];
                if (c == '{')
                {
                    i++;
                    var map = new Dictionary<string, object>();
                    Skip();
                    if (i < s.Length && s[i] == '}') { i++; return map; }
                    while (true)
                    {
                        Skip();
                        var key = String();
                        Expect(':');
                        map[key] = Value();
                        Skip();
                        if (i < s.Length && s[i] == ',') { i++; continue; }
                        Expect('}');
                        return map;
                    }
                }
                if (c == '[')
                {
                    i++;
                    var list = new List<object>();
                    Skip();
                    if (i < s.Length && s[i] == ']') { i++; return list; }
                    while (true)
                    {
                        list.Add(Value());
                        Skip();
                        if (i < s.Length && s[i] == ',') { i++; continue; }
                        Expect(']');
                        return list;
                    }
                }
                if (c == '"') return String();
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;
                var start = i;
                while (i < s.Length && "+-.0123456789eE".IndexOf(s[i]) >= 0) i++;
                if (start == i) throw Error();
                return new Number { Text = s.Substring(start, i - start) };
            }

            bool Word(string w)
            {
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
                i += w.Length;
                return true;
            }

            string String()
            {
                if (i >= s.Length || s[i] != '"') throw Error();
                i++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (i >= s.Length) throw Error();
                    var c = s[i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (i >= s.Length) throw Error();
                    c = s[i++];
                    switch (c)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (i + 4 > s.Length) throw Error();
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
                            i += 4;
                            break;
                        default: sb.Append(c); break;
                    }
                }
            }
        }
    }
}
