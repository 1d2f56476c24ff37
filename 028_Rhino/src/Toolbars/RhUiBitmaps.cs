using System.Drawing;

namespace Toolbars
{
  /// <summary>The pictures of the button editor (which mouse button each side of it is for).</summary>
  static class RhUiBitmaps
  {
    public enum BitmapEditor
    {
      LeftMouse,
      RightMouse
    }

    public static Image GetBitmapEditorBitmap(BitmapEditor bitmap)
      => bitmap == BitmapEditor.LeftMouse ? Properties.Resources.LeftMouseSimple : Properties.Resources.RightMouseSimple;
  }
}
