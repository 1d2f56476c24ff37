/*
 * Keeps per-country settings as key=value lines in one text file, with each key formed from the
 * country code, a dot and the name. Every Get and Set rereads the file, and Set rewrites the whole
 * file under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VectorComponents.Graphs.Geodata
{
    // A small key-value settings file (Settings.txt).
    internal sealed class GeoSettings
    {
        public const string SpeedData = "SpeedData";
        readonly string _file;
        readonly object _gate = new object();

        public GeoSettings(string folder)
        {
            _file = System.IO.Path.Combine(folder, "Settings.txt");
        }

        public string Get(RoadCountry country, string name)
        {
            lock (_gate) return Read().TryGetValue(Key(country, name), out string value) ? value : null;
        }

        public void Set(RoadCountry country, string name, string value)
        {
            lock (_gate)
            {
                var settings = Read();
                // A blank or whitespace-only value deletes the key, so Get then returns null.
                if (string.IsNullOrWhiteSpace(value)) settings.Remove(Key(country, name));
                else settings[Key(country, name)] = value.Trim();
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_file));
                // Sorting keys by ordinal order keeps the line order of the file stable between
                // writes.
                File.WriteAllLines(_file, settings.OrderBy(p => p.Key, StringComparer.Ordinal)
                    .Select(p => p.Key + "=" + p.Value));
            }
        }

        static string Key(RoadCountry country, string name) => country.Code + "." + name;

        Dictionary<string, string> Read()
        {
            var settings = new Dictionary<string, string>(StringComparer.Ordinal);
            if (!File.Exists(_file)) return settings;
            foreach (string line in File.ReadAllLines(_file))
            {
                int index = line.IndexOf('=');
                // Lines without '=' or starting with it are skipped, and a repeated key keeps its
                // last value.
                if (index > 0) settings[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
            return settings;
        }
    }
}
