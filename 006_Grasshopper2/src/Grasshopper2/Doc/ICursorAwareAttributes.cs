using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Extension to the associated <see cref="IAttributes"/> interface, which allows the
  /// object to affect the appearance of the mouse cursor.
  /// </summary>
  public interface ICursorAwareAttributes
  {
    /// <summary>
    /// Return the desired <see cref="Cursor"/> at a point.
    /// If this method returns null, the cursor is unaffected.
    /// </summary>
    Cursor CursorAt(PointF point);
  }
}
