/*
 * Settable size and pivot for attributes that can be resized.
 */
using Eto.Drawing;

namespace Grasshopper2.Doc.Attributes
{
    public interface IResizableAttributes
    {
        SizeF Size { get; set; }

        PointF Pivot { get; set; }
    }
}
