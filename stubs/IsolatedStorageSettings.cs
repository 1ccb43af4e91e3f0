// Stand-in for the phone: IsolatedStorageSettings, kept in a file of the BCL's isolated storage.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    /// <summary>Application settings; Save writes them with their types, the next start reads them back.</summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }
        public void Add(string key, object value) { values.Add(key, value); }

        /// <summary>
        /// Save stores JSON with each value's assembly-qualified type name, so a value reads back
        /// only if System.Text.Json can round-trip its type; the phone's class uses data-contract
        /// serialization instead.
        /// </summary>
        public void Save()
        {
            var entries = new List<Entry>();
            foreach (var pair in values)
                entries.Add(new Entry { Key = pair.Key, Type = pair.Value.GetType().AssemblyQualifiedName, Value = JsonSerializer.SerializeToElement(pair.Value, pair.Value.GetType()) });
            using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Create, IsolatedStorageFile.GetUserStoreForApplication()))
                JsonSerializer.Serialize(stream, entries);
        }

        internal static void Forget() { applicationSettings = null; }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return settings;
            using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
                foreach (var entry in JsonSerializer.Deserialize<List<Entry>>(stream))
                    settings.values[entry.Key] = entry.Value.Deserialize(Type.GetType(entry.Type, true));
            return settings;
        }

        private sealed class Entry
        {
            public string Key { get; set; }
            public string Type { get; set; }
            public JsonElement Value { get; set; }
        }
    }
}
