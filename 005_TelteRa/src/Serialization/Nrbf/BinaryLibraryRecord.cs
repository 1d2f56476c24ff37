using System.IO;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// Names an assembly once; class records refer to it through its id.
    /// </summary>
    class BinaryLibraryRecord : ISerializationRecord
    {
        public string Name;

        public BinaryLibraryRecord() { }
        public BinaryLibraryRecord(string name) => Name = name;

        public RecordType RecordType => RecordType.BinaryLibrary;

        public bool Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            return true;
        }

        public bool Write(BinaryWriter writter)
        {
            writter.Write(Name);
            return true;
        }

        internal object Deserialize(ObjectReader reader) => Name;
    }
}
