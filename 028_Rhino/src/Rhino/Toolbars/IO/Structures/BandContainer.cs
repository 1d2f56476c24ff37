/*
 * Defines fill options for band rows, stored as byte values 0, 100 and 200, and a container node
 * that takes a row at an index, dividing evenly by default.
 */
namespace Rhino.Toolbars.IO.Structures
{
    internal enum BandFillOption : byte
    {
        None = 0,
        Fill = 100,
        DivideEvenly = 200
    }
    internal interface IBandContainer : IToolbarNode
    {
        bool TryAdd(BandRow row, int index, BandFillOption fill = BandFillOption.DivideEvenly);
    }
}
