namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// List of possible data types in an archive.
  /// </summary>
  public enum DataType
  {
    /// <summary>
    /// One byte, can be true or false
    /// </summary>
    Boolean = 0x01,

    /// <summary>
    /// One byte, 0 - 255
    /// </summary>
    Byte = 0x02,

    /// <summary>
    /// Four bytes, -2.147.483.648 - 2.147.483.647
    /// </summary>
    Integer32 = 0x04,

    /// <summary>
    /// Four bytes, 0 - 4.294.967.295
    /// </summary>
    UInteger32 = 0x08,

    /// <summary>
    /// Eight bytes, -9.223.372.036.854.775.808 - 9.223.372.036.854.775.807
    /// </summary>
    Integer64 = 0x10,

    /// <summary>
    /// Eight bytes, 0 - 18.446.744.073.709.551.615
    /// </summary>
    UInteger64 = 0x20,

    /// <summary>
    /// Eight bytes, maximum resolution of any kind of date and time
    /// </summary>
    DateTime64 = 0x40,

    /// <summary>
    /// Sixteen bytes, Globally Unique IDentification
    /// </summary>
    Guid128 = 0x80,

    /// <summary>
    /// Variable length, capable of representing any whole number
    /// </summary>
    BigInteger = 0x100,

    /// <summary>
    /// Four bytes
    /// </summary>
    Float32 = 0x200,

    /// <summary>
    /// Eight bytes
    /// </summary>
    Float64 = 0x400,

    /// <summary>
    /// Twelve bytes
    /// </summary>
    Decimal96 = 0x800,

    /// <summary>
    /// Sixteen bytes
    /// </summary>
    Complex128 = 0x1000,

    /// <summary>
    /// Variable length, capable of representing any version number.
    /// </summary>
    Version = 0x2000,

    /// <summary>
    /// Variable length, character-based.
    /// </summary>
    String = 0x4000,

    /// <summary>
    /// Variable length, serializable object.
    /// </summary>
    Serializable = 0x8000,

    /// <summary>
    /// Variable length, absolute file path.
    /// </summary>
    FilePath = 0x10000,
  }
}
