/*
 * Lets attributes choose an Eto cursor for a given point.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper.Doc
{
    public interface ICursorAwareAttributes
    {
        Cursor CursorAt(PointF point);
    }
}
