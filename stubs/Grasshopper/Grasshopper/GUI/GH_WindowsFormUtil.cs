// Stand-in for the older node editor's SDK: window placement helpers.
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public static class GH_WindowsFormUtil
  {
    public static void CenterFormOnCursor(Form form, bool limitToScreen)
    {
      form.StartPosition = FormStartPosition.Manual;
      var cursor = Cursor.Position;
      form.Location = new System.Drawing.Point(cursor.X - form.Width / 2, cursor.Y - form.Height / 2);
    }
  }
}
