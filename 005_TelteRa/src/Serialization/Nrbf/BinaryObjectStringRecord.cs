/*
 * Carries a string object. Read and Write use the reader's or writer's own string encoding, length
 * prefix included, and deserializing yields the string itself.
 */
using System.IO;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// A string object: a length-prefixed UTF-8 value.
    /// </summary>
    class BinaryObjectStringRecord : ISerializationRecord
    {
        public string Value;

        public BinaryObjectStringRecord() { }
        public BinaryObjectStringRecord(string value) => Value = value;

        public RecordType RecordType => RecordType.BinaryObjectString;

        public bool Read(BinaryReader reader)
        {
            // Read always returns true here; a truncated stream surfaces as the reader's own
            // exception.
            Value = reader.ReadString();
            return true;
        }

        public bool Write(BinaryWriter writter)
        {
            writter.Write(Value);
            return true;
        }

        internal object Deserialize(ObjectReader reader) => Value;
    }
}
