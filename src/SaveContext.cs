/*
 * Defines the nodes used for saving. SaveNode carries an id, payload bytes, a compressed flag and
 * its own PropertyBag, while PropertyBag wraps a string-keyed dictionary. Both implement
 * IPersistable, whose Save takes a name and a StreamWriter.
 */
using System.Collections.Generic;
using System.IO;

public sealed partial class SaveContext
{
    public SaveContext()
    {
    }

    internal sealed partial class SaveNode : IPersistable
    {
        public int Id;
        public byte[] Payload;
        public bool IsCompressed;
        public PropertyBag Properties = new PropertyBag();

        public SaveNode(int id)
        {
            Id = id;
        }
    }

    internal sealed partial class PropertyBag : IPersistable
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public PropertyBag()
        {
        }
    }

    internal interface IPersistable
    {
        void Save(string name, StreamWriter writer);
    }
}
