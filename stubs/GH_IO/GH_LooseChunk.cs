// Stand-in for Grasshopper's GH_IO serializer outside Rhino: an in-memory chunk tree that
// components and goo write their settings to and read them back from.
using System;
using System.Collections.Generic;

namespace GH_IO.Types
{
    public struct GH_Point3D
    {
        public double x;
        public double y;
        public double z;

        public GH_Point3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetString(string itemName, string itemValue);
        void SetDouble(string itemName, double itemValue);
        void SetInt32(string itemName, int itemValue);
        void SetBoolean(string itemName, bool itemValue);
        void SetPoint3D(string itemName, GH_IO.Types.GH_Point3D itemValue);
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        string GetString(string itemName);
        double GetDouble(string itemName);
        int GetInt32(string itemName);
        bool GetBoolean(string itemName);
        GH_IO.Types.GH_Point3D GetPoint3D(string itemName);
        bool ItemExists(string itemName);
        bool ChunkExists(string name);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
    }

    /// <summary>
    /// Items are kept by name and child chunks by name and index; a missing item throws on Get,
    /// a missing chunk is returned as null.
    /// </summary>
    public class GH_LooseChunk : GH_IWriter, GH_IReader
    {
        /// <summary>
        /// Values are kept as the objects given; GH_IO's GH_LooseChunk can also be written to and
        /// read from XML or binary, which this stub cannot.
        /// </summary>
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        private readonly Dictionary<(string, int), GH_LooseChunk> _chunks = new Dictionary<(string, int), GH_LooseChunk>();

        public GH_LooseChunk(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void SetString(string itemName, string itemValue) => _items[itemName] = itemValue;
        public void SetDouble(string itemName, double itemValue) => _items[itemName] = itemValue;
        public void SetInt32(string itemName, int itemValue) => _items[itemName] = itemValue;
        public void SetBoolean(string itemName, bool itemValue) => _items[itemName] = itemValue;
        public void SetPoint3D(string itemName, GH_IO.Types.GH_Point3D itemValue) => _items[itemName] = itemValue;

        /// <summary>Holds an object as it is (geometry); the chunk never leaves memory.</summary>
        internal void SetObject(string itemName, object itemValue) => _items[itemName] = itemValue;

        public string GetString(string itemName) => Get<string>(itemName);
        public double GetDouble(string itemName) => Get<double>(itemName);
        public int GetInt32(string itemName) => Get<int>(itemName);
        public bool GetBoolean(string itemName) => Get<bool>(itemName);
        public GH_IO.Types.GH_Point3D GetPoint3D(string itemName) => Get<GH_IO.Types.GH_Point3D>(itemName);
        internal object GetObject(string itemName) => Get<object>(itemName);

        public bool ItemExists(string itemName) => _items.ContainsKey(itemName);

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_LooseChunk(name);
            _chunks[(name, index)] = chunk;
            return chunk;
        }

        public bool ChunkExists(string name) => _chunks.ContainsKey((name, -1));

        public GH_IReader FindChunk(string name) => FindChunk(name, -1);

        public GH_IReader FindChunk(string name, int index) =>
            _chunks.TryGetValue((name, index), out GH_LooseChunk chunk) ? chunk : null;

        private T Get<T>(string itemName)
        {
            if (!_items.TryGetValue(itemName, out object value))
                throw new KeyNotFoundException($"Item '{itemName}' does not exist in chunk '{Name}'.");
            return (T)value;
        }
    }
}
