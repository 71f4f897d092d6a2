// Stand-in of the Windows Phone runtime's application settings and XNA's media library, written from this app's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    // A dictionary, in the order its entries were added, kept in one file of the app's isolated store, a line an
    // entry: its key, its value's type and the value as JSON. It is read on first use and written by Save.
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        const string FileName = "__ApplicationSettings";
        internal static IsolatedStorageSettings Loaded;
        readonly OrderedDictionary<string, object> values = new OrderedDictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (Loaded != null)
                    return Loaded;
                Loaded = new IsolatedStorageSettings();
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                if (store.FileExists(FileName))
                {
                    foreach (string line in ReadLines(store.OpenFile(FileName, FileMode.Open)))
                    {
                        string[] entry = line.Split('\t', 3);
                        Loaded.values.Add(entry[0], JsonSerializer.Deserialize(entry[2], Type.GetType(entry[1], true)));
                    }
                }
                return Loaded;
            }
        }

        static IEnumerable<string> ReadLines(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                for (string line; (line = reader.ReadLine()) != null;)
                    yield return line;
        }

        public int Count => values.Count;
        public ICollection<string> Keys => values.Keys;

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        /// <summary>
        /// Each entry becomes one tab-separated line of key, assembly-qualified type name and
        /// System.Text.Json text, so a stored value must round-trip through System.Text.Json; the
        /// phone's runtime serializes these settings with DataContractSerializer instead.
        /// </summary>
        public void Save()
        {
            using (var writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().CreateFile(FileName)))
            {
                foreach (KeyValuePair<string, object> entry in values)
                {
                    Type type = entry.Value.GetType();
                    writer.WriteLine(entry.Key + "\t" + type.FullName + ", " + type.Assembly.GetName().Name + "\t" + JsonSerializer.Serialize(entry.Value, type));
                }
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Picture
    {
        internal Picture(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    // The phone's "Saved Pictures" album: a folder under the user's pictures folder.
    public class MediaLibrary
    {
        static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify), "Saved Pictures");

        /// <summary>
        /// Lists only the files of that one folder, or none before the first save, where XNA's
        /// MediaLibrary.Pictures holds every picture on the phone.
        /// </summary>
        public IEnumerable<Picture> Pictures =>
            Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(file => new Picture(Path.GetFileName(file))) : new Picture[0];

        public Picture SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(Folder);
            using (FileStream file = File.Create(Path.Combine(Folder, name)))
                source.CopyTo(file);
            return new Picture(name);
        }
    }
}
