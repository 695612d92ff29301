// Stand-in for the engine: text assets, Resources.Load from a folder, and file-backed PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Resources are read from a single folder next to the program, while the engine loads from
        /// every folder named Resources under Assets, packed into the build.
        /// </summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Only text assets: the first of <root>/<path>.txt or .xml; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            // The engine also accepts .json, .bytes, .csv and other extensions as text assets, and
            // it loads asset types other than text.
            foreach (string ext in new[] { ".txt", ".xml" })
            {
                string file = Path.Combine(root, path + ext);
                if (File.Exists(file))
                {
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) } as T;
                }
            }
            return null;
        }
    }

    // Kept in an XML file at path, rewritten on every change, so saved data outlives a run.
    public static class PlayerPrefs
    {
        public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.xml");
        static string _loadedPath;
        static Dictionary<string, string> _prefs;

        static Dictionary<string, string> prefs
        {
            get
            {
                if (_loadedPath != path)
                {
                    _loadedPath = path;
                    _prefs = new Dictionary<string, string>();
                    if (File.Exists(path))
                    {
                        foreach (XElement e in XDocument.Load(path).Root.Elements("pref"))
                        {
                            _prefs[(string)e.Attribute("key")] = e.Value;
                        }
                    }
                }
                return _prefs;
            }
        }

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { prefs[key] = value; Save(); }

        public static void Save()
        {
            new XDocument(new XElement("prefs", prefs.Select(p => new XElement("pref", new XAttribute("key", p.Key), p.Value)))).Save(path);
        }
    }
}
