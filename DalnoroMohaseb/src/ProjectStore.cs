using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using KMDataBase;

namespace DalnoroMohaseb
{
    /// <summary>
    /// The project record: one KMData per model, kept in a file beside the model with BinaryFormatter,
    /// as KMData's Serializable and OptionalField marks ask. An unsaved model keeps its record in memory.
    /// </summary>
    public sealed class ProjectStore
    {
        public const string Extension = ".dalnoro";

        public KMData Data { get; private set; }

        /// <summary>The record's file beside the model; "" for an unsaved model.</summary>
        public string FilePath { get; }

        private ProjectStore(string filePath, KMData data)
        {
            FilePath = filePath;
            Data = data;
        }

        /// <summary>Reads the record beside the model, or starts a new one when there is none.</summary>
        public static ProjectStore Open(string modelPath)
        {
            if (string.IsNullOrEmpty(modelPath)) return new ProjectStore("", new KMData());
            string path = Path.ChangeExtension(modelPath, Extension);
            if (!File.Exists(path)) return new ProjectStore(path, new KMData());
            using (var stream = File.OpenRead(path))
                return new ProjectStore(path, (KMData)new BinaryFormatter().Deserialize(stream));
        }

        /// <summary>The value of the record's object of that name, or null.</summary>
        public string GetValue(string key) => Data.FIND(key)?.value;

        /// <summary>Sets the value of the record's object of that name, adding the object when it is new.</summary>
        public void SetValue(string key, string value)
        {
            var obj = Data.FIND(key);
            if (obj == null)
            {
                obj = new KMData.MyObj { Name = key };
                Data.ListOfObjects.Add(obj);
            }
            obj.value = value;
        }

        /// <summary>Writes the record to its file; an unsaved model has none.</summary>
        public void Save()
        {
            if (FilePath.Length == 0) return;
            using (var stream = File.Create(FilePath))
                new BinaryFormatter().Serialize(stream, Data);
        }
    }
}
