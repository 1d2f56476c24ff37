/*
 * Three byte formats; Numeric is zero and so the default.
 */
namespace Grasshopper.Extensions
{
    public enum ByteFormat
    {
        Numeric,
        Character,
        Text
    }
}
