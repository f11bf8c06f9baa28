// Stand-in for Unity's assets: Sprite and textures (blank placeholders), Resources.Load, and asset bundles
// with their manifest, read from the plain bundle files described in the README ("Bundle files") by
// AssetFile.cs. A bundle opens from its file; its assets are built the first time they are asked for and
// stay the same objects until the bundle is unloaded. Asynchronous requests finish at the end of the
// frame that made them, so that a coroutine waiting on one goes on in the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#pragma warning disable 0649 // serialized fields, set from the bundle files
namespace UnityEngine
{
    /// <summary>
    /// No members here, unlike Unity's Texture, which has width, height, filterMode and more; this
    /// one only stands for an asset.
    /// </summary>
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Rect m_Rect;

        /// <summary>
        /// Internal in this stub, while Unity's Sprite.rect is public.
        /// </summary>
        internal Rect rect { get { return m_Rect; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        /// <summary>The Resources folder: path "a/b" loads the asset file "a/b.json" in it (the format of one asset of a bundle file).</summary>
        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = Path.Combine(Root, path + ".json");
            Object asset;
            if (!s_Loaded.TryGetValue(file, out asset) || asset == null)
            {
                if (!File.Exists(file)) return null;
                asset = AssetFile.ReadSingle(file, Path.GetFileName(path));
                s_Loaded[file] = asset;
            }
            return AssetFile.AsType(asset, systemTypeInstance);
        }

        /// <summary>Nothing is held that is not in use: the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unlike Unity, which frees assets nothing references, this frees nothing, so the
            // objects cached by Load stay alive.
            AsyncOperation op = new AsyncOperation();
            op.isDone = true;
            return op;
        }
    }

    public sealed class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> s_Open = new Dictionary<string, AssetBundle>();

        AssetFile m_File;
        string m_Path;

        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            AssetBundle open;
            if (s_Open.TryGetValue(full, out open) && open != null)
            {
                Debug.LogError(string.Format("The AssetBundle '{0}' can't be loaded because another AssetBundle with the same files is already loaded.", path));
                return null;
            }
            if (!File.Exists(full))
            {
                Debug.LogError(string.Format("Unable to open archive file: {0}", path));
                return null;
            }
            AssetBundle bundle = LoadFromText(File.ReadAllText(full), full);
            if (bundle != null) s_Open[full] = bundle;
            return bundle;
        }

        // a bundle from content already read (WWW.assetBundle); null when it is no bundle
        internal static AssetBundle LoadFromText(string json, string source)
        {
            AssetFile file;
            try
            {
                file = AssetFile.Read(json, source);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Failed to read data for the AssetBundle '{0}': {1}", source, e.Message));
                return null;
            }
            AssetBundle bundle = new AssetBundle { m_File = file, m_Path = source };
            bundle.name = Path.GetFileName(source);
            file.Owner = bundle;
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            Pending.Add(() => request.Finish(LoadFromFile(path)));
            return request;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type) { return AssetFile.AsType(m_File.Load(name, type), type); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            Pending.Add(() => request.Finish(this != null ? LoadAsset(name, type) : null));
            return request;
        }

        public Object[] LoadAllAssets() { return m_File.LoadAll(); }

        /// <summary>Closes the bundle; with unloadAllLoadedObjects its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) m_File.DestroyLoaded();
            if (s_Open.ContainsKey(m_Path) && ReferenceEquals(s_Open[m_Path], this)) s_Open.Remove(m_Path);
            DestroyNow();
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        internal readonly List<KeyValuePair<string, string[]>> m_Bundles = new List<KeyValuePair<string, string[]>>();

        public string[] GetAllAssetBundles() { return m_Bundles.Select(b => b.Key).ToArray(); }

        /// <summary>The bundles the named bundle needs, directly or through others.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> result = new List<string>();
            Collect(assetBundleName, result);
            result.Remove(assetBundleName);
            return result.ToArray();
        }

        void Collect(string bundle, List<string> result)
        {
            foreach (KeyValuePair<string, string[]> b in m_Bundles)
            {
                if (!string.Equals(b.Key, bundle, StringComparison.OrdinalIgnoreCase)) continue;
                foreach (string dep in b.Value)
                {
                    if (result.Contains(dep)) continue;
                    result.Add(dep);
                    Collect(dep, result);
                }
            }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; private set; }

        internal void Finish(AssetBundle bundle)
        {
            assetBundle = bundle;
            isDone = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }

        internal void Finish(Object loaded)
        {
            asset = loaded;
            isDone = true;
        }
    }

    // Work of the asynchronous requests, done when the frame that made them ticks (after LateUpdate), so
    // that a coroutine waiting on one goes on in the next frame.
    static class Pending
    {
        static readonly List<Action> s_Work = new List<Action>();
        static bool s_Hooked;

        internal static void Add(Action work)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.FrameTicked += Tick;
            }
            s_Work.Add(work);
        }

        static void Tick(float deltaTime)
        {
            Action[] due = s_Work.ToArray();
            s_Work.Clear();
            foreach (Action work in due)
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
