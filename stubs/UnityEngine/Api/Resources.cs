// Stand-in for Unity's UnityEngine.Resources, TextAsset and ScriptableObject (headless engine; see README "Stand-ins").
// Load reads files under <build output>/Resources: a TextAsset from a file of any extension, a ScriptableObject
// subclass from "<path>.json" through JsonUtility.FromJsonOverwrite.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only ScriptableObject subclasses and types a TextAsset fits are loaded; any other type, such
    /// as Sprite, gives null, unlike Unity. Each call reads the file again and returns a new
    /// object, where Unity hands back the same loaded asset. With several matching files, Find
    /// takes the first in ordinal path order.
    /// </summary>
    public static class Resources
    {
        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static string Key(string path) => path.Replace('\\', '/').Trim('/');

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
            {
                string file = Find(path, ".json");
                if (file == null || systemTypeInstance.IsAbstract) return null;
                ScriptableObject so = ScriptableObject.CreateInstance(systemTypeInstance);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileNameWithoutExtension(file);
                return so;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = Find(path, null);
                if (file == null) return null;
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            return null;
        }

        // The file "<path>.<ext>" under Root (any extension when ext is null); names match without regard to case.
        static string Find(string path, string ext)
        {
            string key = Key(path);
            string dir = Path.Combine(Root, Path.GetDirectoryName(key) ?? "");
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(key);
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) &&
                (ext == null ? !f.EndsWith(".meta") : string.Equals(Path.GetExtension(f), ext, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }
        public string text => content;
        public override string ToString() => content;
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
