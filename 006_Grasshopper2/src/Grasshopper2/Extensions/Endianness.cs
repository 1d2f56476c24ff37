/*
 * Byte order choice; Little is the default zero value.
 */
namespace Grasshopper2.Extensions
{
  public enum Endianness
  {
    Little,
    Big
  }
}
