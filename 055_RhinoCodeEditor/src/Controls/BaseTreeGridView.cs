using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls
{
#if MAC
  using AppKit;
#endif
  public abstract class BaseTreeGridView : TreeGridView, IThemeable
  {
    public BaseTreeGridView() : base()
    {
#if MAC
      #region Mac11 workaround https://github.com/picoe/Eto/issues/2162
      // see also: https://developer.apple.com/documentation/appkit/nsoutlineview/1527669-indentationpermarkdown
      // should remain a const. value regardless of UI size.
      if (this.ToNative() is NSScrollView scroll
        && scroll.DocumentView is NSOutlineView outline)
      {
        outline.IndentationPerLevel = 8;
      }
      #endregion Mac11 workaround https://github.com/picoe/Eto/issues/2162
#endif
    }

    /// <summary>
    /// Read-only through this type. Setting the colour requires a base-type reference.
    /// </summary>
    public new Color BackgroundColor => base.BackgroundColor;

    public virtual void UpdateTheme()
    {
    }
  }
}
