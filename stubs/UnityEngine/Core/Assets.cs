// Stand-in for the Unity engine: Resources, AssetBundle and the XML prefab loader (plain files under Application.dataPath).
//
// Prefab file (<name>.prefab), XML:
//   <GameObject name="Root" tag="EffectCanvas" layer="5" active="false">
//     <RectTransform anchoredPosition="0,0" sizeDelta="200,100" pivot="0.5,0.5" />   (Transform/RectTransform set the object's own transform)
//     <Image sprite="res:Textures/icon" color="1,1,1,0.5" />                           (any other element: a component, by simple or full type name)
//     <MyScript target="@Child/Icon" items="@Child;@." count="3" mode="Fast" />
//     <GameObject name="Child"> ... </GameObject>                                     (a child object)
//   </GameObject>
// Attributes on a component set its fields (public or private, inherited too) or settable properties by name.
// Values: numbers, true/false, strings, enum names; Vector2/3/4, Quaternion (Euler angles), Rect, Color as comma lists "1,2,3";
// "@path" = the object at that path below the root ("@." = the root): a GameObject, Transform, or the field type's component on it;
// "res:Some/Path" = Resources.Load of the field type (a blank Sprite/Texture2D/Material when the file is missing);
// arrays and List<T>: items separated by ';'. Components are added in document order once all objects exist,
// then values are set. A loaded prefab is a template outside the scene: no messages run on it; Instantiate copies it into the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        /// <summary>
        /// Only the Resources folder directly under Application.dataPath is searched; Unity merges
        /// every folder named Resources in the project.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) =>
            AssetFiles.Load(Application.dataPath + "/Resources", path, systemTypeInstance, cache);
        /// <summary>
        /// Unloads nothing and is done at once; Unity's call frees assets that nothing references
        /// any more and completes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { m_Done = true };
        internal static void ResetCache()
        {
            foreach (var o in cache.Values) if (o is GameObject go) Engine.DestroyNow(go);
            cache.Clear();
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, List<string>> deps = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var todo = new Queue<string>(new[] { assetBundleName });
            while (todo.Count > 0)
                if (deps.TryGetValue(todo.Dequeue(), out var d))
                    foreach (var x in d) if (!all.Contains(x) && !string.Equals(x, assetBundleName, StringComparison.OrdinalIgnoreCase)) { all.Add(x); todo.Enqueue(x); }
            return all.ToArray();
        }

        // <AssetBundleManifest><Bundle name="a"><Dependency>b</Dependency></Bundle>...</AssetBundleManifest>
        internal static AssetBundleManifest Parse(string file)
        {
            var m = new AssetBundleManifest { name = "AssetBundleManifest" };
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement b in doc.DocumentElement.GetElementsByTagName("Bundle"))
            {
                var l = new List<string>();
                foreach (XmlElement d in b.GetElementsByTagName("Dependency")) l.Add(d.InnerText.Trim());
                m.deps[b.GetAttribute("name")] = l;
            }
            return m;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; }
    }

    // A bundle is a folder; its assets are the files in it, named by file name without extension.
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        string folder;
        readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            string full = AssetFiles.Resolve(path);
            if (full == null || !Directory.Exists(full)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            full = Path.GetFullPath(full);
            if (loaded.Exists(b => b.folder == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var ab = new AssetBundle { folder = full, name = Path.GetFileName(full) };
            loaded.Add(ab);
            return ab;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        /// <summary>
        /// Any folder part and extension of the name are dropped, and the first file with that name
        /// at any depth, in ordinal path order, wins; Unity also matches a full asset path exactly.
        /// </summary>
        public Object LoadAsset(string name, Type type) => AssetFiles.Load(folder, Path.GetFileNameWithoutExtension(name), type, cache, true);

        public Object[] LoadAllAssets()
        {
            var l = new List<Object>();
            foreach (var f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                // Each file gives one object: an image gives its Texture2D, never a Sprite, and a
                // name shared by a prefab and an image gives only the prefab; Unity's
                // LoadAllAssets returns every asset and sub-asset, a texture's sprites included.
                var o = AssetFiles.Load(folder, Path.GetFileNameWithoutExtension(f), typeof(Object), cache, true);
                if (o != null && !l.Contains(o)) l.Add(o);
            }
            return l.ToArray();
        }

        /// <summary>
        /// Everything is loaded before this returns and the request is already done; Unity's
        /// request loads in the background over later frames.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest { allAssets = LoadAllAssets(), m_Done = true };

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            // Loaded prefabs are destroyed even on Unload(false); Unity keeps every loaded object
            // alive then and destroys them only on Unload(true).
            foreach (var o in cache.Values)
                if (o is GameObject go) Engine.DestroyNow(go);
                else if (unloadAllLoadedObjects) o.destroyed = true;
            cache.Clear();
            destroyed = true;
        }

        internal static void ResetAll()
        {
            foreach (var b in loaded.ToArray()) b.Unload(true);
            loaded.Clear();
        }
    }

    internal static class AssetFiles
    {
        static readonly string[] images = { ".png", ".jpg", ".jpeg" };

        // Case-insensitive path lookup (asset names in Unity are not case-sensitive).
        internal static string Resolve(string path)
        {
            if (File.Exists(path) || Directory.Exists(path)) return path;
            string dir = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(dir) || dir == path) return null;
            dir = Resolve(dir);
            if (dir == null || !Directory.Exists(dir)) return null;
            string leaf = Path.GetFileName(path);
            return Directory.GetFileSystemEntries(dir).FirstOrDefault(e => string.Equals(Path.GetFileName(e), leaf, StringComparison.OrdinalIgnoreCase));
        }

        static string FindFile(string root, string name, string[] exts, bool anyDepth)
        {
            if (anyDepth)
                return Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal).FirstOrDefault(f =>
                    string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) &&
                    exts.Contains(Path.GetExtension(f).ToLowerInvariant()));
            foreach (var e in exts) { var p = Resolve(root + "/" + name + e); if (p != null && File.Exists(p)) return p; }
            return null;
        }

        internal static Object Load(string root, string name, Type type, Dictionary<string, Object> cache, bool anyDepth = false)
        {
            if (string.IsNullOrEmpty(name) || !Directory.Exists(root)) return null;
            bool any = type == typeof(Object);
            if (type == typeof(AssetBundleManifest) || (any && string.Equals(name, "AssetBundleManifest", StringComparison.OrdinalIgnoreCase)))
            {
                var f = FindFile(root, name, new[] { ".xml" }, anyDepth);
                return f == null ? null : Cached(cache, "manifest:" + f, () => AssetBundleManifest.Parse(f));
            }
            if (any || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                var f = FindFile(root, name, new[] { ".prefab" }, anyDepth);
                if (f != null)
                {
                    var go = (GameObject)Cached(cache, "prefab:" + f, () => PrefabLoader.Load(f));
                    if (go == null || any || type == typeof(GameObject)) return go;
                    return go.GetComponent(type) as Object;
                }
                if (!any) return null;
            }
            if (any || typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite))
            {
                var f = FindFile(root, name, images, anyDepth);
                if (f != null)
                {
                    var tex = (Texture2D)Cached(cache, "tex:" + f, () =>
                    {
                        var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(f) };
                        return t.LoadImage(File.ReadAllBytes(f)) ? t : null;
                    });
                    if (tex == null || type != typeof(Sprite)) return type.IsInstanceOfType(tex) ? tex : null;
                    // Any image loads as a Sprite here; Unity gives a Sprite only for a texture
                    // imported as one, and null otherwise.
                    return Cached(cache, "sprite:" + f, () => NewSprite(tex));
                }
                if (!any) return null;
            }
            if (any || type == typeof(Material))
            {
                var f = FindFile(root, name, new[] { ".mat" }, anyDepth);
                // The .mat file is not read: the material is a blank Standard one named after the
                // file, where Unity loads its saved properties.
                if (f != null) return Cached(cache, "mat:" + f, () => new Material(Shader.Find("Standard")) { name = Path.GetFileNameWithoutExtension(f) });
            }
            return null;
        }

        internal static Sprite NewSprite(Texture2D tex)
        {
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            s.name = tex.name;
            return s;
        }

        static Object Cached(Dictionary<string, Object> cache, string key, Func<Object> make)
        {
            if (cache.TryGetValue(key, out var o) && !Object.IsNull(o)) return o;
            o = make();
            if (o != null) cache[key] = o;
            return o;
        }
    }

    internal static class PrefabLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Load(string file)
        {
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (Exception e) { Debug.LogError("Prefab " + file + " could not be read: " + e.Message); return null; }
            bool prevTpl = Engine.buildingTemplate, prevWake = Engine.suppressWake;
            Engine.buildingTemplate = Engine.suppressWake = true;
            try
            {
                var elements = new List<KeyValuePair<XmlElement, GameObject>>();
                var root = Build(doc.DocumentElement, null, elements);
                root.name = Path.GetFileNameWithoutExtension(file);
                var targets = new List<KeyValuePair<XmlElement, object>>();
                var claimed = new HashSet<Component>();
                foreach (var kv in elements)
                {
                    var go = kv.Value;
                    string tn = kv.Key.Name;
                    object target;
                    if (tn == "Transform") target = go.transform;
                    else if (tn == "RectTransform") target = Engine.MakeRect(go);
                    else
                    {
                        var type = FindType(tn);
                        if (type == null) { Debug.LogError("Prefab " + file + ": unknown component " + tn); continue; }
                        var existing = go.comps.FirstOrDefault(c => c.GetType() == type && !claimed.Contains(c));
                        var comp = existing ?? go.AddComponent(type);
                        claimed.Add(comp);
                        target = comp;
                    }
                    targets.Add(new KeyValuePair<XmlElement, object>(kv.Key, target));
                }
                foreach (var kv in targets)
                    foreach (XmlAttribute a in kv.Key.Attributes) Set(kv.Value, a.Name, a.Value, root, file);
                return root;
            }
            finally { Engine.buildingTemplate = prevTpl; Engine.suppressWake = prevWake; }
        }

        static GameObject Build(XmlElement e, GameObject parent, List<KeyValuePair<XmlElement, GameObject>> elements)
        {
            var go = new GameObject(e.GetAttribute("name"));
            if (e.HasAttribute("tag")) go.tag = e.GetAttribute("tag");
            if (e.HasAttribute("layer")) go.layer = int.Parse(e.GetAttribute("layer"), CultureInfo.InvariantCulture);
            if (e.HasAttribute("active")) go.m_Active = bool.Parse(e.GetAttribute("active"));
            if (e["RectTransform"] != null || (parent != null && parent.transform is RectTransform)) Engine.MakeRect(go);
            if (parent != null)
            {
                go.transform.n.parent = parent.transform.n;
                parent.transform.n.children.Add(go.transform.n);
            }
            foreach (XmlNode n in e.ChildNodes)
            {
                if (!(n is XmlElement c)) continue;
                if (c.Name == "GameObject") Build(c, go, elements);
                else elements.Add(new KeyValuePair<XmlElement, GameObject>(c, go));
            }
            return go;
        }

        static Type FindType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out var t)) return t;
                t = Search(name, AppDomain.CurrentDomain.GetAssemblies());
                if (t == null)
                {
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (var r in a.GetReferencedAssemblies())
                            try { Assembly.Load(r); } catch { }
                    t = Search(name, AppDomain.CurrentDomain.GetAssemblies());
                }
                return types[name] = t;
            }
        }
        static Type Search(string name, Assembly[] asms)
        {
            Type hit = null;
            foreach (var a in asms)
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in ts)
                    if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        if (hit == null || (hit.Assembly != typeof(Object).Assembly && t.Assembly == typeof(Object).Assembly)) hit = t;
                    }
            }
            return hit;
        }

        static void Set(object target, string member, string text, GameObject root, string file)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, Members | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(text, f.FieldType, root)); return; }
                var p = t.GetProperty(member, Members | BindingFlags.DeclaredOnly);
                if (p != null && p.GetSetMethod(true) != null) { p.SetValue(target, Convert(text, p.PropertyType, root), null); return; }
            }
            Debug.LogError("Prefab " + file + ": " + target.GetType().Name + " has no member " + member);
        }

        static float[] Floats(string s) => s.Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();

        internal static object Convert(string s, Type t, GameObject root)
        {
            if (t == typeof(string)) return s;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = s.Length == 0 ? new string[0] : s.Split(';');
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (var i in items) list.Add(Convert(i.Trim(), et, root));
                if (!t.IsArray) return list;
                var arr = Array.CreateInstance(et, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (s.StartsWith("@")) return Ref(s.Substring(1), t, root);
            if (s.StartsWith("res:"))
            {
                var o = Resources.Load(s.Substring(4), t);
                if (o != null) return o;
                if (t == typeof(Sprite)) return AssetFiles.NewSprite(new Texture2D(2, 2));
                if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(2, 2);
                if (t == typeof(Material)) return new Material(Shader.Find("Standard"));
                return null;
            }
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return s == "1" || bool.Parse(s == "0" ? "false" : s);
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            var v = Floats(s);
            float V(int i) => i < v.Length ? v[i] : 0;
            if (t == typeof(Vector2)) return new Vector2(V(0), V(1));
            if (t == typeof(Vector3)) return new Vector3(V(0), V(1), V(2));
            if (t == typeof(Vector4)) return new Vector4(V(0), V(1), V(2), V(3));
            if (t == typeof(Vector2Int)) return new Vector2Int((int)V(0), (int)V(1));
            if (t == typeof(Quaternion)) return Quaternion.Euler(V(0), V(1), V(2));
            if (t == typeof(Rect)) return new Rect(V(0), V(1), V(2), V(3));
            if (t == typeof(Color)) return new Color(V(0), V(1), V(2), v.Length > 3 ? v[3] : 1);
            throw new NotSupportedException("Prefab value of type " + t.Name);
        }

        static object Ref(string path, Type t, GameObject root)
        {
            var tr = path == "." || path == "" ? root.transform : root.transform.Find(path);
            if (tr == null) { Debug.LogError("Prefab reference not found: @" + path); return null; }
            if (t == typeof(GameObject) || t == typeof(Object) || t == typeof(object)) return tr.gameObject;
            if (t.IsInstanceOfType(tr)) return tr;
            return tr.gameObject.GetComponent(t);
        }
    }
}
