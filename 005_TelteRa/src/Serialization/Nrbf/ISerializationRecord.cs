using System.IO;

namespace TelteRa.Serialization.Nrbf
{
  /// <summary>
  /// A record read and written in binary form. Read and Write report failure through the return
  /// value, so callers must check it.
  /// </summary>
  interface ISerializationRecord
  {
    RecordType RecordType { get; }

    /// <summary>
    /// Write this record using the given stream.
    /// </summary>
    /// <param name="writter">The binary writer, with a base stream ready to be written to.</param>
    /// <returns><b>true</b> if everything went well. <b>false</b> otherwise.</returns>
    bool Write(BinaryWriter writter);

    /// <summary>
    /// Read this record using the given stream.
    /// </summary>
    /// <param name="reader">The binary reader, with a base stream ready to be consumed.</param>
    /// <returns><b>true</b> if everything went well. <b>false</b> otherwise.</returns>
    bool Read(BinaryReader reader);
  }
}
