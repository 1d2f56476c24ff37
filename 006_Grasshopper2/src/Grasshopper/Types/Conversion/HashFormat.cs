/*
 * Lists the representations in which a hash can be output.
 */
namespace Grasshopper.Types.Conversion
{
    public enum HashFormat
    {
        Bits,
        Bytes,
        Base64String,
        HexString,
        Chars,
        Text
    }
}
