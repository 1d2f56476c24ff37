/*
 * Value kinds for metadata. Codes are explicit and grouped with gaps between the groups, so
 * inserting a member does not shift any existing value.
 */
namespace Grasshopper.Data.Meta
{
    public enum MetaType
    {
        None = 0x00,
        Boolean = 0x01,
        Integer = 0x02,
        Number = 0x03,
        Angle = 0x04,
        IntegerX = 0x05,
        Interval = 0x06,
        Function = 0x07,

        DateTime = 0x0A,
        TimeSpan = 0x0B,

        Guid = 0x1E,

        Text = 0x28,
        Colour = 0x32,
        Gradient = 0x33,

        Point = 0x3C,
        Vector = 0x3D,
        Plane = 0x3E,

        Transform = 0x46,

        ByteArray = 0x64,
    }
}
