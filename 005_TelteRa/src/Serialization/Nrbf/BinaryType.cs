/*
 * Byte codes for NRBF member type kinds, numbered from Primitive as zero.
 */
namespace TelteRa.Serialization.Nrbf
{
  enum BinaryType : byte
  {
    Primitive,
    String,
    Object,
    SystemClass,
    Class,
    ObjectArray,
    StringArray,
    PrimitiveArray
  }
}
