namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// The record kinds this reader and writer handle, with the byte values the format gives them.
    /// </summary>
    enum RecordType : byte
    {
        SerializedStreamHeader = 0,
        ClassWithMembersAndTypes = 5,
        BinaryObjectString = 6,
        MemberReference = 9,
        ObjectNull = 10,
        MessageEnd = 11,
        BinaryLibrary = 12,
        ArraySinglePrimitive = 15
    }
}
