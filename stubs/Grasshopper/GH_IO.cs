// Stand-in for Grasshopper's file archive (GH_IO.Serialization): a component's saved settings as
// named values in memory.
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
    }

    public interface GH_IReader
    {
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool GetBoolean(string name);
    }

    /// <summary>One chunk of an archive: what a component wrote, for it to read back.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        public void SetBoolean(string name, bool value) => items[name] = value;
        public void SetInt32(string name, int value) => items[name] = value;

        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        /// <summary>Throws when the item is missing, as the archive does.</summary>
        public bool GetBoolean(string name) => (bool)items[name];

        private bool TryGet<T>(string name, ref T value)
        {
            if (!items.TryGetValue(name, out var item) || item is not T t) return false;
            value = t;
            return true;
        }
    }
}
