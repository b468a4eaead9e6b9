// Stand-in for the engine (UnityEngine.Resources): loads the game's data files from the Resources folders that
// the start names (Resources.Folders): text and bytes as TextAsset, art as a blank placeholder of the asked
// type, prefabs from builders registered by path or from a plain .prefab file (see PrefabFile). Null when missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Folders searched in order; paths are relative to them, without extension, with '/'.
        public static readonly List<string> Folders = new List<string>();

        static readonly Dictionary<string, Func<GameObject>> s_PrefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, string> s_Resolved = new Dictionary<string, string>();

        // Registers the code that builds the prefab loaded by that path.
        public static void RegisterPrefab(string path, Func<GameObject> build) { s_PrefabBuilders[path] = build; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Kept per builder or file the path names in the folders searched: folders that do not hold it share the asset.
            path = path.Replace('\\', '/').TrimStart('/');
            string key = systemTypeInstance.FullName + ":" + path + ":" + Resolve(path, systemTypeInstance);
            Object cached;
            if (s_Loaded.TryGetValue(key, out cached) && cached) return cached;
            Object asset = LoadUncached(path, systemTypeInstance);
            if (!ReferenceEquals(asset, null)) s_Loaded[key] = asset;
            return asset;
        }

        // What LoadUncached reads for the path: the prefab builder, else the prefab file and the file (found ones kept per set of folders).
        static string Resolve(string path, Type type)
        {
            bool wantsPrefab = WantsPrefab(type);
            Func<GameObject> build;
            if (wantsPrefab && s_PrefabBuilders.TryGetValue(path, out build))
                return "builder " + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(build);
            string key = string.Join("|", Folders) + ":" + wantsPrefab + ":" + path, files;
            if (s_Resolved.TryGetValue(key, out files)) return files;
            files = (wantsPrefab ? FindFile(path, ".prefab") : null) + "|" + FindFile(path);
            if (files != "|") s_Resolved[key] = files;
            return files;
        }

        static bool WantsPrefab(Type type) { return type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type); }

        static Object LoadUncached(string path, Type type)
        {
            bool wantsPrefab = WantsPrefab(type);
            if (wantsPrefab)
            {
                GameObject prefab = LoadPrefab(path);
                if (prefab != null)
                    return type == typeof(Object) || type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
            }
            string file = FindFile(path);
            if (file == null) return null;
            return LoadFile(file, path, type);
        }

        static GameObject LoadPrefab(string path)
        {
            Func<GameObject> build;
            string file = null;
            if (!s_PrefabBuilders.TryGetValue(path, out build))
            {
                file = FindFile(path, ".prefab");
                if (file == null) return null;
            }
            // A prefab that names another loads it while being built: the rest of it is still the asset's.
            bool outer = EngineLoop.BuildingAsset;
            EngineLoop.BuildingAsset = true;
            try
            {
                GameObject go = build != null ? build() : PrefabFile.Build(File.ReadAllLines(file));
                if (go != null) go.name = Path.GetFileName(path);
                return go;
            }
            finally
            {
                EngineLoop.BuildingAsset = outer;
            }
        }

        static string FindFile(string path, string onlyExtension = null)
        {
            foreach (string folder in Folders)
            {
                string dir = Path.GetDirectoryName(Path.Combine(folder, path));
                if (!Directory.Exists(dir)) continue;
                string stem = Path.GetFileName(path);
                foreach (string f in Directory.GetFiles(dir, stem + ".*").OrderBy(f => f))
                    if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta") && (onlyExtension == null || f.EndsWith(onlyExtension)))
                        return f;
            }
            return null;
        }

        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".tif", ".exr" };
        static readonly string[] s_SoundExtensions = { ".wav", ".ogg", ".mp3", ".aiff", ".aif" };

        // Text and data as TextAsset; an animator controller as asked; a material (.mat) as a blank Material of the default shader; images as a Texture2D holding the picture (or a Sprite of all of it); sounds
        // as a blank AudioClip; anything else as a blank object of the asked type.
        static Object LoadFile(string file, string path, Type type)
        {
            string name = Path.GetFileName(path);
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool image = Array.IndexOf(s_ImageExtensions, ext) >= 0, sound = Array.IndexOf(s_SoundExtensions, ext) >= 0;
            if (file.EndsWith(".prefab")) return null;
            if (type == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController(name, File.ReadAllLines(file));
            if (ext == ".mat" && (type == typeof(Object) || type == typeof(Material)))
                return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(TextAsset) || (type == typeof(Object) && !image && !sound))
                return new TextAsset(name, File.ReadAllBytes(file));
            if (image && (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(2, 2) { name = name };
                texture.LoadImage(File.ReadAllBytes(file));
                if (type != typeof(Sprite)) return texture;
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(AudioClip) || (type == typeof(Object) && sound))
                return AudioClip.Create(name, 44100, 2, 44100, false);
            return Placeholder(type, name);
        }

        // A blank object of the asked type (textures get their ctor's smallest size), named after the path.
        internal static Object Placeholder(Type type, string name)
        {
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)) return null;
            Object o = null;
            if (type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
            else if (type.GetConstructor(new[] { typeof(int), typeof(int) }) != null) o = (Object)Activator.CreateInstance(type, 2, 2);
            if (o != null) o.name = name;
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            var seen = new HashSet<string>();
            foreach (string folder in Folders)
            {
                string dir = Path.Combine(folder, path);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir).OrderBy(f => f))
                {
                    if (f.EndsWith(".meta")) continue;
                    string rel = (path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(f)).TrimStart('/');
                    if (!seen.Add(rel)) continue;
                    Object o = Load(rel, systemTypeInstance);
                    if (o != null) result.Add(o);
                }
            }
            return result.ToArray();
        }

        // Loads at once; the request is done when returned.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest { asset = Load(path, typeof(T)) };
            request.Finish();
            return request;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return EngineLoop.FindObjects(type, true).ToArray(); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
