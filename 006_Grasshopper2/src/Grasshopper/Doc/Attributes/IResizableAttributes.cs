using Eto.Drawing;

namespace Grasshopper.Doc.Attributes
{
    /// <summary>
    /// Attributes whose size can be set alongside the pivot.
    /// </summary>
    public interface IResizableAttributes
    {
        SizeF Size { get; set; }

        PointF Pivot { get; set; }
    }
}
