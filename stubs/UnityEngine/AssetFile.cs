// Stand-in for Unity's serialized asset data: reads the plain bundle files (JSON; the format is in the
// README, "Bundle files") and builds their assets: GameObject trees with their components and the values
// of their serialized fields, placeholder objects (sprites, textures, clips, ...) and a bundle manifest.
// A prefab is built outside the scene: its scripts get no messages until it is instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal sealed class AssetFile
    {
        const string ManifestAssetName = "AssetBundleManifest";
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static readonly string[] s_RectKeys = { "rect", "anchoredPosition", "sizeDelta", "anchorMin", "anchorMax", "pivot" };
        static readonly JsonDocumentOptions s_JsonOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        static readonly string[] s_NodeKeys = { "type", "name", "active", "layer", "tag", "position", "rotation", "scale", "children", "components" };

        readonly string m_Source;
        readonly List<JsonElement> m_Entries = new List<JsonElement>();
        readonly Dictionary<int, Object> m_Loaded = new Dictionary<int, Object>();
        JsonElement? m_Manifest;
        AssetBundleManifest m_ManifestAsset;

        /// <summary>The bundle the file belongs to; null for a Resources file.</summary>
        internal AssetBundle Owner;

        AssetFile(string source) { m_Source = source; }

        internal static AssetFile Read(string json, string source)
        {
            AssetFile file = new AssetFile(source);
            using (JsonDocument doc = JsonDocument.Parse(json, s_JsonOptions))
            {
                JsonElement root = doc.RootElement;
                JsonElement assets, manifest;
                if (root.TryGetProperty("assets", out assets))
                    foreach (JsonElement e in assets.EnumerateArray()) file.m_Entries.Add(e.Clone());
                if (root.TryGetProperty("manifest", out manifest)) file.m_Manifest = manifest.Clone();
            }
            return file;
        }

        /// <summary>Reads a file that holds one asset (a Resources file).</summary>
        internal static Object ReadSingle(string path, string defaultName)
        {
            AssetFile file = new AssetFile(path);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), s_JsonOptions))
                file.m_Entries.Add(doc.RootElement.Clone());
            Object asset = file.Build(0);
            if (!HasKey(file.m_Entries[0], "name")) asset.name = defaultName;
            return asset;
        }

        /// <summary>The asset as the asked type: itself, or the component of that type on a prefab's root.</summary>
        internal static Object AsType(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        internal Object Load(string name, Type type)
        {
            if (m_Manifest.HasValue && string.Equals(name, ManifestAssetName, StringComparison.OrdinalIgnoreCase) && type.IsAssignableFrom(typeof(AssetBundleManifest)))
                return ManifestAsset();
            for (int i = 0; i < m_Entries.Count; i++)
            {
                if (!string.Equals(EntryName(m_Entries[i]), name, StringComparison.OrdinalIgnoreCase)) continue;
                Type t = EntryType(m_Entries[i]);
                if (type.IsAssignableFrom(t) || (t == typeof(GameObject) && typeof(Component).IsAssignableFrom(type))) return Build(i);
            }
            return null;
        }

        internal Object[] LoadAll()
        {
            List<Object> all = new List<Object>();
            for (int i = 0; i < m_Entries.Count; i++) all.Add(Build(i));
            if (m_Manifest.HasValue) all.Add(ManifestAsset());
            return all.ToArray();
        }

        internal void DestroyLoaded()
        {
            foreach (Object o in m_Loaded.Values) o.DestroyNow();
            m_Loaded.Clear();
            if (m_ManifestAsset != null) m_ManifestAsset.DestroyNow();
            m_ManifestAsset = null;
        }

        AssetBundleManifest ManifestAsset()
        {
            if (m_ManifestAsset != null) return m_ManifestAsset;
            AssetBundleManifest manifest = new AssetBundleManifest { name = ManifestAssetName };
            foreach (JsonProperty p in m_Manifest.Value.EnumerateObject())
                manifest.m_Bundles.Add(new KeyValuePair<string, string[]>(p.Name, p.Value.EnumerateArray().Select(d => d.GetString()).ToArray()));
            m_ManifestAsset = manifest;
            return manifest;
        }

        string EntryName(JsonElement e)
        {
            JsonElement n;
            return e.TryGetProperty("name", out n) ? n.GetString() : "";
        }

        Type EntryType(JsonElement e)
        {
            JsonElement t;
            if (!e.TryGetProperty("type", out t)) throw Error("an asset has no \"type\"");
            return ResolveType(t.GetString());
        }

        Object Build(int index)
        {
            Object built;
            if (m_Loaded.TryGetValue(index, out built) && built != null) return built;
            JsonElement e = m_Entries[index];
            Type type = EntryType(e);
            if (type == typeof(GameObject))
            {
                built = BuildPrefab(e);
            }
            else
            {
                if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
                    throw Error(string.Format("\"{0}\" is not an asset type", type.FullName));
                built = (Object)Activator.CreateInstance(type, true);
                built.name = EntryName(e);
                SetMembers(built, e, null, "type", "name");
            }
            m_Loaded[index] = built;
            return built;
        }

        // The tree is built first, the field values are set after, so that references may point anywhere in it.
        GameObject BuildPrefab(JsonElement e)
        {
            List<KeyValuePair<Component, JsonElement>> values = new List<KeyValuePair<Component, JsonElement>>();
            GameObject root = BuildNode(e, null, values);
            foreach (KeyValuePair<Component, JsonElement> v in values)
                SetMembers(v.Key, v.Value, root, "type");
            root.m_ActiveSelf = Bool(e, "active", true);
            return root;
        }

        GameObject BuildNode(JsonElement node, GameObject parent, List<KeyValuePair<Component, JsonElement>> values)
        {
            JsonElement components, children, v;
            bool hasComponents = node.TryGetProperty("components", out components);
            bool rect = s_RectKeys.Any(k => HasKey(node, k) && (k != "rect" || node.GetProperty(k).GetBoolean()));
            List<Type> types = new List<Type>();
            if (hasComponents)
                foreach (JsonElement c in components.EnumerateArray())
                {
                    Type t = EntryType(c);
                    if (!typeof(Component).IsAssignableFrom(t)) throw Error(string.Format("\"{0}\" is not a component", t.FullName));
                    types.Add(t);
                }
            // Here any UIBehaviour, EventSystem included, gives its object a RectTransform, as the
            // rect keys do. In Unity a prefab keeps whichever transform it was saved with.
            rect |= types.Any(t => typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(RectTransform));

            GameObject go = new GameObject(node.TryGetProperty("name", out v) ? v.GetString() : "GameObject", rect ? typeof(RectTransform) : typeof(Transform));
            GameObject.s_Roots.Remove(go);
            if (parent == null)
            {
                go.m_ActiveSelf = false; // until the whole tree stands
            }
            else
            {
                go.m_ActiveSelf = Bool(node, "active", true);
                go.transform.m_Parent = parent.transform;
                parent.transform.m_Children.Add(go.transform);
            }
            // a layer by number, or by name (numbered as the project names it: LayerMask.NameToLayer)
            if (node.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32();
            if (node.TryGetProperty("tag", out v)) go.tag = v.GetString();

            Transform tr = go.transform;
            if (node.TryGetProperty("position", out v)) tr.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (node.TryGetProperty("rotation", out v)) tr.localRotation = (Quaternion)Convert(v, typeof(Quaternion), null);
            if (node.TryGetProperty("scale", out v)) tr.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            RectTransform rt = tr as RectTransform;
            if (rt != null)
            {
                if (node.TryGetProperty("anchoredPosition", out v)) rt.anchoredPosition = (Vector2)Convert(v, typeof(Vector2), null);
                if (node.TryGetProperty("sizeDelta", out v)) rt.sizeDelta = (Vector2)Convert(v, typeof(Vector2), null);
                if (node.TryGetProperty("anchorMin", out v)) rt.anchorMin = (Vector2)Convert(v, typeof(Vector2), null);
                if (node.TryGetProperty("anchorMax", out v)) rt.anchorMax = (Vector2)Convert(v, typeof(Vector2), null);
                if (node.TryGetProperty("pivot", out v)) rt.pivot = (Vector2)Convert(v, typeof(Vector2), null);
            }
            foreach (JsonProperty p in node.EnumerateObject())
                if (!s_NodeKeys.Contains(p.Name) && !s_RectKeys.Contains(p.Name))
                    throw Error(string.Format("node \"{0}\": unknown key \"{1}\"", go.name, p.Name));

            if (hasComponents)
            {
                int i = 0;
                foreach (JsonElement c in components.EnumerateArray())
                {
                    Type t = types[i++];
                    Component comp = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
                    values.Add(new KeyValuePair<Component, JsonElement>(comp, c));
                }
            }
            if (node.TryGetProperty("children", out children))
                foreach (JsonElement child in children.EnumerateArray()) BuildNode(child, go, values);
            return go;
        }

        void SetMembers(object target, JsonElement obj, GameObject root, params string[] skip)
        {
            if (obj.ValueKind != JsonValueKind.Object) throw Error(string.Format("the value of a {0} must be an object", target.GetType().Name));
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                if (skip.Contains(p.Name)) continue;
                MemberInfo m = FindMember(target.GetType(), p.Name);
                if (m == null) throw Error(string.Format("{0} has no serialized field \"{1}\"", target.GetType().FullName, p.Name));
                FieldInfo f = m as FieldInfo;
                if (f != null) f.SetValue(target, Convert(p.Value, f.FieldType, root));
                else ((PropertyInfo)m).SetValue(target, Convert(p.Value, ((PropertyInfo)m).PropertyType, root));
            }
            ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnAfterDeserialize();
        }

        // A field Unity serializes (public or [SerializeField], not [NonSerialized], not readonly), or a settable
        // property of an engine type (the stand-in keeps some engine state in properties).
        static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                // Unity also skips a field whose type it cannot serialize, such as a Dictionary or
                // a class without [Serializable]. This lookup does not check the field's type, so
                // such a field is filled like any other.
                if (f != null && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return f;
            }
            PropertyInfo p = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.CanWrite && p.SetMethod.IsPublic && p.DeclaringType.Assembly == typeof(Object).Assembly) return p;
            return null;
        }

        object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive)
            {
                if (t == typeof(float) || t == typeof(double)) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                return System.Convert.ChangeType(v.GetInt64(), t, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Vector2)) { float[] a = Floats(v, 2, 2); return new Vector2(a[0], a[1]); }
            if (t == typeof(Vector3)) { float[] a = Floats(v, 2, 3); return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0f); }
            if (t == typeof(Vector4)) { float[] a = Floats(v, 4, 4); return new Vector4(a[0], a[1], a[2], a[3]); }
            if (t == typeof(Rect)) { float[] a = Floats(v, 4, 4); return new Rect(a[0], a[1], a[2], a[3]); }
            if (t == typeof(Quaternion))
            {
                float[] a = Floats(v, 3, 4);
                return a.Length == 3 ? Quaternion.Euler(a[0], a[1], a[2]) : new Quaternion(a[0], a[1], a[2], a[3]);
            }
            if (t == typeof(Color)) return ToColor(v);
            if (t == typeof(Color32))
            {
                Color c = ToColor(v);
                return new Color32((byte)Mathf.RoundToInt(c.r * 255f), (byte)Mathf.RoundToInt(c.g * 255f), (byte)Mathf.RoundToInt(c.b * 255f), (byte)Mathf.RoundToInt(c.a * 255f));
            }
            if (t == typeof(byte[]) && v.ValueKind == JsonValueKind.String) return System.Convert.FromBase64String(v.GetString());
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], et, root), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, et, root));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) return Reference(v, t, root);
            object value = Activator.CreateInstance(t, true);
            SetMembers(value, v, root);
            return value;
        }

        // {"ref": "path"}: an object of the same prefab (path from its root, "" for the root itself);
        // {"asset": "name"}: another asset of the same bundle.
        Object Reference(JsonElement v, Type t, GameObject root)
        {
            JsonElement path, asset;
            if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("asset", out asset))
            {
                if (Owner == null) throw Error("\"asset\" references need a bundle");
                Object o = Owner.LoadAsset(asset.GetString(), t);
                if (o == null) throw Error(string.Format("no {0} asset \"{1}\" in the bundle", t.Name, asset.GetString()));
                return o;
            }
            if (v.ValueKind != JsonValueKind.Object || !v.TryGetProperty("ref", out path))
                throw Error(string.Format("a {0} value must be {{\"ref\": path}} or {{\"asset\": name}}", t.Name));
            if (root == null) throw Error("\"ref\" references need a prefab");
            string p = path.GetString();
            Transform node = p.Length == 0 || p == "." ? root.transform : root.transform.Find(p);
            if (node == null) throw Error(string.Format("\"ref\": no object \"{0}\" in \"{1}\"", p, root.name));
            Object target = t == typeof(GameObject) || t == typeof(Object) ? node.gameObject : node.gameObject.GetComponent(t);
            if (target == null) throw Error(string.Format("\"ref\": object \"{0}\" has no {1}", p, t.Name));
            return target;
        }

        float[] Floats(JsonElement v, int min, int max)
        {
            float[] a = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
            if (a.Length < min || a.Length > max) throw Error(string.Format("expected {0} to {1} numbers, got {2}", min, max, a.Length));
            return a;
        }

        Color ToColor(JsonElement v)
        {
            if (v.ValueKind == JsonValueKind.String)
            {
                string s = v.GetString().TrimStart('#');
                if (s.Length != 6 && s.Length != 8) throw Error("a colour is \"#rrggbb\", \"#rrggbbaa\" or [r, g, b(, a)]");
                Func<int, float> part = i => int.Parse(s.Substring(i, 2), NumberStyles.HexNumber) / 255f;
                return new Color(part(0), part(2), part(4), s.Length == 8 ? part(6) : 1f);
            }
            float[] a = Floats(v, 3, 4);
            return new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1f);
        }

        static bool HasKey(JsonElement e, string key)
        {
            JsonElement v;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v);
        }

        static bool Bool(JsonElement e, string key, bool fallback)
        {
            JsonElement v;
            return e.TryGetProperty(key, out v) ? v.GetBoolean() : fallback;
        }

        Exception Error(string message)
        {
            return new FormatException(string.Format("{0}: {1}", m_Source, message));
        }

        // A type by full name, or by simple name among the engine's and the scripts' UnityEngine.Object types.
        Type ResolveType(string name)
        {
            Type found;
            if (s_Types.TryGetValue(name, out found)) return found;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                found = a.GetType(name);
                if (found != null) break;
            }
            if (found == null)
            {
                List<Type> matches = assemblies.SelectMany(Types).Where(x => x.Name == name && typeof(Object).IsAssignableFrom(x)).ToList();
                if (matches.Count == 0) throw Error(string.Format("type \"{0}\" is unknown", name));
                if (matches.Count > 1) matches = matches.Where(x => x.Assembly == typeof(Object).Assembly).ToList();
                if (matches.Count != 1) throw Error(string.Format("type \"{0}\" is ambiguous (give its full name)", name));
                found = matches[0];
            }
            s_Types[name] = found;
            return found;
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null);
            }
        }
    }
}
