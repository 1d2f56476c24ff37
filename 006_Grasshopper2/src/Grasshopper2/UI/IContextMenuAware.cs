using DrawingF = System.Drawing.PointF;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI;

///<summary>This is a context menu aware object.</summary>
public interface IContextMenuAware {
  /// <summary>
  /// Called while a context menu is being filled so that this object can add its own items.
  /// </summary>
  void AppendToMenu(ContextMenu menu);
} // IContextMenuAware
