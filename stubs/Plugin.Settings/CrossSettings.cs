// Stand-in for the Xam.Plugins.Settings package, which no registry here serves: only the members
// that ZenbeRo calls. String values are kept in a small file in the user's local application data
// folder ("key=value" a line), so they outlive a run as a phone's settings do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string Percorso(string fileName) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            (fileName ?? "ZenbeRo") + ".settings");

        static Dictionary<string, string> Leggi(string fileName)
        {
            string file = Percorso(fileName);
            if (!File.Exists(file)) return new Dictionary<string, string>();
            return File.ReadAllLines(file).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Leggi(fileName).TryGetValue(key, out string value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            var valori = Leggi(fileName);
            valori[key] = value ?? "";
            File.WriteAllLines(Percorso(fileName), valori.Select(v => v.Key + "=" + v.Value));
            return true;
        }
    }
}
