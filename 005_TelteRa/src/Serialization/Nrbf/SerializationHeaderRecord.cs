/*
 * Holds the stream header's four 32-bit fields in the fixed order TopId, HeaderId, MajorVersion,
 * MinorVersion. That is 16 bytes, which follow the type byte ObjectWriter writes before them.
 */
using System.IO;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// The first record of a stream: the root object's id, the header id and the format version.
    /// </summary>
    struct SerializationHeaderRecord : ISerializationRecord
    {
        public ObjectId TopId;
        public ObjectId HeaderId;
        public int MajorVersion;
        public int MinorVersion;

        public SerializationHeaderRecord(int majorVersion, int minorVersion)
        {
            // TopId starts as NoObjectId, 0, which no id handed out by ObjectWriter equals.
            TopId = ObjectId.NoObjectId;
            HeaderId = ObjectId.NoHeaderId;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public RecordType RecordType => RecordType.SerializedStreamHeader;

        public bool Read(BinaryReader reader)
        {
            // Read accepts any version numbers and always returns true.
            TopId = reader.ReadObjectId();
            HeaderId = reader.ReadObjectId();
            MajorVersion = reader.ReadInt32();
            MinorVersion = reader.ReadInt32();
            return true;
        }

        public bool Write(BinaryWriter writter)
        {
            writter.Write(TopId);
            writter.Write(HeaderId);
            writter.Write(MajorVersion);
            writter.Write(MinorVersion);
            return true;
        }
    }
}
